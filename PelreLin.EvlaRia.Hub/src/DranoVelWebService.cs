/*
 * Reports package download and install events, and app launches, to the web and event services.
 * For a package it builds an AppModel from the logged-in user id, the package version cut to three
 * fields, and a numeric app id. That id is looked up by the first word of the package name. It
 * then sets the event type, which depends on whether the package is a product patch, records the
 * model with the web service and sends it as an event. Package-event failures are logged and
 * reported as false; the launch path has no catch.
 */
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Web;
using PelreLin.DranoVel.Web.Service;
using PelreLin.DranoVel.Web.Wrapper;
using System;
using System.Reflection;
using System.Threading.Tasks;
using DranoVel.Web.Common;
using DranoVel.Web.Common.Helper;

namespace PelreLin.EvlaRia.Hub
{
    using Logger = PelreLin.EvlaRia.Logger.LogService;

    public class DranoVelWebService : IDranoVelWebService
    {
        private const int VersionFieldCount = 3;

        private readonly ServiceProvider serviceProvider;
        private readonly IAppEventService eventService;
        private readonly WebService webService;

        private ILogonService LogonService
        {
            // This is resolved from the provider on every access rather than cached, and callers
            // use null-conditional access so a missing service yields a null user id.
            get { return serviceProvider.GetService<ILogonService>(); }
        }
        private IPackageProvider PackageProvider
        {
            get { return serviceProvider.GetService<IPackageProvider>(); }
        }

        public DranoVelWebService(ServiceProvider sp, IAppEventService eventService, WebService webService)
        {
            this.serviceProvider = sp;
            this.eventService = eventService;
            this.webService = webService;
        }

        public async Task<bool> SendDownloadEventAsync(IPackage package)
        {
            try
            {
                AppModel model = await GenerateAppModelAsync(package);
                if (model == null) return false;

                model.AppEvent = package.IsProductPatch(PackageProvider) ? AppEvent.DOWNLOAD_PATCH : AppEvent.DOWNLOAD;
                // The model is recorded before the event is sent, so a failed send still leaves
                // this record in place.
                await webService.AddAppModelAsync(model);

                return await eventService.SendEventAsync(model);
            }
            catch (Exception ex)
            {
                // package may be null here because GenerateAppModelAsync throws
                // ArgumentNullException for it, which lands in this catch.
                Logger.Error("SendDownloadEvent", $"Send {package?.GetPackageName()} DOWNLOAD event error: {ex.Message}");
                return false;
            }
        }
        public async Task<bool> SendInstallEventAsync(IPackage package)
        {
            try
            {
                AppModel model = await GenerateAppModelAsync(package);
                if (model == null) return false;

                model.AppEvent = package.IsProductPatch(PackageProvider) ? AppEvent.INSTALL_PATCH : AppEvent.INSTALL;
                await webService.AddAppModelAsync(model);

                return await eventService.SendEventAsync(model);
            }
            catch (Exception ex)
            {
                Logger.Error("SendInstallEvent", $"Send {package?.GetPackageName()} INSTALL event error: {ex.Message}");
                return false;
            }
        }
        public async Task<bool> SendDownloadAndInstallEventAsync(IPackage package)
        {
            try
            {
                AppModel model = await GenerateAppModelAsync(package);
                if (model == null) return false;

                model.AppEvent = package.IsProductPatch(PackageProvider) ? AppEvent.DOWNLOAD_PATCH : AppEvent.DOWNLOAD;
                await webService.AddAppModelAsync(model);

                // The install step runs only if the download event was sent successfully, and it
                // reuses the same model with only AppEvent changed.
                bool downloadResult = await eventService.SendEventAsync(model);
                if (!downloadResult) return false;

                model.AppEvent = package.IsProductPatch(PackageProvider) ? AppEvent.INSTALL_PATCH : AppEvent.INSTALL;
                await webService.AddAppModelAsync(model);

                return await eventService.SendEventAsync(model);
            }
            catch (Exception ex)
            {
                Logger.Error("SendInstallEvent", $"Send {package?.GetPackageName()} DOWNLOAD & INSTALL event error: {ex.Message}");
                return false;
            }
        }

        public async Task<bool> SendLaunchEventAsync()
        {
            // Unlike the package methods, this one has no catch, so any exception reaches the
            // caller.
            Guid? userId = LogonService?.LoginUser?.UserId;
            string version = Assembly.GetEntryAssembly().GetName().Version.ToString(VersionFieldCount);

            await webService.AddAppModelAsync(new AppModel()
            {
                UserId = userId,
                Version = version,
                AppEvent = AppEvent.OPEN,
                AppId = 7
            });

            // The event service receives the user id, application name and version directly, not
            // the model built above.
            return await eventService.SendLaunchEventAsync(userId, ApplicationNames.EvlaRia, version);
        }

        public async Task<bool> SendLegacyProductsDetectEventAsync(Guid? userId)
        {
            return await eventService.SendLegacyProductsDetectEventAsync(userId);
        }

        private async Task<AppModel> GenerateAppModelAsync(IPackage package)
        {
            if (package == null) throw new ArgumentNullException(nameof(package));

            Guid? userId = LogonService?.LoginUser?.UserId;
            string version = package.Manifest.Identity.Version.ToString(VersionFieldCount);
            short appId = await GetAppIdAsync(package);

            return new AppModel()
            {
                UserId = userId,
                AppId = appId,
                Version = version
            };
        }
        private async Task<short> GetAppIdAsync(IPackage package)
        {
            string appName = GetAppName(package);

            // GetAppId is called through the concrete AppEventService type, so any other
            // IAppEventService implementation throws here; the Send methods catch that and return
            // false.
            AppEventService service = eventService as AppEventService;
            if (service == null) throw new InvalidCastException(nameof(eventService));

            // short.Parse throws on a reply that is not numeric or lies outside -32768..32767, and
            // that also ends as false in the Send methods.
            return short.Parse(await service.GetAppId(appName));
        }
        private string GetAppName(IPackage package)
        {
            if (package == null) throw new ArgumentNullException(nameof(package));

            string packageName = package.Manifest.Metadata.PackageName.Trim();
            int spaceIndex = packageName.IndexOf(" ");

            // After trimming, a space can never be at index 0, so " Foo Bar " gives "Foo", and a
            // name with no space is returned whole.
            if (spaceIndex > 0) return packageName.Substring(0, spaceIndex);
            else return packageName;
        }
    }
}
