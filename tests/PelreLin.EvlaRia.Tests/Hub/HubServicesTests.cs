using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Hub;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Tests.Web;
using PelreLin.EvlaRia.Web;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Hub
{
    [Collection("Hub")]
    public class HubServicesTests
    {
        private readonly HubFixture hub;

        public HubServicesTests(HubFixture hub)
        {
            this.hub = hub;
        }

        /// <summary>
        /// The network watch reports each change of the service's health once, and the temporary folders go at exit.
        /// </summary>
        [Fact]
        public async Task Network_watch_follows_the_service()
        {
            var states = new List<bool>();
            var services = new ServiceProvider();
            services.AddService<IProductManager>(hub.Get<IProductManager>());
            services.AddService<ReleaseNotesProvider>(hub.Get<ReleaseNotesProvider>());
            var environment = new HubEnvironment(services);
            environment.WebServiceConnectionChanged += (s, e) => states.Add(e.IsConnected);
            var packageFolder = environment.GetPackageTempDirById("any").Parent;
            using (var server = new StandInServer(hub.Folder))
            {
                services.AddService<WebService>(new AzureService(server.BaseUrl));
                Assert.True(await environment.CheckNetworkHealth());
                Assert.True(await environment.CheckNetworkHealth());
            }

            Assert.False(await environment.CheckNetworkHealth());
            Assert.False(environment.IsNetworkConnected);
            Assert.Equal(new[] { true, false }, states);
            Assert.True(packageFolder.Exists);
            environment.Clear();
            Assert.False(Directory.Exists(packageFolder.Parent.FullName));
        }

        /// <summary>
        /// The start-up FAQ synchronization unpacked the region's FAQ and kept its menus by language.
        /// </summary>
        [Fact]
        public void Faq_is_synchronized_from_the_server()
        {
            var faq = hub.Get<IFAQManager>();
            Assert.True(faq.HasFAQ());
            Assert.Contains("https://help.example/start", faq.GetFAQMenus("ENU"));
            Assert.Null(faq.GetFAQMenus("CHS"));
        }

        /// <summary>
        /// Release notes are found by product, culture and version, and fetched into a download's folder.
        /// </summary>
        [Fact]
        public async Task Release_notes_are_found_and_fetched()
        {
            var notes = hub.Get<ReleaseNotesProvider>();
            await notes.LoadReleaseNotesInfoAsync();
            Assert.EndsWith("/Studio/V2.0.0/1033/notes.pdf", notes.GetReleaseNotesFilePath("Studio", "en", "2.0.0"));
            Assert.Null(notes.GetReleaseNotesFilePath("Studio", "zh-Hans", "2.0.0"));

            var folder = Path.Combine(TestEntry.MachineFolder, "ReleaseNotes");
            notes.DownloadReleaseNotes("Studio", new Version(2, 0, 0), folder);
            var file = Path.Combine(folder, "VENDOR-OSW_Studio-V2.0.0_RN_EN.pdf");
            for (var i = 0; i < 50 && !File.Exists(file); i++)
            {
                await Task.Delay(100);
            }

            await Task.Delay(200);
            Assert.Equal("Studio 2.0 notes", File.ReadAllText(file));
        }

        /// <summary>
        /// Usage events go to the installer service (Record/appmodel) and as DranoVel heartbeats, under the app id
        /// of the package's first name word: the launch at start-up, installs and patch downloads.
        /// </summary>
        [Fact]
        public async Task Usage_events_are_sent()
        {
            var events = hub.Get<IDranoVelWebService>();
            var packages = hub.Get<IPackageProvider>();
            Assert.True(await events.SendInstallEventAsync(packages.GetPackage(hub.Studio20)));
            Assert.True(await events.SendDownloadEventAsync(packages.GetPackage(hub.ToolPatch)));

            var models = hub.Posted("api/v1/installer/Record/appmodel").Select(m => ((int)m["AppId"], (int)m["AppEvent"], (string)m["Version"])).ToList();
            Assert.Contains((7, 0, "1.0.0"), models);
            Assert.Equal(new[] { (21, 2, "2.0.0"), (22, 5, "1.0.1") }, models.Skip(models.Count - 2));
            var heartbeats = hub.Posted("api/app/heartbeat").Select(h => ((int)h["AppData"]["AppId"], (int)h["AppData"]["AppEvent"])).ToList();
            Assert.Equal(new[] { (21, 2), (22, 5) }, heartbeats.Skip(heartbeats.Count - 2));
        }
    }
}
