using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    /// <summary>
    /// Contains information about the package dependencies.
    /// </summary>
    public class PackageDependencies : PackageRefCollection, IPackageDependencies
    {
    }
}
