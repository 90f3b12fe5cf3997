using System;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;

namespace PelreLin.EvlaRia.Hub
{
    using PelreLin.EvlaRia.Hub.Interface;
    using PelreLin.EvlaRia.Storage;
    using PelreLin.EvlaRia.Utility;
    using PelreLin.EvlaRia.Web;

    public static class PackageExtensions
    {
        /// <summary>
        /// Gets the id of the package.
        /// </summary>
        /// <param name="package">The specified package.</param>
        /// <returns>Generated id of the package.</returns>
        /// <exception cref="T:System.ArgumentNullException">package it's null.</exception>
        public static string GetPackageId(this IPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            var packageIdentity = package.Manifest.Identity;
            return PackageIdGenerator.Generate(packageIdentity.CategoryId, packageIdentity.Platform, packageIdentity.Arch, packageIdentity.Version);
        }

        /// <summary>
        /// Gets the id of the package reference.
        /// </summary>
        /// <param name="packageRef">The specified package reference.</param>
        /// <returns>Generated id of the package reference.</returns>
        /// <exception cref="T:System.ArgumentNullException">packageRef it's null.</exception>
        public static string GetPackageId(this IPackageRef packageRef)
        {
            if (packageRef == null)
            {
                throw new ArgumentNullException(nameof(packageRef));
            }

            return PackageIdGenerator.Generate(packageRef.ComponentId, packageRef.Platform, packageRef.Arch, new Version(packageRef.Version));
        }
    }
}
