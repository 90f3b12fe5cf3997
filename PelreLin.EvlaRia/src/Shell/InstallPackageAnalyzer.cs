using System.Collections.Generic;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Expands a package into all the components it depends on, nested ones included.
    /// </summary>
    public class InstallPackageAnalyzer
    {
        private readonly IPackage package;
        private readonly IPackageCollection packageProvider;
        private readonly List<IPackage> components = new List<IPackage>();
        private readonly HashSet<string> visited = new HashSet<string>();

        public InstallPackageAnalyzer(IPackage package, IPackageCollection packageProvider)
        {
            this.package = package;
            this.packageProvider = packageProvider;
        }

        /// <summary>
        /// Walks the dependencies depth first, so each package comes after the ones it depends on.
        /// Each package is listed once; a reference that cannot be found is left out.
        /// </summary>
        public void Analyze()
        {
            components.Clear();
            visited.Clear();
            Visit(package);
        }

        public IEnumerable<IPackage> GetAllComponents()
        {
            return components;
        }

        private void Visit(IPackage parent)
        {
            foreach (IPackageRef packageRef in parent.Manifest.Dependencies)
            {
                IPackage dependency = packageProvider.GetPackage(packageRef);
                if (dependency == null || !visited.Add(dependency.GetPackageId()))
                {
                    continue;
                }

                Visit(dependency);
                components.Add(dependency);
            }
        }
    }
}
