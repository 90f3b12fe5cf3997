using System;
using System.IO;
using System.Net;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Hub.View.Guide;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Hub
{
    /// <summary>
    /// The jobs of the Hub window that run without WPF.
    /// </summary>
    [Collection("Hub")]
    public class HubWindowJobTests
    {
        private readonly HubFixture hub;

        public HubWindowJobTests(HubFixture hub)
        {
            this.hub = hub;
        }

        /// <summary>
        /// The proxy saved in the settings window carries the web requests of the Hub; cleared, they go direct again.
        /// The collection runs alone, so no other request meets the proxy meanwhile.
        /// </summary>
        [Fact]
        public void Saved_proxy_carries_the_web_requests()
        {
            var server = new Uri("http://server.example/api");
            var before = hub.Settings.ServerProxy;
            try
            {
                hub.Settings.ServerProxy = "http://127.0.0.1:3128";
                Assert.Equal(new Uri("http://127.0.0.1:3128/"), WebRequest.DefaultWebProxy.GetProxy(server));
            }
            finally
            {
                hub.Settings.ServerProxy = before;
            }

            Assert.NotEqual(new Uri("http://127.0.0.1:3128/"), WebRequest.DefaultWebProxy.GetProxy(server));
        }

        /// <summary>
        /// Help opens Manual\&lt;language&gt;\index.html and the first-run guide lists Instruction\&lt;language&gt;, for each language the Hub offers.
        /// </summary>
        [Fact]
        public void Manual_and_guide_ship_for_every_language()
        {
            var before = hub.Settings.SelectedCulture;
            try
            {
                foreach (var culture in hub.Settings.SupportedCultures)
                {
                    hub.Settings.SelectedCulture = culture;
                    Assert.NotEmpty(new GuideViewModel().GuideImageList);
                    Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HubConsts.UserManualFolder, culture.ThreeLetterWindowsLanguageName, HubConsts.UserManualName)));
                }
            }
            finally
            {
                hub.Settings.SelectedCulture = before;
            }
        }
    }
}
