/*
 * Runs AzureService and DownloadClient against a StandInServer that serves a fixture folder with
 * one product package, one component package, the product's install file and FAQ files. The
 * fixture is built once and shared by every test in the class. Tests cover the health probe and
 * endpoint choice, product and reference lists, manifest and file properties with their MD5
 * hashes, resumed and restarted downloads, the official-product check and sent records, FAQ files
 * and menus, and the empty or null results when the server answers with failure or not at all.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Web;
using PelreLin.EvlaRia.Web.Model;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Web
{
    /// <summary>
    /// A data folder with one product (and its install file), one component and FAQ files, served by
    /// the stand-in server for all tests of the class.
    /// </summary>
    public sealed class InstallerServerFixture : IDisposable
    {
        /// <summary>
        /// Written as the ComponentId of each manifest's Identity; ListsProducts compares the
        /// product's CategoryId with it.
        /// </summary>
        public static readonly Guid ProductCategory = new Guid("6f1c2a5e-3b7d-4c9e-a1f0-2d4b6e8f0a11");
        public static readonly Guid ComponentCategory = new Guid("9d2e4f6a-1b3c-4d5e-8f7a-0c1b2d3e4f50");

        public InstallerServerFixture()
        {
            // The folder is under the system temp path, apart from TestEntry.MachineFolder, and
            // Dispose deletes it.
            Folder = Path.Combine(Path.GetTempPath(), "web-" + Guid.NewGuid().ToString("N"));
            // 300000 bytes from a fixed seed, the same on every run; the download tests start from
            // a 100000-byte part of it.
            InstallFile = new byte[300000];
            new Random(7).NextBytes(InstallFile);
            // The product's version has four fields and the component's three; each call returns
            // the id PackageIdGenerator derives from category, platform, arch and version.
            ProductId = MakePackage("studio", "Product", ProductCategory, "1.2.3.0", "Sample Studio", "SampleStudio.msi", InstallFile);
            ComponentId = MakePackage("core", "Component", ComponentCategory, "1.2.3", "Studio Core", "Core.msi", new byte[] { 1, 2, 3 });
            // FAQ files sit under faq/1, matching Region "1"; FAQ.zip is the first 5000
            // install-file bytes, and Menus.json has only an "enu" entry.
            Directory.CreateDirectory(Path.Combine(Folder, "faq", "1"));
            File.WriteAllBytes(Path.Combine(Folder, "faq", "1", "FAQ.zip"), InstallFile.Take(5000).ToArray());
            File.WriteAllText(Path.Combine(Folder, "faq", "1", "Menus.json"), @"{""enu"":[{""Name"":""Start"",""Url"":""https://help.example/start""}]}");
            // The server starts only after every file it serves exists.
            Server = new StandInServer(Folder);
        }

        public string Folder { get; }
        public byte[] InstallFile { get; }
        public string ProductId { get; }
        public string ComponentId { get; }
        public StandInServer Server { get; }

        /// <summary>
        /// Disk path of a package's Manifest.zip, used to compute the hash and length the server
        /// should report.
        /// </summary>
        public string ManifestZip(string folderName) => Path.Combine(Folder, "packages", folderName, "Manifest.zip");

        /// <summary>
        /// Writes Manifest.xml into src/&lt;folder&gt;, zips it into
        /// packages/&lt;folder&gt;/Manifest.zip, puts the install file beside the zip and returns
        /// the package id from the same identity the manifest declares. Name and Description are
        /// $-references resolved from the en-US strings, so the product's name comes back as
        /// "Sample Studio".
        /// </summary>
        private string MakePackage(string folderName, string type, Guid category, string version, string name, string installFile, byte[] content)
        {
            var source = Path.Combine(Folder, "src", folderName);
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "Manifest.xml"),
                $@"<Manifest PackageDefVer=""1.0.3"">
  <Strings><Culture Name=""en-US""><String Name=""Name"">{name}</String><String Name=""Description"">{name} tool.</String></Culture></Strings>
  <Identity><ComponentId>{category}</ComponentId><Platform>Windows</Platform><Arch>x64</Arch><Version>{version}</Version></Identity>
  <Metadata><Name>$Name</Name><Description>$Description</Description><Type>{type}</Type><DefaultLang>en-US</DefaultLang><SupportDownload>true</SupportDownload><VersionStatus>Beta</VersionStatus></Metadata>
  <InstallInfo><InstallFile><FileName>{installFile}</FileName></InstallFile></InstallInfo>
</Manifest>");
            var package = Path.Combine(Folder, "packages", folderName);
            Directory.CreateDirectory(package);
            // CreateFromDirectory zips the folder's contents, so Manifest.xml sits at the root of
            // the zip.
            ZipFile.CreateFromDirectory(source, Path.Combine(package, "Manifest.zip"));
            File.WriteAllBytes(Path.Combine(package, installFile), content);
            return PackageIdGenerator.Generate(category, "Windows", "x64", new Version(version));
        }

        public void Dispose()
        {
            // Stops the server before deleting the folder it serves.
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    public class AzureServiceTests : IClassFixture<InstallerServerFixture>
    {
        private readonly InstallerServerFixture data;
        private readonly AzureService service;

        public AzureServiceTests(InstallerServerFixture data)
        {
            this.data = data;
            // Uses the server's address directly, so no endpoint probing happens for this
            // instance.
            service = new AzureService(data.Server.BaseUrl);
        }

        /// <summary>
        /// Points the automatic endpoint probe at local addresses instead of the built-in hosts.
        /// </summary>
        private class LocalAzureService : AzureService
        {
            /// <summary>
            /// The addresses DetectHealth probes, in the order given.
            /// </summary>
            private readonly IList<string> endpoints;

            public LocalAzureService(params string[] endpoints)
            {
                this.endpoints = endpoints;
            }

            public override IList<string> GetAvailableEndpoints() => endpoints;
        }

        /// <summary>
        /// Base64 of the MD5 bytes, the form in which the server reports Hash.
        /// </summary>
        private static string Md5(string file)
        {
            using (var md5 = ChecksumAlgorithmFactory.CreateHashAlgorithm(ChecksumAlgorithmNames.Md5Algorithm))
            {
                return Convert.ToBase64String(md5.ComputeHash(File.ReadAllBytes(file)));
            }
        }

        [Fact]
        public async Task HealthCheckAndEndpointChoice()
        {
            // The fixed address points at the running server, so the probe succeeds.
            Assert.True(await service.DetectHealth());

            using (var server = new StandInServer(data.Folder))
            {
                // The first endpoint is a free port with nothing listening, the second the live
                // server; the probe passes over the dead one and takes the live one as BaseUrl.
                var auto = new LocalAzureService($"http://127.0.0.1:{StandInServer.FreePort()}/", server.BaseUrl);
                Assert.True(await auto.DetectHealth());
                Assert.Equal(server.BaseUrl, auto.BaseUrl);

                // Once the only live server stops, no endpoint answers, DetectHealth is false and
                // BaseUrl falls back to the empty string.
                server.Dispose();
                Assert.False(await auto.DetectHealth());
                Assert.Equal(string.Empty, auto.BaseUrl);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("0b3f6c1d-8e2a-4f57-9c3b-7a1e5d2f4c60")]
        public async Task ListsProducts(string userId)
        {
            // Both a null user and a Guid user get the single fixture product.
            var product = Assert.Single(await service.QueryAllProducts(userId));

            Assert.Equal(InstallerServerFixture.ProductCategory, product.Identity.CategoryId);
            Assert.Equal("1.2.3.0", product.Identity.Version);
            Assert.Equal("Sample Studio", product.Name);
            Assert.Equal(VersionStatus.Beta, product.VersionStatus);
            Assert.True(product.CanDownload);
            // Rebuilding the package id from the returned identity must give the fixture's id, so
            // platform, arch and version come back as written.
            Assert.Equal(data.ProductId, PackageIdGenerator.Generate(product.Identity.CategoryId, product.Identity.Platform, product.Identity.Arch, new Version(product.Identity.Version)));
            // References list only the component.
            Assert.Equal(data.ComponentId, Assert.Single(await service.QueryAllReferences(userId)).PackageId);
        }

        [Fact]
        public async Task ReadsManifestIndexAndFileProperties()
        {
            // The manifest index contains the component's package id.
            Assert.Contains(data.ComponentId, await service.GetManifestDataAsync());
            // The reported hash equals the base64 MD5 of the component's Manifest.zip on disk.
            Assert.Equal(Md5(data.ManifestZip("core")), (await service.GetComponentInfo(data.ComponentId, new RequestOptions { Region = "1" })).Hash);

            var manifest = await service.GetComponentFileProperties(data.ProductId, "Manifest.zip", null);
            Assert.Equal(Md5(data.ManifestZip("studio")), manifest.Hash);
            Assert.Equal(new FileInfo(data.ManifestZip("studio")).Length, manifest.Length);

            // With an access token and region, the returned URI serves the exact install-file
            // bytes.
            var install = await service.GetComponentFileProperties(data.ProductId, "SampleStudio.msi", new RequestOptions { AccessToken = Guid.NewGuid().ToString(), Region = "1" });
            Assert.Equal(data.InstallFile.Length, install.Length);
            using (var client = new WebClient())
            {
                Assert.Equal(data.InstallFile, client.DownloadData(install.Uri));
            }
        }

        [Fact]
        public async Task DownloadResumesPartialFileAndChecksumMatches()
        {
            // The properties give the install file's URI, hash and algorithm name.
            var properties = await service.GetComponentFileProperties(data.ProductId, "SampleStudio.msi", null);
            var file = Path.Combine(data.Folder, "partial.msi.download");
            // Leaves a 100000-byte partial file, so DownloadClient has 200000 bytes left to fetch.
            File.WriteAllBytes(file, data.InstallFile.Take(100000).ToArray());
            var progress = new List<InstallerDownloadProgressChangedEventArgs>();

            using (var client = new DownloadClient())
            {
                client.DownloadProgressChanged += (s, e) => progress.Add(e);
                await client.DownloadFileTaskAsync(new Uri(properties.Uri), file);
            }

            Assert.Equal(data.InstallFile, File.ReadAllBytes(file));
            // The algorithm is chosen from the name the server sent in HashArgorithm.
            using (var algorithm = ChecksumAlgorithmFactory.CreateHashAlgorithm(properties.HashArgorithm))
            {
                Assert.Equal(properties.Hash, Convert.ToBase64String(algorithm.ComputeHash(File.ReadAllBytes(file))));
            }
            // The first progress event already counts more than the 100000 bytes on disk, every
            // event reports the whole length as its total, and the last one reports 100.
            Assert.True(progress.First().BytesReceived > 100000);
            Assert.All(progress, p => Assert.Equal(data.InstallFile.Length, p.TotalBytesToReceive));
            Assert.Equal(100, progress.Last().ProgressPercentage);
        }

        [Fact]
        public async Task DownloadRestartsWhenRangeIgnoredAndEndsWhenFileComplete()
        {
            var file = Path.Combine(data.Folder, "whole.msi.download");
            File.WriteAllBytes(file, data.InstallFile.Take(100000).ToArray());
            // A listener on a free port that ignores the Range header.
            var url = $"http://127.0.0.1:{StandInServer.FreePort()}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // A server without range support: 200 and the whole file, whatever the Range header says.
            var serve = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                context.Response.ContentLength64 = data.InstallFile.Length;
                context.Response.OutputStream.Write(data.InstallFile, 0, data.InstallFile.Length);
                context.Response.Close();
            });
            using (var client = new DownloadClient())
            {
                // The server sends all 300000 bytes with status 200, so the client must overwrite
                // the partial file instead of appending to it.
                await client.DownloadFileTaskAsync(new Uri(url), file);
            }
            await serve;
            listener.Close();
            // Appending would leave 400000 bytes; the file must equal the install file exactly.
            Assert.Equal(data.InstallFile, File.ReadAllBytes(file));

            // The file is complete, so the stand-in answers the range with 416.
            var properties = await service.GetComponentFileProperties(data.ProductId, "SampleStudio.msi", null);
            // Captured from DownloadFileCompleted to check that a finished file ends without an
            // error.
            AsyncCompletedEventArgs completed = null;
            using (var client = new DownloadClient())
            {
                client.DownloadFileCompleted += (s, e) => completed = e;
                await client.DownloadFileTaskAsync(new Uri(properties.Uri), file);
            }
            // No error, and the file is left as it was.
            Assert.Null(completed.Error);
            Assert.Equal(data.InstallFile, File.ReadAllBytes(file));
        }

        [Fact]
        public async Task ChecksOfficialProductAndSendsRecords()
        {
            // "Sample Studio" at 1.2.3 counts as official; another name with the same version does
            // not.
            Assert.True(await service.CheckIfOfficialProductAsync("Sample Studio", "1.2.3"));
            Assert.False(await service.CheckIfOfficialProductAsync("Other", "1.2.3"));

            await service.AddRecordAsync(data.ProductId, null, RecordAction.Download);
            await service.AddAppModelAsync(new { AppId = 7, Version = "1.0", AppEvent = 0 });

            using (var client = new WebClient())
            {
                // The Record endpoint returns the received records as a JSON array, so the last
                // element is the one just sent.
                var record = JArray.Parse(client.DownloadString(data.Server.BaseUrl + "api/v1/installer/Record")).Last;
                Assert.Equal(data.ProductId, (string)record["PackageId"]);
                Assert.Equal((int)RecordAction.Download, (int)record["Action"]);
                Assert.Equal(Guid.Empty, (Guid)record["UserId"]);
                var appModel = JArray.Parse(client.DownloadString(data.Server.BaseUrl + "api/v1/installer/Record/appmodel")).Last;
                Assert.Equal(7, (int)appModel["AppId"]);
            }
        }

        [Fact]
        public async Task FaqFilePropertiesAndDownload()
        {
            // Region "1" matches faq/1; Region "2" has no folder and gives null (829).
            var properties = await service.GetFaqFileProperties("FAQ.zip", new RequestOptions { Region = "1" });
            var file = Path.Combine(data.Folder, "FAQ.zip");

            // DownloadFile returns a result whose DownloadFile is the saved file at the given
            // path.
            var result = await service.DownloadFile(new Uri(properties.Uri), file);

            Assert.True(result.Success);
            Assert.Equal(file, result.DownloadFile.FullName);
            Assert.Equal(properties.Length, result.DownloadFile.Length);
            Assert.Equal(properties.Hash, Md5(file));
            Assert.Null(await service.GetFaqFileProperties("FAQ.zip", new RequestOptions { Region = "2" }));
            // "ENU" finds the "enu" entry; "CHS" has none and gives null.
            Assert.Equal("Start", (string)JArray.Parse(await service.GetFaqMenus("ENU"))[0]["Name"]);
            Assert.Null(await service.GetFaqMenus("CHS"));
        }

        [Fact]
        public async Task NonSuccessEnvelopeGivesNoData()
        {
            // A user id that is not a Guid gets a non-success envelope, which QueryAllProducts
            // turns into an empty list.
            Assert.Empty(await service.QueryAllProducts("not-a-user"));
            // A file the package lacks, or a package id the server does not know, gives null
            // properties.
            Assert.Null(await service.GetComponentFileProperties(data.ProductId, "Missing.msi", null));
            Assert.Null(await service.GetComponentFileProperties("0123", "Manifest.zip", null));
        }

        [Fact]
        public async Task ServerDownGivesFalseAndEmptyResults()
        {
            // Nothing listens on this port, so every call fails without throwing: false, an empty
            // list, nulls and an unsuccessful download result.
            var down = new AzureService($"http://127.0.0.1:{StandInServer.FreePort()}/");

            Assert.False(await down.DetectHealth());
            Assert.Empty(await down.QueryAllProducts(null));
            Assert.Null(await down.GetManifestDataAsync());
            Assert.Null(await down.GetComponentFileProperties(data.ProductId, "Manifest.zip", null));
            Assert.False((await down.DownloadFile(new Uri(down.BaseUrl + "blob/x"), Path.Combine(data.Folder, "x"))).Success);
        }
    }
}
