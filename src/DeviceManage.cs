/*
 * Registers this machine with the cloud and links it to a company. Init loads the saved config and
 * creates a DeviceStatus if there is none. It posts that record to "Register" when DeviceID is
 * empty, or otherwise asks "CmpyLinkNumber/{DeviceID}" when the company id is missing. A returned
 * record replaces the saved one, and the config is saved on every call. DeviceStatus gathers the
 * host name, OS, library version and IPv4 addresses when it is constructed.
 */
using System.Net;

namespace vPOSRetailLibrary.CoreLibrary
{
    internal class DeviceManage
    {
        DeviceStatus? device;
        CloudSyncManage CloudSync;
        public DeviceManage(CloudSyncManage CloudSync) {
            this.CloudSync = CloudSync;
        }
        internal async Task<bool> Init()
        {
            var config = AppConfig.Load();
            DeviceStatus? meDevice = null;
            //檢查是否有設定設備資料

            if (config.device == null)
            {
                //沒有設定設備資料就建立一個空的設備資料
                config.device = new DeviceStatus();
            }
            //如果沒有設定設備資料或設備ID為空則註冊設備
            if(config.device == null || config.device.DeviceID == "")
            {
               // HttpClientPost returns null on a failed status, which leaves config.device as it
               // was.
               meDevice = await CloudSync.HttpClientPost("Register", config.device!);
            }
            //如果已經有設定設備資料但公司ID為空則嘗試取得公司ID
            else if(config.device.Cmpy_Id == null || config.device.Cmpy_Id == "" || config.device.Cmpy_Id== Guid.Empty.ToString())
            {
                // GetDataAsync throws on a failed status, so the exception leaves Init before the
                // config is saved.
                meDevice = await CloudSync.GetDataAsync<DeviceStatus>("CmpyLinkNumber/" + config.device.DeviceID);
            }
            if(meDevice != null)
            {
                // Updates both the cached field and the config that is saved next.
                config.device = device = meDevice;
            }

            AppConfig.Save(config);
            // The field is filled from config only while it is still null, so a value cached by an
            // earlier call on this singleton is kept.
            if (device == null && config.device != null)
            {
                device = config.device;
            }

            // A company id equal to Guid.Empty ("00000000-0000-0000-0000-000000000000") counts as
            // not linked, just like null or empty.
            return device != null && device.Cmpy_Id != null && device.Cmpy_Id != "" && device.Cmpy_Id != Guid.Empty.ToString();
        }
        /// <summary>
        /// Returns dSecret of the device cached by Init; LinkCheck passes it to the link display
        /// callback.
        /// </summary>
        public string? LinkNumber { get { return device.dSecret; } }
        public string? CmpyId {  get { return device.Cmpy_Id; } }
    }
    public class DeviceStatus
    {
        public string DeviceID { get; set; } = "";
        public string Cmpy_Id { get; set; } = "";
        public  string dPosVer { get; set; } = vPosRetailCore.LibraryVersion;
        public  string dName { get; set; } = Dns.GetHostName();
        public  string dOS { get; set; } = System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public  string lanIP { get; set; } = "";
        public string dSecret { get; set; } = "";
        public DeviceStatus() {
            var hostEntry = Dns.GetHostAddresses(dName);
            lanIP = "";
            foreach (var item in hostEntry)
            {
                if (item.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    lanIP +=item.ToString() + ",";
                }
            }
        }
    }
}
