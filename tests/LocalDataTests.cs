/*
 * Tests the local SQLite store without the cloud. Each test runs in a fresh temporary working
 * directory, builds the library's services and has the core create the schema. Rows are written
 * through a DataModelAccess opened on the same registered IDataBase and read back through the
 * core's QueryItems.
 */
using Microsoft.Extensions.DependencyInjection;
using PioLibraryCore;
using vPOSCoreDataAccess;
using vPOSCoreDataAccess.ObjectLayer.Schema;
using vPOSRetailLibrary.CoreLibrary;

// The library keeps its database and config in the working directory, which each test sets.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace vPOSRetailLibrary.Tests
{
    public class LocalDataTests
    {
        readonly vPosRetailCore Core;
        readonly DataModelAccess DM;
        readonly DateTime DefaultTime = new DateTime(2000, 1, 1);
        public LocalDataTests()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            var provider = new ServiceCollection().AddvPOSRetailLibrary().BuildServiceProvider();
            Core = provider.GetRequiredService<vPosRetailCore>();
            // A constructor cannot await, so it blocks; the tables must exist before DM writes to
            // them.
            Core.CheckDBSchema().Wait();
            DM = new DataModelAccess(provider.GetRequiredService<IDataBase>());
        }
        static TcItem Item(string Item_Id, string iName, DateTime updated)
        {
            return new TcItem { Item_Id = Item_Id, Cmpy_Id = "C1", iName = iName, iPrice = 35.5m, updated = updated };
        }

        [Fact]
        public void QueryItemsFindsItemsByPartOfTheName()
        {
            DM.UpdatecItem([Item("I1", "Green tea", DefaultTime), Item("I2", "Black coffee", DefaultTime)]);

            var found = Assert.Single(Core.QueryItems("tea"));
            Assert.Equal(("I1", "Green tea", 35.5m), (found.Item_Id, found.iName, found.iPrice));
            Assert.Empty(Core.QueryItems(""));
        }

        [Fact]
        public void UpdatesReplaceByKeyAndLastUpdatedIsTheNewest()
        {
            // cOffers is empty, so the default comes back.
            Assert.Equal(DefaultTime, DM.GetTableLastUpdated("cOffers", "updated", DefaultTime));
            // The 250 ms part checks that fractions of a second survive storage and parsing.
            var newest = new DateTime(2026, 3, 1, 10, 0, 0, 250);
            DM.UpdatecItem([Item("I1", "Tea", new DateTime(2026, 1, 1)), Item("I2", "Coffee", newest)]);
            // Same key as before, so I1's row is replaced; passing null on the next line writes
            // nothing.
            DM.UpdatecItem([Item("I1", "Milk tea", new DateTime(2026, 2, 1))]);
            DM.UpdatecItem(null);

            // The result is I2's 2026-03-01 even though I1 was written later with 2026-02-01, so
            // the newest value wins, not the latest write.
            Assert.Equal(newest, DM.GetTableLastUpdated("cItem", "updated", DefaultTime));
            Assert.Equal(new[] { "Milk tea" }, Core.QueryItems("tea").Select(i => i.iName));
        }
    }
}
