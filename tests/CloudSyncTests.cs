/*
 * Runs the library's start-up end to end against the cloud server app, which WebApplicationFactory
 * hosts in memory. Each test gets its own temporary working directory and data file. Start wires
 * the library's named HttpClient to the in-memory server, installs callbacks that link the device
 * and record statuses, and waits for Initialization. WriteData rewrites the file that the server
 * reads on every request, so a test can change rows between two starts.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using vPOSCoreDataAccess.ObjectLayer.Schema;
using vPOSRetailLibrary.CoreLibrary;

namespace vPOSRetailLibrary.Tests
{
    /// <summary>
    /// Starts the library as a front end does, against the cloud stand-in run in-process.
    /// </summary>
    public class CloudSyncTests
    {
        readonly string DataFile;
        readonly WebApplicationFactory<Program> Cloud;
        /// <summary>
        /// Shared by every Start within one test, so link callbacks are counted across restarts.
        /// </summary>
        readonly List<string> LinkNumbers = new List<string>();
        public CloudSyncTests()
        {
            // xUnit builds a new instance for each test, so every test starts with no database,
            // config or link from another test.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            DataFile = Path.GetFullPath("data.json");
            WriteData("Green tea", new DateTime(2026, 1, 1));
            // The setting named data is how the server finds the file to read rows from.
            Cloud = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseContentRoot(Directory.GetCurrentDirectory()).UseSetting("data", DataFile));
        }
        void WriteData(string iName, DateTime updated)
        {
            var SyncItem = new[]
            {
                new TcItem { Item_Id = "I1", Cmpy_Id = "C1", iName = iName, updated = updated },
                new TcItem { Item_Id = "I2", Cmpy_Id = "C1", iName = "Black tea", updated = new DateTime(2026, 1, 1) },
                new TcItem { Item_Id = "I9", Cmpy_Id = "C2", iName = "Oolong tea", updated = new DateTime(2026, 1, 1) },
            };
            // SyncItem[..0] is an empty TcItem array, so the other three tables exist but hold no
            // rows. The anonymous property names become the JSON keys that the server looks up by
            // table.
            File.WriteAllText(DataFile, JsonSerializer.Serialize(new { SyncItem, SyncUnit = SyncItem[..0], SyncUnitMember = SyncItem[..0], SyncOffers = SyncItem[..0] }));
        }
        async Task Link(string LinkNumber)
        {
            (await Cloud.CreateClient().PostAsync($"Link/{LinkNumber}/C1", null)).EnsureSuccessStatusCode();
        }
        /// <summary>
        /// A new provider, as at each start of the front end; returns the core once initialized,
        /// with the statuses it reported. Without LinkInCallback the link callback is shown once,
        /// then removed, and the device is linked half a second later.
        /// </summary>
        async Task<(vPosRetailCore, List<string?>)> Start(bool LinkInCallback = true)
        {
            var services = new ServiceCollection().AddvPOSRetailLibrary();
            // CreateHandler sends requests into the in-memory server rather than over the network.
            // The client name is the same one the example front end registers.
            services.AddHttpClient("CloudSyncClient", c => c.BaseAddress = Cloud.Server.BaseAddress)
                .ConfigurePrimaryHttpMessageHandler(() => Cloud.Server.CreateHandler());
            var core = services.BuildServiceProvider().GetRequiredService<vPosRetailCore>();
            var statuses = new List<string?>();
            core.CoreUIDelegates = new CoreDelegates
            {
                DisplayCmpylink = async LinkNumber =>
                {
                    LinkNumbers.Add(LinkNumber);
                    if (LinkInCallback)
                    {
                        await Link(LinkNumber);
                    }
                    else
                    {
                        // Clearing the delegate stops the callback from running again. The link
                        // then comes from a background task 500 ms later, while Initialization
                        // keeps going without it.
                        core.CoreUIDelegates!.DisplayCmpylink = null;
                        _ = Task.Delay(500).ContinueWith(_ => Link(LinkNumber));
                    }
                },
                DisplaySyncstatus = statuses.Add
            };
            // A start that never finishes fails after 30 seconds instead of hanging the test run.
            await core.Initialization().WaitAsync(TimeSpan.FromSeconds(30));
            return (core, statuses);
        }

        [Fact]
        public async Task InitializationLinksTheDeviceAndSyncsItsCompany()
        {
            var (core, statuses) = await Start();

            Assert.Single(LinkNumbers);
            Assert.Contains("更新品項完成,總共2筆...", statuses);
            // A null status comes last; the example front end prints it as "Sync done".
            Assert.Null(statuses[^1]);
            // Only I1 and I2 belong to C1; I9 is C2's, so it must not reach the local store.
            Assert.Equal(new[] { "I1", "I2" }, core.QueryItems("tea").Select(i => i.Item_Id).Order());
        }

        [Fact]
        public async Task WithoutALinkCallbackInitializationPollsUntilLinked()
        {
            var (_, statuses) = await Start(LinkInCallback: false);

            Assert.Single(LinkNumbers);
            Assert.Null(statuses[^1]);
        }

        [Fact]
        public async Task AFailedTableFetchFailsInitialization()
        {
            // Only SyncItem exists in the file, so the server answers NotFound for the other three
            // tables.
            File.WriteAllText(DataFile, "{\"SyncItem\": []}");

            await Assert.ThrowsAsync<HttpRequestException>(() => Start());
        }

        [Fact]
        public async Task NextStartKeepsTheLinkAndSyncsOnlyTheChangedRow()
        {
            await Start();
            // Only I1 changes, moving from 2026-01-01 to 2026-02-01 with a new name; I2 keeps
            // 2026-01-01.
            WriteData("Jasmine tea", new DateTime(2026, 2, 1));

            var (core, statuses) = await Start();

            // A single link number across two starts shows that the second start did not link
            // again.
            Assert.Single(LinkNumbers);
            Assert.Contains("更新品項完成,總共1筆...", statuses);
            Assert.Equal("I1", Assert.Single(core.QueryItems("Jasmine")).Item_Id);
            // The new I1 row replaced Green tea under the same key rather than adding a second
            // row.
            Assert.Empty(core.QueryItems("Green"));
        }
    }
}
