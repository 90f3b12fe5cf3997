using PelreLin.DranoVel.Web.Service;
using DranoVel.Web.Common;
using DranoVel.Web.Common.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelreLin.DranoVel.Web.Wrapper
{
    public interface IAppEventService
    {
        Task<bool> SendLaunchEventAsync(Guid? userId, string appName, string version);

        Task<bool> SendEventAsync(AppModel model);

        Task<bool> SendEventAsync(AppModel model, Dictionary<string, string> data);

        Task<bool> SendLegacyProductsDetectEventAsync(Guid? userId);
    }

    /// <summary>
    /// Wraps AppService so each event is sent with the collected machine details attached.
    /// </summary>
    public class AppEventService : AppService, IAppEventService
    {
        /// <summary>
        /// Send the hearbeat data when launch the application 
        /// </summary>
        /// <param name="userId">current UserId</param>
        /// <param name="appName">application name</param>
        /// <param name="version">application version</param>
        /// <returns></returns>
        public async Task<bool> SendLaunchEventAsync(Guid? userId, string appName, string version)
        {
            // Any failure, including a name that GetAppId cannot turn into a number, ends in false
            // rather than an exception.
            try
            {
                // convert to appid
                string appId = await this.GetAppId(appName);

                // Int16.Parse throws when the id is not a whole number between -32768 and 32767;
                // the catch below turns that into false.
                AppModel model = new AppModel
                {
                    UserId = userId,
                    AppId = Int16.Parse(appId),
                    Version = version,
                    AppEvent = AppEvent.Launch
                };

                return await SendEventAsync(model);
            }
            catch (Exception ex)
            {
                // The exception is dropped, so callers only learn that sending failed, not why.
                return false;
            }
        }

        /// <summary>
        /// Send the hearbeat data when detect the legacy software
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<bool> SendLegacyProductsDetectEventAsync(Guid? userId)
        {
            try
            {
                // Returns zero, one or two entries, so at most two events are sent here.
                List<AppInfo> programs = DranoVelProductCollector.CollectLegacyPrograms();

                // Events go out one at a time; the first failing lookup or parse stops the loop,
                // and products not yet reached are not reported.
                foreach (var product in programs)
                {
                    // convert to appid
                    string appId = await this.GetAppId(product.AppName);

                    AppModel model = new AppModel
                    {
                        UserId = userId,
                        AppId = Int16.Parse(appId),
                        Version = product.Version,
                        AppEvent = AppEvent.LegacyProductsDetect
                    };

                    // The result of each send is ignored, so true below only means no exception
                    // was thrown, not that every event was accepted.
                    await SendEventAsync(model);
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Send the hearbeat data for specific model input
        /// </summary>
        /// <param name="model">event model</param>
        /// <returns></returns>
        public async Task<bool> SendEventAsync(AppModel model)
        {
            // Passing null means only the platform data is sent.
            return await this.SendEventAsync(model, null);
        }

        /// <summary>
        /// Send the hearbeat data for specific model input
        /// </summary>
        /// <param name="model">event model</param>
        /// <param name="data">custom data, only added for keys not already collected</param>
        /// <returns></returns>
        public async Task<bool> SendEventAsync(AppModel model, Dictionary<string, string> data)
        {
            // The model is checked before any machine data is collected, so a null model costs no
            // registry reads.
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            // collect current platform data, such as processor nm,installed ram...etc.
            Dictionary<string, string> customData = PlatformDataCollector.CollectData();

            // add custom data
            if (data != null && data.Any())
            {
                // Collected platform keys take priority: a caller entry named "DeviceId" or "RAM"
                // is skipped, not overwritten.
                foreach (var item in data)
                {
                    if (!customData.ContainsKey(item.Key))
                    {
                        customData.Add(item.Key, item.Value);
                    }
                }
            }

            return await this.UpdateHeartbeat(model, customData);
        }
    }
}
