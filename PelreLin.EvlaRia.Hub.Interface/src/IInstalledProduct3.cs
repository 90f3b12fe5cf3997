/*
 * Adds the package layer's version status to an installed-product record.
 */
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IInstalledProduct3 : IInstalledProduct
    {
        VersionStatus VersionStatus { get; set; }
    }
}
