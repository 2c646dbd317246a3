// Does a front end's part: starts the library against the cloud address given as the first
// argument, then prints the items that QueryItems finds for each line of standard input.
using Microsoft.Extensions.DependencyInjection;
using vPOSRetailLibrary.CoreLibrary;

var services = new ServiceCollection().AddvPOSRetailLibrary();
services.AddHttpClient("CloudSyncClient", c => c.BaseAddress = new Uri(args[0]));
var core = services.BuildServiceProvider().GetRequiredService<vPosRetailCore>();
core.CoreUIDelegates = new CoreDelegates
{
    DisplayCmpylink = async LinkNumber =>
    {
        Console.WriteLine($"Link number: {LinkNumber}");
        await Task.Delay(2000);
    },
    DisplaySyncstatus = SyncStatus => Console.WriteLine(SyncStatus ?? "Sync done")
};
await core.Initialization();
string? line;
while ((line = Console.ReadLine()) != null)
{
    foreach (var item in core.QueryItems(line))
    {
        Console.WriteLine($"{item.Item_Id}\t{item.iName}\t{item.iPrice}");
    }
}
