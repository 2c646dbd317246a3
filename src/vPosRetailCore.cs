/*
 * Entry point for the POS library. Initialization runs in order: ensure the local schema, link the
 * device to a company, then sync cloud data, which needs the company id that linking provides.
 * Managers are fetched from the service provider on each access. QueryItems searches items in the
 * local database.
 */
using Microsoft.Extensions.DependencyInjection;
using PioLibraryCore;
using System.Reflection;
using vPOSCoreDataAccess;
using vPOSCoreDataAccess.ObjectLayer.Schema;

namespace vPOSRetailLibrary.CoreLibrary
{
    public class vPosRetailCore
    {
        private readonly IServiceProvider serviceProvider;
        

        readonly IDataBase DBBase;
        /// <summary>
        /// Fixed paths; DataBasePath becomes C:\vPOSRetail\Data\data.db and is opened during
        /// service registration.
        /// </summary>
        public static string BasicPath { get; } = @"C:\vPOSRetail\";
        public static string DataBasePath { get; } = BasicPath + @"Data\data.db";
        public vPosRetailCore(IServiceProvider serviceProvider,IDataBase DBBase)
        {
            this.DBBase = DBBase;
            this.serviceProvider = serviceProvider;
        }
        public async Task Initialization()
        {
            await CheckDBSchema();
            await LinkCheck();
            await SyncData();
        }

        public async Task CheckDBSchema()
        {
            using var DM=new DataModelAccess(DBBase);
            DM.CheckDBSchema();
        }
        public async Task LinkCheck()
        {
            // Recurses until Init reports a linked company; each round first awaits the link
            // display callback with the current link number.
            if(Devicemanage == null || !await Devicemanage.Init())
            {
                // With no callback set, there is nothing to wait for before the retry.
                await (CoreUIDelegates?.DisplayCmpylink?.Invoke(Devicemanage?.LinkNumber) ?? Task.CompletedTask);
                await LinkCheck();
            }

        }
        async Task SyncData()
        {
            if (Devicemanage != null)
            {
                // CmpyId comes from the device cached by LinkCheck; if CloudSyncManage is not
                // registered, sync is skipped.
                await (CloudSyncmanage?.SyncDataAsync(DBBase, Devicemanage.CmpyId,CoreUIDelegates?.DisplaySyncstatus) ?? Task.CompletedTask);
            }
        }
        public List<TcItem> QueryItems(string Querytext)
        {
            // A null or empty query returns an empty list without opening the database.
            if(Querytext == null || Querytext == "")
            {
                return [];
            }
            using var DM = new DataModelAccess(DBBase);
            return DM.GetItem(Querytext);
        }
        internal CloudSyncManage? CloudSyncmanage {
            get
            {
                // GetService returns null when the type is not registered; because it is
                // registered as a singleton, each access returns the same instance.
                return serviceProvider.GetService<CloudSyncManage>();
            }
        }
        internal DeviceManage? Devicemanage
        {
            get
            {
                return serviceProvider.GetService<DeviceManage>();
            }
        }

        public static string LibraryVersion
        {
            get
            {
                // Falls back to "x.x.x.x" when the attribute is missing or reflection throws; "R"
                // is always appended, so "1.2.0" becomes "1.2.0R". DeviceStatus.dPosVer defaults
                // to this value.
                var meVersion = "x.x.x.x";
                try
                {
                    meVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? meVersion;
                }
                catch { }
                meVersion += "R";
                return meVersion;
            }
        }
        public CoreDelegates? CoreUIDelegates { get; set; }

    }
}
