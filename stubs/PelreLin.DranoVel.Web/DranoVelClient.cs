// Stand-in for the DranoVel web service client (outside code, absent from the tree): the members
// PelreLin.DranoVel.Web.Wrapper AppEventService and the Hub call, sent over HTTP as JSON to the DranoVel service at BaseUrl
// (appSettings "DranoVelServerUrl"; the stand-in server in stubs/StandInServer answers these paths):
//   GET  {base}api/app/id?name=<app name>    the app's numeric id as text, 404 for an unknown name
//   POST {base}api/app/heartbeat             DranoVel.Web.Common Heartbeat {AppData, PlatformData}
//   GET  {base}api/releasenotes              JSON array of DranoVel.Web.Common BouquetModel
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DranoVel.Web.Common;
using Newtonsoft.Json;

namespace PelreLin.DranoVel.Web
{
    /// <summary>
    /// Base of the DranoVel service clients: the service address and one shared HttpClient.
    /// </summary>
    public class WebService
    {
        private static string baseUrl;

        protected static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// The service address ending in "/", read from appSettings "DranoVelServerUrl" unless set.
        /// </summary>
        public static string BaseUrl
        {
            get { return baseUrl ?? (baseUrl = ConfigurationManager.AppSettings["DranoVelServerUrl"]); }
            set { baseUrl = value; }
        }

        protected static async Task<string> GetStringAsync(string path)
        {
            using (var response = await Client.GetAsync(BaseUrl + path).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// User-facing DranoVel data.
    /// </summary>
    public class UserService : WebService
    {
        public async Task<List<BouquetModel>> GetReleaseNotes()
        {
            return JsonConvert.DeserializeObject<List<BouquetModel>>(await GetStringAsync("api/releasenotes").ConfigureAwait(false));
        }
    }
}

namespace PelreLin.DranoVel.Web.Service
{
    /// <summary>
    /// App ids and usage events (heartbeats) of the DranoVel applications.
    /// </summary>
    public class AppService : WebService
    {
        public Task<string> GetAppId(string appName)
        {
            return GetStringAsync("api/app/id?name=" + Uri.EscapeDataString(appName));
        }

        public async Task<bool> UpdateHeartbeat(AppModel model, Dictionary<string, string> platformData)
        {
            var body = JsonConvert.SerializeObject(new Heartbeat { AppData = model, PlatformData = platformData });
            using (var response = await Client.PostAsync(BaseUrl + "api/app/heartbeat", new StringContent(body, Encoding.UTF8, "application/json")).ConfigureAwait(false))
            {
                return response.IsSuccessStatusCode;
            }
        }
    }
}
