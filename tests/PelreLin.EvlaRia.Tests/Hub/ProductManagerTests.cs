using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Hub;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Web.Model;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Hub
{
    [Collection("Hub")]
    public class ProductManagerTests
    {
        private readonly HubFixture hub;

        public ProductManagerTests(HubFixture hub)
        {
            this.hub = hub;
        }

        /// <summary>
        /// The start-up synchronization fetched every Manifest.zip and the index into the package folder; each one
        /// lists the products, keeps the recorded products still detected, drops the others from the database and
        /// raises the count of updatable products (Studio 2.1 over the installed 2.0). The products' identities find
        /// each other in a set whatever the letter case. A product whose dependency is not at hand counts as not
        /// installed and the synchronization still ends. A product list that cannot be written to the database leaves
        /// the stored and the listed products as they were.
        /// </summary>
        [Fact]
        public async Task Synchronize_fetches_manifests_and_products_and_detects_installed_products()
        {
            Assert.True(File.Exists(InstallationUtility.ManifestDataPath));
            foreach (var zip in Directory.GetFiles(Path.Combine(hub.Folder, "packages"), "Manifest.zip", SearchOption.AllDirectories))
            {
                var id = new RaldaFen(new FileInfo(zip)).GetPackageId();
                Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(InstallationUtility.GetPackagePath(id)));
            }

            var products = hub.Get<IProductManager>();
            await hub.SynchronizeAsync();

            Assert.Equal(new[] { hub.Studio20, hub.Studio21, hub.Tool, hub.ToolPatch }.OrderBy(i => i), products.Products.Select(p => p.GetProductId()).OrderBy(i => i));
            Assert.Equal(hub.Studio20, Assert.Single(products.InstalledProducts).ProductId);
            var db = hub.Get<InstallationManager2>();
            Assert.Null(db.ProductRepo.GetProduct(hub.Tool));
            Assert.Equal(hub.Studio21, Assert.Single(products.AvailableProductUpdates).GetProductId());
            Assert.Equal(1, hub.Events.OfType<AvailableUpdatesEventArgs>().Last().AvailableUpdatesCount);
            for (var i = 0; i < 50 && db.ProductInfoRepo.LoadAllProductInfo().Count != 4; i++)
            {
                await Task.Delay(100);
            }

            Assert.Equal(4, db.ProductInfoRepo.LoadAllProductInfo().Count);

            var identities = new HashSet<IProductIdentity>(products.Products.Select(p => p.Identity));
            var studio = products.Products.Single(p => p.GetProductId() == hub.Studio21).Identity;
            Assert.Contains(new ProductIdentity(new PackageIdentityDto { CategoryId = studio.CategoryId, Platform = "WINDOWS", Arch = "X64", Version = studio.Version }), identities);
            Assert.True(identities.Add(new ProductIdentity(new PackageIdentityDto { CategoryId = studio.CategoryId })));

            var orphan = hub.Package("orphan", "Orphan", Guid.NewGuid(), "1.0.0", "Product", "<UseShell>false</UseShell>", HubFixture.Ref(Guid.NewGuid(), "1.0.0"), null, null, "");
            var local = InstallationUtility.GetPackagePath(orphan);
            File.Copy(Path.Combine(hub.Folder, "packages", "orphan", "Manifest.zip"), local);
            var completed = hub.Events.OfType<AvailableUpdatesEventArgs>().Count();
            var sqlite = new SqliteService(InstallationUtility.DataBaseFullName);
            try
            {
                await hub.SynchronizeAsync();
                Assert.Contains(orphan, products.Products.Select(p => p.GetProductId()));
                Assert.DoesNotContain(products.InstalledProducts, p => p.ProductId == orphan);
                Assert.True(hub.Events.OfType<AvailableUpdatesEventArgs>().Count() > completed);

                // The next write of the product list fails: the stored list and the listed products stay as they were.
                Directory.Delete(Path.Combine(hub.Folder, "packages", "orphan"), true);
                sqlite.ExecuteNonQuery($"CREATE TRIGGER FailNewInfo BEFORE INSERT ON ProductInfo WHEN NEW.CreatedDate > '{DateTime.UtcNow:s}' BEGIN SELECT RAISE(ABORT, 'disk full'); END;");
                await hub.SynchronizeAsync();
                Assert.Contains(orphan, products.Products.Select(p => p.GetProductId()));
                Assert.Contains(orphan, db.ProductInfoRepo.LoadAllProductInfo().Select(p => p.ProductId));
                Assert.Equal(5, db.ProductInfoRepo.LoadAllProductInfo().Count);
            }
            finally
            {
                sqlite.ExecuteNonQuery("DROP TRIGGER IF EXISTS FailNewInfo;");
                if (Directory.Exists(Path.Combine(hub.Folder, "packages", "orphan")))
                {
                    Directory.Delete(Path.Combine(hub.Folder, "packages", "orphan"), true);
                }

                File.Delete(local);
            }
        }
    }
}
