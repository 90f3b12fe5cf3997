/*
 * Builds the modify page's component list once, from the product manifest. The configuration's
 * package list is then rebuilt whenever a selection flips. Each rebuild starts from an empty list
 * and looks at every component whose selection differs from its installed state, so no earlier
 * result is kept.
 */
using System.Collections.Generic;
using System.Linq;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The modify page's components: the product's optional ones (not Compact, with a detection),
    /// the installed ones selected. Each change of a selection arranges what the modify runs: a
    /// newly selected component is installed after the missing components it needs, a deselected
    /// installed one is removed.
    /// </summary>
    public class CustomizeViewModel : ConfigureViewModel
    {
        public CustomizeViewModel()
        {
            CreateProductComponentItem(InstallContext.ProductPackage);
            // Every component starts selected exactly when it is installed, so this first pass
            // finds no changes and sets an empty package list.
            ArrangePackages();
        }

        protected override void CreateProductComponentItem(IPackage productPackage)
        {
            foreach (IPackageRef packageRef in productPackage.Manifest.Dependencies.Where(r => !r.IsCompact()))
            {
                IPackage package = PackageProvider.GetPackage(packageRef);
                if (package == null || package.IsExternal || !package.HasDetection())
                {
                    continue;
                }

                var component = new ConfigureComponent(package, PackageProvider) { IsSelected = IsPackageInstalled(package) };
                // Any later toggle of a checkbox recomputes the whole plan through this handler.
                component.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(ConfigureComponent.IsSelected))
                    {
                        ArrangePackages();
                    }
                };
                Components.Add(component);
            }
        }

        protected override void ArrangePackages()
        {
            var packages = new List<IInstallPackage>();
            // Only changed components take part. For example, an installed component left selected
            // adds nothing, and an installed one that is deselected adds a single uninstall entry.
            foreach (ConfigureComponent component in Components.Where(c => c.IsSelected != IsPackageInstalled(c.Package)))
            {
                var analyzer = new InstallPackageAnalyzer(component.Package, PackageProvider);
                analyzer.Analyze();
                // For a new selection, its missing dependencies come first, in the analyzer's
                // depth-first order. A deselection removes only the component itself, not what it
                // depends on.
                IEnumerable<IPackage> needed = component.IsSelected
                    ? analyzer.GetAllComponents().Where(p => !p.IsProduct && !p.IsExternal && !IsPackageInstalled(p))
                    : Enumerable.Empty<IPackage>();
                foreach (IPackage package in needed.Concat(new[] { component.Package }))
                {
                    // Entries are deduplicated by package id and the first one is kept. A
                    // dependency shared by two newly selected components is therefore installed
                    // only once.
                    if (packages.All(p => p.Package.GetPackageId() != package.GetPackageId()))
                    {
                        packages.Add(new InstallPackage2(package) { Action = component.IsSelected ? InstallAction.Install : InstallAction.Uninstall });
                    }
                }
            }

            Configuration.SetPackagesToInstall(packages);
        }
    }
}
