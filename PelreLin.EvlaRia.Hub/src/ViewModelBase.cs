using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Web;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Base of the Hub's view models: the services registered by App.InitializeServices, navigation
    /// between the pages, and the refresh and localization hooks.
    /// </summary>
    public abstract class ViewModelBase : WPF.Extension.Library.Presentation.ViewModelBase, IRender
    {
        protected readonly ServiceProvider serviceProvider = ServiceProvider.Instance;

        /// <summary>
        /// Texts are raised again whenever the user picks another culture.
        /// </summary>
        protected ViewModelBase()
        {
            if (Settings != null)
            {
                Settings.CultureChanged += (s, e) => NotifyLocalizationUpdate();
            }
        }

        protected IHubSettings Settings => serviceProvider.GetService<IHubSettings>();

        protected IProductManager ProductManager => serviceProvider.GetService<IProductManager>();

        protected IDownloadManager2 DownloadManager => serviceProvider.GetService<IDownloadManager2>();

        protected IInstallManager InstallManager => serviceProvider.GetService<IInstallManager>();

        protected IPackageProvider PackageProvider => serviceProvider.GetService<IPackageProvider>();

        protected ILogonService LogonService => serviceProvider.GetService<ILogonService>();

        protected IHubEnvironment HubEnv => serviceProvider.GetService<IHubEnvironment>();

        protected WebService WebService => serviceProvider.GetService<WebService>();

        protected IDranoVelWebService DiaWebService => serviceProvider.GetService<IDranoVelWebService>();

        protected IFAQManager FAQManager => serviceProvider.GetService<IFAQManager>();

        protected ReleaseNotesProvider ReleaseNotesProvider => serviceProvider.GetService<ReleaseNotesProvider>();

        protected InstallationManager InstallationManager => serviceProvider.GetService<InstallationManager>();

        /// <summary>
        /// App.InitializeServices registers none, so it is null.
        /// </summary>
        protected IInstallAgent InstallAgent => serviceProvider.GetService<IInstallAgent>();

        /// <summary>
        /// Registered by the main window once it has loaded, so it is null before that.
        /// </summary>
        protected INotificationService notificationService => serviceProvider.GetService<INotificationService>();

        protected Dispatcher Dispatcher => serviceProvider.GetService<Dispatcher>();

        /// <summary>
        /// Re-reads the data of the view model; the base has nothing to read.
        /// </summary>
        public virtual void Refresh()
        {
        }

        /// <summary>
        /// Selects the main window's link with the given name (HubConsts.Hub*Link), which shows its page.
        /// </summary>
        protected void Navigate(string linkName)
        {
            var main = Application.Current?.MainWindow?.DataContext as MainViewModel;
            var link = main?.Links.FirstOrDefault(l => string.Equals(l.Name, linkName, StringComparison.Ordinal));
            if (link != null)
            {
                main.SelectedLink = link;
            }
        }
    }
}
