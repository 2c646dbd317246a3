/*
 * Loads and saves the device settings as one JSON file at a fixed path. Load returns a fresh
 * AppConfig when the file is missing or holds JSON null, and malformed JSON throws. Save creates
 * the folder before writing.
 */
using System.Text.Json;

namespace vPOSRetailLibrary.CoreLibrary
{
    /// <summary>
    /// The device's settings, kept as one JSON file under vPosRetailCore.BasicPath.
    /// </summary>
    internal class AppConfig
    {
        static string ConfigPath { get; } = vPosRetailCore.BasicPath + "AppConfig.json";
        public DeviceStatus? device { get; set; }
        public static AppConfig Load()
        {
            return File.Exists(ConfigPath) ? JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(ConfigPath)) ?? new AppConfig() : new AppConfig();
        }
        public static void Save(AppConfig config)
        {
            // GetFullPath resolves a relative path against the current working directory, so the
            // folder lands wherever the process is running at the time of the call.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigPath))!);
            File.WriteAllText(ConfigPath, JsonSerializer.Serialize(config));
        }
    }
}
