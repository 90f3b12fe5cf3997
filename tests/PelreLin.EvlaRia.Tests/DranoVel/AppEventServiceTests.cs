using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PelreLin.DranoVel.Web;
using PelreLin.DranoVel.Web.Wrapper;
using PelreLin.EvlaRia.Tests.Web;
using Xunit;

namespace PelreLin.EvlaRia.Tests.DranoVel
{
    /// <summary>
    /// The stand-in DranoVel service with an app id table, and two legacy
    /// products in the Uninstall key of the test registry.
    /// </summary>
    public sealed class DranoVelServerFixture : IDisposable
    {
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private readonly string[] products = { "DranoVelTest-ISP", "DranoVelTest-DOP" };

        public DranoVelServerFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "dranovel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "dranovel"));
            File.WriteAllLines(Path.Combine(Folder, "dranovel", "apps.txt"), new[] { "EvlaRia=7", "ISPSoft=11", "DOPSoft=12" });
            SetProduct(products[0], "ISPSoft 3.16", "3.16.0");
            SetProduct(products[1], "DOPSoft 4.00.07", "4.0");
            Server = new StandInServer(Folder);
            WebService.BaseUrl = Server.BaseUrl;
        }

        public string Folder { get; }
        public StandInServer Server { get; }

        private static void SetProduct(string key, string displayName, string version)
        {
            using (var product = Registry.LocalMachine.CreateSubKey(Uninstall + key))
            {
                product.SetValue("DisplayName", displayName);
                product.SetValue("DisplayVersion", version);
            }
        }

        /// <summary>
        /// The heartbeats the server received for one user.
        /// </summary>
        public async Task<JToken[]> HeartbeatsOf(Guid userId)
        {
            using (var client = new HttpClient())
            {
                var all = JArray.Parse(await client.GetStringAsync(Server.BaseUrl + "api/app/heartbeat"));
                return all.Where(h => (string)h["AppData"]["UserId"] == userId.ToString()).ToArray();
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            foreach (var key in products)
            {
                Registry.LocalMachine.DeleteSubKeyTree(Uninstall + key, false);
            }
            Directory.Delete(Folder, true);
        }
    }

    public class AppEventServiceTests : IClassFixture<DranoVelServerFixture>
    {
        private readonly DranoVelServerFixture fixture;

        public AppEventServiceTests(DranoVelServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task LaunchEventReachesTheServerWithPlatformData()
        {
            var userId = Guid.NewGuid();

            Assert.True(await new AppEventService().SendLaunchEventAsync(userId, ApplicationNames.EvlaRia, "1.2.0"));

            var heartbeat = Assert.Single(await fixture.HeartbeatsOf(userId));
            Assert.Equal("7|1.2.0|0", $"{heartbeat["AppData"]["AppId"]}|{heartbeat["AppData"]["Version"]}|{heartbeat["AppData"]["AppEvent"]}");
            var platform = (JObject)heartbeat["PlatformData"];
            Assert.Equal(new[] { "DeviceId", "FullDeviceName", "Processor", "RAM", "WinEdition", "WinVersion", "OSBuild" }, platform.Properties().Select(p => p.Name));
            Assert.StartsWith(Environment.MachineName, (string)platform["FullDeviceName"]);
            Assert.EndsWith(" GB available", (string)platform["RAM"]);
        }

        [Fact]
        public async Task LegacyProductsAreReportedAsDetectEvents()
        {
            var userId = Guid.NewGuid();

            Assert.True(await new AppEventService().SendLegacyProductsDetectEventAsync(userId));

            var sent = (await fixture.HeartbeatsOf(userId)).Select(h => $"{h["AppData"]["AppId"]}|{h["AppData"]["Version"]}|{h["AppData"]["AppEvent"]}");
            Assert.Equal(new[] { "11|3.16.0|4", "12|4.00.07|4" }, sent);
        }

        [Fact]
        public async Task LaunchOfAnAppTheServerDoesNotKnowAnswersFalse()
        {
            var userId = Guid.NewGuid();

            Assert.False(await new AppEventService().SendLaunchEventAsync(userId, "NoSuchApp", "1.0"));

            Assert.Empty(await fixture.HeartbeatsOf(userId));
        }
    }
}
