using System.Collections.ObjectModel;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Storage;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Base of the pages that list the product's components; a page builds the list and arranges
    /// the chosen packages into Configuration.PackagesToInstall.
    /// </summary>
    public abstract class ConfigureViewModel : ViewModelBase
    {
        public ObservableCollection<ConfigureComponent> Components { get; } = new ObservableCollection<ConfigureComponent>();

        public InstallationManager InstallationManager => serviceProvider.GetService(typeof(InstallationManager)) as InstallationManager;

        public InstallConfiguration Configuration => InstallContext?.Configuration as InstallConfiguration;

        protected abstract void CreateProductComponentItem(IPackage productPackage);

        protected abstract void ArrangePackages();
    }
}
