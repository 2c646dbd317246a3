/*
 * Holds optional UI callbacks: an awaitable one that shows a company link number, and one that
 * shows sync progress text.
 */
namespace vPOSRetailLibrary.CoreLibrary
{
    public class CoreDelegates
    {
        public delegate Task DisplayCmpyLink(string LinkNumber);
        public DisplayCmpyLink? DisplayCmpylink { get; set; }
        public delegate void DisplaySyncStatus(string SyncStatus);
        public DisplaySyncStatus? DisplaySyncstatus { get; set; }
    }
}
