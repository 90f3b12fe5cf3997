/*
 * Picks which installing view model backs this view, once, on the first Loaded event. An offline
 * install, or a shell-less install whose files are already on disk, gets
 * OfflineInstallingViewModel; any other case gets OnlineInstallingViewModel. Both view models
 * start their work in their constructors, so setting DataContext is what starts the installation.
 */
using System.IO;
using System.Windows;

using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Shell.Assets;

namespace PelreLin.EvlaRia.Shell
{
    public partial class InstallingView : ShellView
    {
        #region Constructors and Destructors

        public InstallingView()
        {
            InitializeComponent();
            Loaded += InstallingView_Loaded;
        }

        #endregion

        #region Event handlers

        private void InstallingView_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded again when the view is re-added to the tree. The flag stops a
            // second view model, and so a second install run, from being created.
            if (isLoaded)
            {
                return;
            }

            isLoaded = true;
            var installContext = ShellServiceProvider.Instance.GetService<IInstallContext>();
            // Without an install context, DataContext stays unset and nothing starts.
            if (installContext == null)
            {
                return;
            }

            if (installContext.IsOfflineInstall)
            {
                DataContext = new OfflineInstallingViewModel();
                return;
            }

            if (!installContext.UseShell)
            {
                var installContext2 = installContext as IInstallContext2;
                // For .NET Framework shell-less installs the choice depends on the dependency
                // files. If all of them are present the install runs offline; otherwise the online
                // model downloads them.
                if (installContext2 != null && installContext2.ShellInstallType == ShellInstallType.DotNetFramework)
                {
                    if (installContext2.IsAllDependencyDownloadFilesExist)
                    {
                        DataContext = new OfflineInstallingViewModel();
                        return;
                    }

                    DataContext = new OnlineInstallingViewModel();
                    return;
                }

                // Other shell-less installs go offline only if the legacy download file exists. If
                // it does not, control falls through to the online model.
                var legacyDownloadedFile = new FileInfo(installContext.ProductPackage.GetLegacyInstallationDownloadFilePath(ShellServiceProvider.Instance));
                if (legacyDownloadedFile.Exists)
                {
                    DataContext = new OfflineInstallingViewModel();
                    return;
                }
            }

            DataContext = new OnlineInstallingViewModel();
        }

        #endregion

        #region Public properties

        public override string ViewName
        {
            get
            {
                return ShellConsts.ShellInstallingView;
            }
        }

        #endregion

        #region Public methods

        public override string GetViewDisplayName(string cultureName)
        {
            return Resources.InstallingViewCaption;
        }

        #endregion

        #region Private fields

        private bool isLoaded;

        #endregion
    }
}
