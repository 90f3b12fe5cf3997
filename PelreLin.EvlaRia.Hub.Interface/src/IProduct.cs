/*
 * Describes a catalog product: identity, name, description, release date, whether it can be
 * downloaded, and its version status.
 */
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IProduct
    {
        IProductIdentity Identity { get; set; }

        string Name { get; set; }

        string Description { get; set; }

        /// <summary>
        /// The release date is text here, while IInstalledProduct.ReleaseTime is a DateTime.
        /// </summary>
        string ReleaseDate { get; set; }

        bool CanDownload { get; set; }

        VersionStatus VersionStatus { get; set; }
    }
}
