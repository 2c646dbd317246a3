/*
 * Wires the library into dependency injection. The core, CloudSyncManage and DeviceManage are
 * singletons, and the named HttpClient gets the cloud base address.
 */
using Microsoft.Extensions.DependencyInjection;
using PioLibraryCore;

namespace vPOSRetailLibrary.CoreLibrary
{
    public static class vPOSRetailServiceCollectionExtensions
    {
        public static IServiceCollection AddvPOSRetailLibrary(this IServiceCollection services)
        {
            services.AddSingleton<vPosRetailCore>();
            services.AddHttpClient(CloudSyncManage.httpClientName, c =>
            {
                c.BaseAddress = new Uri(CloudSyncManage.BasicURL);
            });
            services.AddSingleton<CloudSyncManage>();
            services.AddSingleton<DeviceManage>();
            CreateLocalDataBase(services);
            return services;
        }
        public static IServiceCollection CreateLocalDataBase(this IServiceCollection services)
        {
            // The SQLite database object is created at registration time, not on first use, and
            // that one instance is shared as IDataBase.
            var db = new TSQLite32(vPosRetailCore.DataBasePath);
            services.AddSingleton((IDataBase)db);
            return services;
        }
    }
}
