// Stand-in for the cloud back office that the library reaches at CloudSyncManage.BasicURL, which
// can't be had here: the calls that the library makes, and Link, the back office user's part.
// Devices are kept in memory; the rows come from the JSON data file given as --data.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;
using vPOSRetailLibrary.CoreLibrary;

var app = WebApplication.Create(args);
var devices = new ConcurrentDictionary<string, DeviceStatus>();

app.MapPost("Register", (DeviceStatus device) =>
{
    device.DeviceID = Guid.NewGuid().ToString();
    device.dSecret = Random.Shared.Next(100000, 1000000).ToString();
    devices[device.DeviceID] = device;
    return device;
});
app.MapGet("CmpyLinkNumber/{DeviceID}", (string DeviceID) =>
    devices.TryGetValue(DeviceID, out var device) ? Results.Ok(device) : Results.NotFound());
app.MapPost("Link/{dSecret}/{Cmpy_Id}", (string dSecret, string Cmpy_Id) =>
{
    var device = devices.Values.FirstOrDefault(d => d.dSecret == dSecret);
    if (device == null)
    {
        return Results.NotFound();
    }
    device.Cmpy_Id = Cmpy_Id;
    return Results.Ok(device);
});
// SyncItem, SyncUnit, SyncUnitMember and SyncOffers: the company's rows of that array in the data
// file, read on each request, whose "updated" is later than the time.
app.MapGet("{table}/{Cmpy_Id}/{time}", (string table, string Cmpy_Id, string time) =>
{
    var since = DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
    var rows = JsonNode.Parse(File.ReadAllText(app.Configuration["data"]!))?[table]?.AsArray();
    if (rows == null)
    {
        return Results.NotFound();
    }
    return Results.Ok(rows.Where(row => (string?)row?["Cmpy_Id"] == Cmpy_Id && (DateTime)row!["updated"]! > since));
});
app.Run();

public partial class Program
{
}
