/*
 * Immutable record that pairs a package identity with a Deep count and a PackageStatus, all fixed
 * at construction.
 */
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageContext
    {
        public PackageContext(IPackageIdentity identity, int deep, PackageStatus status)
        {
            Identity = identity;
            Deep = deep;
            Status = status;
        }

        public int Deep { get; }
        public IPackageIdentity Identity { get; }
        public PackageStatus Status { get; }
    }
}
