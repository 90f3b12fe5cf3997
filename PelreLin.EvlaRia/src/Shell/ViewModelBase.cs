using System;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Base of the shell's view models: the services of this run, read from the shell's service
    /// provider, and the texts refreshed through NotifyLocalizationUpdate when the culture changes.
    /// </summary>
    public abstract class ViewModelBase : WPF.Extension.Library.Presentation.ViewModelBase
    {
        protected readonly IServiceProvider serviceProvider = ShellServiceProvider.Instance;

        protected ViewModelBase()
        {
            if (Settings != null)
            {
                Settings.CultureChanged += (sender, e) => NotifyLocalizationUpdate();
            }
        }

        public InstallContext3 InstallContext => serviceProvider.GetService(typeof(IInstallContext)) as InstallContext3;

        public IShellSettings Settings => serviceProvider.GetService(typeof(IShellSettings)) as IShellSettings;

        public IInstallEnvironment InstallEnv => serviceProvider.GetService(typeof(IInstallEnvironment)) as IInstallEnvironment;

        public IPackageCollection PackageProvider => serviceProvider.GetService(typeof(IPackageCollection)) as IPackageCollection;

        protected IPackageManifest productManifest => InstallContext?.ProductPackage?.Manifest;

        protected bool IsPackageInstalled(IPackage package)
        {
            return package.IsPackageInstalled();
        }
    }
}
