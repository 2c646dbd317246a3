/*
 * Talks to the cloud REST API through a named HttpClient and pulls incremental changes for four
 * local tables into the local database. SyncDataAsync reads each table's latest "updated" value,
 * requests rows for the company newer than that, writes them through DataModelAccess, and reports
 * progress through an optional callback. Tables run in a fixed order: items, units, unit members,
 * offers. HttpClientPost and GetDataAsync are also used by DeviceManage for registration.
 */
using PioLibraryCore;
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using vPOSCoreDataAccess;
using vPOSCoreDataAccess.ObjectLayer.Schema;
namespace vPOSRetailLibrary.CoreLibrary
{
    internal class CloudSyncManage
    {
        /// <summary>
        /// Must match the name passed to AddHttpClient, which is how this client gets the base
        /// address configured at registration.
        /// </summary>
        public const string httpClientName = "CloudSyncClient";
        private readonly HttpClient _http;
        /// <summary>
        /// Sub-URLs passed to the methods below are resolved relative to this base address.
        /// </summary>
        public static string BasicURL { get;  } = "https://erp.retailcloud.example/api/vPOSRetail/";
        public CloudSyncManage(IHttpClientFactory factory)
        {
            _http = factory.CreateClient(httpClientName);
        }

        /// <summary>
        /// Serializes Post as JSON and reads the response back as the same type T; a non-success
        /// status yields default, which is null for reference types.
        /// </summary>
        public async Task<T?> HttpClientPost<T>(string subUrl, T Post)
        {
            var response = await _http.PostAsJsonAsync(subUrl, Post);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<T>();
            }
            else
            {
                return default;
            }
        }
        /// <summary>
        /// GetFromJsonAsync throws HttpRequestException on a non-success status, unlike
        /// HttpClientPost, which returns default.
        /// </summary>
        public async Task<T?> GetDataAsync<T>(string subUrl)
        {
            return await _http.GetFromJsonAsync<T>(subUrl);
        }
        public async Task SyncDataAsync(IDataBase DBBase, string Cmpy_Id,CoreDelegates.DisplaySyncStatus? displaySyncstatus)
        {
            // A null or empty company id skips the whole sync, and the status callback is never
            // invoked.
            if (Cmpy_Id == null || Cmpy_Id == "")
            {
                return;
            }
                
            using DataModelAccess dm = new DataModelAccess(DBBase);
            // Fallback passed to GetTableLastUpdated for each of the four tables.
            var DefaultTime = new DateTime(2000, 1, 1);
            var LastUpdateTime = dm.GetTableLastUpdated("cItem", "updated", DefaultTime);
            displaySyncstatus?.Invoke("連線中...");

            // The timestamp is sent in the path with milliseconds and a space between date and
            // time, so each table's request carries its own last-updated value.
            var cItems = await  GetDataAsync<Collection<TcItem>>("SyncItem/" + Cmpy_Id + "/" + LastUpdateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // If cItems is null, the count interpolates as empty text.
            displaySyncstatus?.Invoke($"更新品項中,總共{cItems?.Count}筆...");
            dm.UpdatecItem(cItems);
            displaySyncstatus?.Invoke($"更新品項完成,總共{cItems?.Count}筆...");

            LastUpdateTime = dm.GetTableLastUpdated("cUnit", "updated", DefaultTime);

            var cUnits= await GetDataAsync<Collection<TcUnit>>("SyncUnit/" + Cmpy_Id + "/" + LastUpdateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            displaySyncstatus?.Invoke($"更新單位中,總共{cUnits?.Count}筆...");
            dm.UpdatecUnit(cUnits);
            displaySyncstatus?.Invoke($"更新單位完成,總共{cUnits?.Count}筆...");

            LastUpdateTime = dm.GetTableLastUpdated("cUnitMember", "updated", DefaultTime);
            var cUnitMembers= await GetDataAsync<Collection<TcUnitMember>>("SyncUnitMember/" + Cmpy_Id + "/" + LastUpdateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            displaySyncstatus?.Invoke($"更新單位相關人員中,總共{cUnitMembers?.Count}筆...");
            dm.UpdatecUnitMember(cUnitMembers);
            displaySyncstatus?.Invoke($"更新單位相關人員完成,總共{cUnitMembers?.Count}筆...");

            LastUpdateTime = dm.GetTableLastUpdated("cOffers", "updated", DefaultTime);
            var cOffers = await GetDataAsync<Collection<TcOffers>>("SyncOffers/" + Cmpy_Id + "/" + LastUpdateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            displaySyncstatus?.Invoke($"更新組合優惠主檔中,總共{cOffers?.Count}筆...");
            dm.UpdatecOffers(cOffers);
            displaySyncstatus?.Invoke($"更新組合優惠主檔完成,總共{cOffers?.Count}筆...");

            // Null tells the callback the sync has finished.
            displaySyncstatus?.Invoke(null);
        }

    }
}
