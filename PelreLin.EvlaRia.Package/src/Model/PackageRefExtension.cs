/*
 * Helpers for `IPackageRef`: a display name, install detection resolved through an
 * `IPackageCollection`, the MD5-based package id and the Compact install-type check. `IsInstalled`
 * and `PackageExtension.IsProductInstalled` recurse into each other through the Compact
 * dependencies of products.
 */
using System;
using System.Linq;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Detector;

namespace PelreLin.EvlaRia.Package.Model
{
    public static class PackageRefExtension
    {
        /// <summary>
        /// For example, a ref with Platform "win", Arch "x64" and Version "1.2" formats as
        /// "&lt;ComponentId&gt;-win-x64-1.2".
        /// </summary>
        public static string GetPackageRefFormatName(this IPackageRef packageRef)
        {
            if (packageRef == null)
            {
                throw new ArgumentNullException(nameof(packageRef));
            }

            return string.Format("{0}-{1}-{2}-{3}", packageRef.ComponentId,packageRef.Platform, packageRef.Arch, packageRef.Version);
        }

        /// <summary>
        /// A product is installed when all its Compact dependencies are, checked recursively, and
        /// it has none, `All` gives true. Any other package type is installed when any of its
        /// detections reports true. An unresolved ref returns false.
        /// </summary>
        public static bool IsInstalled(this IPackageRef packageRef, IPackageCollection collection)
        {
            if (packageRef == null || collection == null)
            {
                return false;
            }

            IPackage package = collection.GetPackage(packageRef);
            if (package == null)
            {
                return false;
            }

            // The type check is an exact, case-sensitive comparison with the enum name, unlike the
            // ignore-case type checks in `PackageExtension`.
            if (package.Manifest.Metadata.Type == PackageType.Product.ToString())
            {
                return package.Manifest.Dependencies
                    .Where(d => string.Equals(
                        d.InstallType,
                        "Compact",
                        System.StringComparison.OrdinalIgnoreCase))
                    .All(p => p.IsInstalled(collection));
            } 
            return package.Manifest.InstallInfo.Detections.Any(d => d.Detect());
        }

        public static string GetPackageId(this IPackageRef packageRef)
        {
            if (packageRef == null)
            {
                throw new ArgumentNullException(nameof(packageRef));
            }

            // The ref's version string is parsed with `new Version`, which throws on text such as
            // "1.*". Only fully numeric refs can produce an id.
            return PackageIdGenerator.Generate(packageRef.ComponentId, packageRef.Platform, packageRef.Arch, new Version(packageRef.Version));
        }

        public static bool IsCompact(this IPackageRef packageRef)
        {
            if (packageRef == null)
            {
                throw new ArgumentNullException(nameof(packageRef));
            }

            return string.Equals(packageRef.InstallType, "Compact", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
