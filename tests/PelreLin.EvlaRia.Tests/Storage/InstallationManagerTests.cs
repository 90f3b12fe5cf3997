/*
 * Tests InstallationManager2's repositories against the SQLite database that storage creates under
 * the test process's machine folder. Each test uses new Guid ids, so rows left by other tests in
 * the same database file do not change its counts. The product-info cache has no such ids and is
 * cleared at the start and the end instead. Between them the tests cover the schema, product
 * install status, product–component links with the other-dependence check, the cached server
 * product list, and download records with their states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelreLin.EvlaRia.Storage;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Storage
{
    public class InstallationManagerTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so this field is built before every test;
        /// the schema test never calls it and only reads the file and its tables.
        /// </summary>
        private readonly InstallationManager2 manager = new InstallationManager2();

        [Fact]
        public void CreatesTheDatabaseAndItsTablesFromTheEntities()
        {
            // The database sits under MachineFolder because TestEntry pointed XDG_DATA_HOME, which
            // backs LocalApplicationData, there.
            Assert.StartsWith(TestEntry.MachineFolder, InstallationUtility.DataBaseFullName);
            Assert.True(File.Exists(InstallationUtility.DataBaseFullName));
            var service = new SqliteService(InstallationUtility.DataBaseFullName);
            foreach (var table in new[] { "Product", "ProductComponents", "Download", "ProductInfo" })
            {
                Assert.True(service.IsTableExisted(table), table);
            }

            // Checks the Download table's State column, on which the download-state tests below
            // depend.
            Assert.True(service.CheckIfColumnExists("Download", "State"));
        }

        [Fact]
        public void RecordsProductsAndTheirInstallStatus()
        {
            var id = Guid.NewGuid().ToString();
            var category = Guid.NewGuid().ToString();
            var repo = manager.ProductRepo;
            // The apostrophe in the name checks that the text is stored and read back intact, and
            // the Version round-trips all four fields.
            Assert.True(repo.AddProduct(new ProductEntity { ProductId = id, ProductName = "O'Neil Tool", CategoryId = category, Version = new Version(1, 2, 3, 4) }));
            // A new product is not installed until its status is set to Installed.
            Assert.False(repo.IsProductInstalled(id));

            Assert.True(repo.UpdateProductInstallStatus(id, (int)ProductInstallState.Installed));
            Assert.True(repo.IsProductInstalled(id));
            var stored = Assert.Single(repo.GetCategoryProductsInstalled(category));
            Assert.Equal("O'Neil Tool", stored.ProductName);
            Assert.Equal(new Version(1, 2, 3, 4), repo.GetProduct(id).Version);

            repo.RemoveProduct(id);
            Assert.Null(repo.GetProduct(id));
            // After removal there is no row to update, so the update reports false.
            Assert.False(repo.UpdateProductInstallStatus(id, (int)ProductInstallState.Installed));
        }

        [Fact]
        public void LinksProductsToComponents()
        {
            string product = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString(), shared = Guid.NewGuid().ToString();
            var repo = manager.ProductComponentRepo;
            // Adding shared a second time still leaves 2 rows for the product (shared and "own"),
            // so a repeated link is not stored twice.
            Assert.True(repo.AddProductComponent(product, new List<string> { shared, "own" }));
            Assert.True(repo.AddProductComponent(product, new List<string> { shared }));
            Assert.Equal(2, repo.Set.All.Count(c => c.ProductId == product));
            // The check is false while only this product links shared, true once other links it,
            // and false again after other's link is removed.
            Assert.False(repo.CheckComponentOtherDependence(product, shared));

            Assert.True(repo.AddProductComponent(other, new List<string> { shared }));
            Assert.True(repo.CheckComponentOtherDependence(product, shared));
            Assert.True(repo.RemoveProductComponent(other, new List<string> { shared }));
            Assert.False(repo.CheckComponentOtherDependence(product, shared));
        }

        [Fact]
        public void CachesTheServerProductList()
        {
            var repo = manager.ProductInfoRepo;
            // Cleared first because the ids "a", "b" and "c" are fixed and would collide with rows
            // left in the same database.
            repo.ClearAllProductInfo();
            Assert.True(repo.AddProductInfos(new List<ProductInfoEntity>
            {
                new ProductInfoEntity { ProductId = "a", ProductName = "A", Version = "1.0.0.0", CanDownload = 1 },
                new ProductInfoEntity { ProductId = "b", ProductName = "B's", Version = "2.0.0.0" },
            }));
            Assert.True(repo.AddProductInfo(new ProductInfoEntity { ProductId = "c", ProductName = "C" }));
            // Sorted by name because load order is not part of the contract; "B's" checks the
            // apostrophe.
            Assert.Equal(new[] { "A", "B's", "C" }, repo.LoadAllProductInfo().Select(p => p.ProductName).OrderBy(n => n));

            repo.ClearAllProductInfo();
            Assert.Empty(repo.LoadAllProductInfo());
        }

        [Fact]
        public void RecordsDownloadsAndTheirStates()
        {
            var repo = manager.DownloadRepo;
            var entity = new DownloadEntity { ProductId = Guid.NewGuid().ToString(), Name = "Tool", FullName = "/tmp/Tool", State = (int)DownloadState.Downloading };
            // TryAdd gives back the row id, used for every later call.
            Assert.True(repo.TryAdd(entity, out var id));
            Assert.Contains(repo.GetAllDownloading(), d => d.Id == id);

            // Installed takes the record out of the downloading list but keeps it among the
            // displayed ones.
            Assert.True(repo.UpdateState(id, (int)DownloadState.Installed));
            Assert.DoesNotContain(repo.GetAllDownloading(), d => d.Id == id);
            Assert.Contains(repo.GetAllDisplayed(), d => d.Id == id);

            entity.Id = id;
            entity.Status = "it's done";
            // With State set to the raw value 3, the record drops out of GetAllDisplayed.
            entity.State = 3;
            Assert.True(repo.Update(entity));
            var stored = repo.GetAll().Single(d => d.Id == id);
            Assert.Equal("it's done", stored.Status);
            Assert.DoesNotContain(repo.GetAllDisplayed(), d => d.Id == id);

            // A second add with the same ProductId, Name and FullName succeeds but returns the
            // existing id instead of a new row.
            Assert.True(repo.TryAdd(new DownloadEntity { ProductId = entity.ProductId, Name = "Tool", FullName = "/tmp/Tool" }, out var again));
            Assert.Equal(id, again);
            Assert.True(repo.Remove(id));
            Assert.DoesNotContain(repo.GetAll(), d => d.Id == id);
        }
    }
}
