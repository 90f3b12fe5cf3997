using System;
using System.Net;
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
    }
}
