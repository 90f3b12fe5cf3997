using DranoVel.Web.Common;
using Newtonsoft.Json;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// The Hub's client of the DranoVel sign-in service (GET {DranoVel base URL}api/user/signin,
    /// answering the signed-in user as JSON, or an error code such as "access_denied"). The user is
    /// kept in a cache file in the user's local app data, from which the next start signs in
    /// silently. The service has no page of its own here, so UseEmbeddedBrowser changes nothing.
    /// </summary>
    public class LogonService : ILogonService
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly ServiceProvider serviceProvider;

        private readonly string userCacheFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            HubConsts.VendorName,
            HubConsts.DranoVel,
            HubConsts.JalteRioProcessName,
            "User.json");

        public LogonService(ServiceProvider sp)
        {
            this.serviceProvider = sp;
        }

        public event EventHandler<LoginStateChangedEventArgs> LoginStateChanged;

        public User LoginUser { get; private set; }

        public bool IsLogin => LoginUser != null;

        private IProductManager ProductManager => serviceProvider.GetService<IProductManager>();

        public async Task<bool> Login()
        {
            try
            {
                using (var response = await client.GetAsync(PelreLin.DranoVel.Web.WebService.BaseUrl + "api/user/signin").ConfigureAwait(false))
                {
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        // authentication_canceled / access_denied, or any other failure
                        LogService.Info(nameof(LogonService) + "." + nameof(Login), $"Sign-in refused ({(int)response.StatusCode}): {content}");
                        return false;
                    }

                    var user = JsonConvert.DeserializeObject<User>(content);
                    if (user == null || user.UserId == Guid.Empty)
                    {
                        return false;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(userCacheFile));
                    File.WriteAllText(userCacheFile, content);
                    SetUser(user);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(LogonService) + "." + nameof(Login), ex.Message);
                return false;
            }
        }

        public void Logout()
        {
            try
            {
                File.Delete(userCacheFile);
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(LogonService) + "." + nameof(Logout), ex.Message);
            }

            SetUser(null);
        }

        public bool LoginByUserCache()
        {
            try
            {
                var user = File.Exists(userCacheFile) ? JsonConvert.DeserializeObject<User>(File.ReadAllText(userCacheFile)) : null;
                if (user == null || user.UserId == Guid.Empty)
                {
                    return false;
                }

                SetUser(user);
                return true;
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(LogonService) + "." + nameof(LoginByUserCache), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The product list is queried per user, so a sign-in synchronizes it again (the start-up
        /// leaves the synchronization to the sign-in when one succeeds).
        /// </summary>
        private void SetUser(User user)
        {
            LoginUser = user;
            LoginStateChanged?.Invoke(this, new LoginStateChangedEventArgs(IsLogin));
            if (IsLogin)
            {
                ProductManager?.Synchronize();
            }
        }
    }
}
