/*
 * Extension methods that read a package's zip archive and work out its install state, identity
 * codes and component links. Some methods touch the archive directly: they extract it to a cache
 * folder, pull single entries into files, memory streams or frozen bitmaps, and read entries by
 * relative path. Other methods walk `Manifest.Dependencies` through an `IPackageCollection`.
 * Dependencies marked "Compact" form a product's components, and a "Patch" reaches its components
 * through the "Product" it depends on. Each archive read opens its own stream and closes it before
 * returning, so no state is shared between calls.
 */
using PelreLin.EvlaRia.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Detector;
using System.Diagnostics;
using PelreLin.EvlaRia.Logger;

namespace PelreLin.EvlaRia.Package.Model
{
    public static class PackageExtension
    {
        /// <summary>
        /// Prefix that `GetValidPath` strips so manifest paths such as "./img/a.png" match zip
        /// entry names.
        /// </summary>
        private const string RelativeCharacter = "./";

        /// <summary>
        /// Extracts into `to/&lt;archive file name&gt;`. A stale folder is deleted first, so the
        /// result holds only this archive's entries. `GetFile(cache, relativePath)` builds paths
        /// with the same layout, so it expects this method to have run with the same `to`.
        /// </summary>
        public static void ExtractArchiveTo(this IPackage package, string to)
        {
            if (package == null || package.ArchiveFile == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            FileInfo archiveFile = package.ArchiveFile;

            DirectoryInfo directory = new DirectoryInfo(Path.Combine(to, archiveFile.Name));
            if (directory.Exists)
            {
                Directory.Delete(directory.FullName, true);
            }

            directory.Create();

            using (FileStream stream = File.OpenRead(archiveFile.FullName))
            using (ZipArchive archive = new ZipArchive(stream))
            {
                // If `ValidateZipArchive` returns false, nothing is extracted and
                // `InvalidDataException` is thrown. The empty folder created above is left in
                // place.
                if (!archive.ValidateZipArchive())
                {
                    throw new InvalidDataException();
                }

                archive.ExtractToDirectory(directory.FullName);
            }
        }

        /// <summary>
        /// Only computes the path `cache/&lt;archive file name&gt;/relativePath` that
        /// `ExtractArchiveTo` would produce. It neither checks that the file exists nor opens the
        /// archive.
        /// </summary>
        public static FileInfo GetFile(this IPackage package, string cache, string relativePath)
        {
            if (package == null || package.ArchiveFile == null)
            {
                throw new ArgumentNullException(nameof(package));
            }
            return new FileInfo(Path.Combine(cache, package.ArchiveFile.Name, relativePath));
        }

        /// <summary>
        /// Extracts one file next to the archive file, at most once, and returns it. It returns
        /// null when the file is neither already on disk nor found in the archive.
        /// </summary>
        public static FileInfo GetFile(this IPackage package, string fileName)
        {
            if (package == null || package.ArchiveFile == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            FileInfo archiveFile = package.ArchiveFile;
            using (FileStream stream = archiveFile.OpenRead())
            using (ZipArchive archive = new ZipArchive(stream))
            {
                // The entry is looked up by the last path segment only, while the output path
                // keeps the full `fileName`. For example, "res/icon.png" reads entry "icon.png"
                // and writes `<archive folder>/res/icon.png`.
                string name = fileName.Split('/').Last();
                var entry = archive.GetEntry(name);
                string path = Path.Combine(archiveFile.Directory.FullName, fileName);

                // An existing file on disk wins, so the entry is extracted only the first time.
                // Later calls return the cached copy even if the archive has changed.
                if (entry != null && !File.Exists(path))
                {
                    if (!entry.ValidateZipArchiveEntry())
                    {
                        throw new InvalidDataException();
                    }
   
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }

                if (File.Exists(path))
                {
                    return new FileInfo(path);
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the entry's bytes as a `MemoryStream` rewound to position 0. The caller owns and
        /// disposes it. It returns null for a null package or a missing entry.
        /// </summary>
        public static Stream GetPackageEntry(this IPackage package, string relativePath)
        {
            if (package == null)
            {
                return null;
            }

            using (FileStream stream = package.ArchiveFile.OpenRead())
            using (ZipArchive archive = new ZipArchive(stream))
            {
                var entry = archive.GetEntry(relativePath);
                if (entry == null)
                {
                    return null;
                }

                // The bytes are copied into memory because the zip and file streams are disposed
                // when the `using` blocks exit. An entry stream returned directly could no longer
                // be read.
                var memory = new MemoryStream();
                using (Stream entryStream = entry.Open())
                {
                    entryStream.CopyTo(memory);
                }

                memory.Position = 0;
                return memory;
            }
        }

        /// <summary>
        /// Loads a zip entry as a frozen `BitmapImage`. Any failure, such as an unreadable archive,
        /// a missing entry or undecodable data, is logged and yields null, never an exception.
        /// </summary>
        public static BitmapImage GetImage(this IPackage package, string relativePath)
        {
            if (package == null || string.IsNullOrWhiteSpace(relativePath))
            {
                return null;
            }

            // For example, "./icons/app.png" becomes "icons/app.png" before the lookup.
            relativePath = GetValidPath(relativePath);
            Stream fileStream = null;
            ZipArchive archive = null;
            Stream entryStream = null;
            try
            {
                fileStream = package.ArchiveFile?.OpenRead();
                archive = new ZipArchive(fileStream);
                entryStream = archive.GetEntry(relativePath)?.Open();

                BitmapImage image = new BitmapImage();

                image.BeginInit();
                // `OnLoad` makes `EndInit` decode the whole stream at once. That is what lets the
                // streams be closed right after, while the image stays usable.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = entryStream;
                image.EndInit();

                FreezeImage(image);

                // OnLoad has decoded the image, so the streams are closed now: a frozen image
                // never raises Changed and takes no handler.
                ImageChangedHandler(fileStream, archive, entryStream)(image, EventArgs.Empty);

                return image;
            }
            catch (Exception e)
            {
                LogService.Error("Package.GetImage", e.Message);
                if (entryStream != null)
                {
                    entryStream.Close();
                }

                archive?.Dispose();
                fileStream?.Dispose();

                return null;
            }
        }

        /// <summary>
        /// Builds a closure that closes the entry stream, disposes the archive and then the file
        /// stream. `GetImage` invokes it directly once decoding is done.
        /// </summary>
        private static EventHandler ImageChangedHandler(Stream fileStream, ZipArchive archive, Stream entryStream)
        {
            return (o, e) =>
            {
                entryStream?.Close();
                archive?.Dispose();
                fileStream?.Dispose();
            };
        }

        private static void FreezeImage(BitmapImage image)
        {
            // for leak.
            if (image.CanFreeze)
            {
                image.Freeze();
            }
        }

        /// <summary>
        /// Removes a single leading "./" only. "././a.png" becomes "./a.png", and paths without the
        /// prefix are returned unchanged.
        /// </summary>
        private static string GetValidPath(string relativePath)
        {
            if (relativePath.StartsWith(RelativeCharacter, System.StringComparison.OrdinalIgnoreCase))
            {
                relativePath = relativePath.Substring(RelativeCharacter.Length);
            }

            return relativePath;
        }

        public static string GetDisplayVersion(this IPackage package)
        {
            if (package == null)
            {
                return string.Empty;
            }

            var version = package.Manifest?.Metadata?.DisplayVersion;
            if (!string.IsNullOrWhiteSpace(version))
            {
                return version;
            }

            return package.Manifest?.Identity?.Version.ToString(VersionExtension.VERSION_FIELDCOUNT);
        }

        public static string GetPackageInstallationName(this IPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            IPackageManifest manifest = package.Manifest;

            string packageName = manifest.Metadata.Name;
            string arch = manifest.Identity.Arch.ToLowerInvariant();
            if (
                string.Equals(
                    arch,
                    "Any".ToLowerInvariant(),
                    System.StringComparison.OrdinalIgnoreCase)
                )
            {
                arch = string.Empty;
            }
            else
            {
                arch = ("-" + arch);
            }

            // Unlike `GetDisplayVersion`, this uses the version's full default string, so every
            // defined field appears.
            string version = manifest.Identity.Version.ToString();

            return packageName + arch + "-" + version;
        }

        /// <summary>
        /// A product counts as installed when each dependency with install type "Compact" reports
        /// installed through `IPackageRef.IsInstalled`. With no Compact dependencies, `All` returns
        /// true.
        /// </summary>
        public static bool IsProductInstalled(this IPackage product, IPackageCollection collection)
        {
            if (product == null || collection == null)
            {
                return false;
            }

            return
                product.Manifest.Dependencies.Where(d => string.Equals(
                        d.InstallType,
                        "Compact",
                        System.StringComparison.OrdinalIgnoreCase))
                .All(p => p.IsInstalled(collection));
        }

        /// <summary>
        /// Only detections of the concrete type `PackageDetection` are run, and one positive
        /// `Detect` is enough. Missing install info or detections give false.
        /// </summary>
        public static bool IsPackageInstalled(this IPackage package)
        {
            if (package == null)
            {
                return false;
            }

            var detections = package.Manifest?.InstallInfo?.Detections;
            if(detections == null)
            {
                return false;
            }

            return detections.OfType<PackageDetection>().Any(i => i.Detect());
        }

        /// <summary>
        /// Reports whether any detection is declared, of any type. It runs none of them, unlike
        /// `IsPackageInstalled`.
        /// </summary>
        public static bool HasDetection(this IPackage package)
        {
            if (package == null)
            {
                return false;
            }

            var detections = package.Manifest?.InstallInfo?.Detections;
            if (detections == null)
            {
                return false;
            }

            return detections.Any();
        }

        /// <summary>
        /// Walks dependencies in order and returns true at the first one whose type is "Patch". It
        /// returns false as soon as an earlier dependency is not found in the collection.
        /// </summary>
        public static bool IsProductPatch(this IPackage product, IPackageCollection collection)
        {
            if (product == null || collection == null)
            {
                return false;
            }

            foreach (var c in product.Manifest.Dependencies)
            {
                var component = collection.GetPackage(c);
                if (component == null)
                {
                    return false;
                }

                if (string.Equals(component.Manifest?.Metadata.Type, "Patch", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Compares the identity's category id, as a string, with
        /// `EvlaRiaConsts.EvlaRiaCategoryId`, ignoring case. A missing manifest or identity gives a
        /// null left side and so false.
        /// </summary>
        public static bool IsEvlaRia(this IPackage product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            return string.Equals(
                product.Manifest?.Identity?.CategoryId.ToString(),
                EvlaRiaConsts.EvlaRiaCategoryId,
                System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the first dependency whose type is "Product", the product this patch applies to.
        /// A dependency missing from the collection before that point ends the search with null.
        /// </summary>
        public static IPackage GetPatchFor(this IPackage product, IPackageCollection collection)
        {
            if (product == null || collection == null)
            {
                return null;
            }

            foreach (var c in product.Manifest.Dependencies)
            {
                var component = collection.GetPackage(c);
                if (component == null)
                {
                    return null;
                }

                if (string.Equals(component.Manifest?.Metadata.Type, "Product", System.StringComparison.OrdinalIgnoreCase))
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// A package counts as legacy when its metadata has `UseShell` off. Without metadata it is
        /// not treated as legacy.
        /// </summary>
        public static bool IsLegacyInstallation(this IPackage product)
        {
            if (product == null)
            {
                return false;
            }

            var metadata = product.Manifest?.Metadata;
            if (metadata == null)
            {
                return false;
            }

            return !metadata.UseShell;
        }

        /// <summary>
        /// The product code comes from the core component found by `GetCoreComponent`, not from the
        /// product's own manifest. It is empty when no such component resolves.
        /// </summary>
        public static string GetProductCode(this IPackage product, IPackageCollection collection)
        {
            if (product == null || collection == null)
            {
                return string.Empty;
            }

            IPackage core = product.GetCoreComponent(collection);
            if (core == null)
            {
                return string.Empty;
            }

            return core.GetPackageProductCode();
        }

        /// <summary>
        /// Resolved the same way as `GetProductCode`, but reads the core component's upgrade code
        /// instead.
        /// </summary>
        public static string GetProductUpgradeCode(this IPackage product, IPackageCollection collection)
        {
            if (product == null || collection == null)
            {
                return string.Empty;
            }

            var core = product.GetCoreComponent(collection);
            if (core == null)
            {
                return string.Empty;
            }

            return core.GetPackageUpgradeCode();
        }

        /// <summary>
        /// Returns the manifest's upgrade code, or an empty string when install info is missing or
        /// the code is blank. It never returns null.
        /// </summary>
        public static string GetPackageUpgradeCode(this IPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            var installInfo = package.Manifest?.InstallInfo;
            if (installInfo == null)
            {
                return string.Empty;
            }
            string upgradeCode = installInfo.UpgradeCode;
            if (!string.IsNullOrWhiteSpace(upgradeCode))
            {
                return upgradeCode;
            }

            return string.Empty;
        }

        /// <summary>
        /// The explicit `ProductCode` takes precedence. If it is blank, the value of the first
        /// detection of type `MsiProductCode` is used instead. An empty string comes back if
        /// neither exists.
        /// </summary>
        public static string GetPackageProductCode(this IPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            var installInfo = package.Manifest?.InstallInfo;
            if (installInfo == null)
            {
                return string.Empty;
            }
            string productCode = installInfo.ProductCode;
            if (!string.IsNullOrWhiteSpace(productCode))
            {
                return productCode;
            }

            IPackageDetection productCodeDetection = package.Manifest.InstallInfo.Detections?.FirstOrDefault(i => i.Type == DetectionType.MsiProductCode);
            if (productCodeDetection != null)
            {
                return productCodeDetection.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Opens the release-note PDF for the product's three-field version. It first tries the
        /// document for the given culture and falls back to the English one.
        /// </summary>
        public static void OpenDranoVelWebsiteReleaseNote(this IPackage product, string name, string cultureName)
        {
            if (product == null)
            {
                return;
            }

            var version = product.Manifest.Identity.Version.ToString(3);

            var culture = string.Empty;
            // Culture names map to a document code: "zh-Hans" gives "SC", "zh-Hant" gives "TC",
            // and anything else, including null, gives "ENG".
            switch (cultureName?.ToLowerInvariant())
            {
                case "zh-hans":
                    culture = "SC";
                    break;
                case "zh-hant":
                    culture = "TC";
                    break;
                default:
                    culture = "ENG";
                    break;
            }

            const string LocalBaseUrl = @"https://downloads.example/notes/OSW_{0}_Revision%20History_{1}_V{2}.pdf?v=1685511512";
            const string GlobalBaseUrl = @"https://downloads.example/notes/OSW_{0}_Revision%20History_{1}_V{2}.pdf?v=1685511512";
            var localUrl = string.Format(LocalBaseUrl, name, culture, version);
            const string defaultCulture = "ENG";
            var defaultUrl = string.Format(GlobalBaseUrl, name, defaultCulture, version);
            // Runs in the background and returns immediately. The localized URL is probed with a
            // GET, and only a success status opens it. Any other status, or an exception during
            // the request, opens the English URL instead.
            Task.Run(async () =>
            {
                var http = new HttpClient();
                try
                {
                    var response = await http.GetAsync(localUrl).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        Process.Start(localUrl);
                    }
                    else
                    {
                        Process.Start(defaultUrl);
                    }
                }
                catch
                {
                    Process.Start(defaultUrl);
                }
                finally
                {
                    http.Dispose();
                }
            });
        }

        /// <summary>
        /// Returns the Compact dependency of type "Component", searching through a linked Product
        /// when the package itself has none.
        /// </summary>
        public static IPackage GetCoreComponent(this IPackage product, IPackageCollection collection)
        {
            return product.GetCompactPackageOfType(collection, "Component");
        }

        /// <summary>
        /// For a patch, the result is the Compact dependencies of the product it patches. If no
        /// product is found, the recursive call receives null and returns an empty list. An entry
        /// is null wherever `GetPackage` finds no match for a Compact ref.
        /// </summary>
        public static IList<IPackage> GetCoreComponents(this IPackage product, IPackageCollection collection)
        {
            if (product == null || collection == null)
            {
                return new List<IPackage>();
            }

            if (product.IsProductPatch(collection))
            {
                var productPackage = product.GetPatchFor(collection);
                return productPackage.GetCoreComponents(collection);
            }

            return
                product.Manifest.Dependencies
                .Where(c => c.InstallType != null && c.InstallType.Equals("Compact", System.StringComparison.OrdinalIgnoreCase))
                .Select(c => collection.GetPackage(c)).ToList();
        }

        public static IPackage GetPatchComponent(this IPackage product, IPackageCollection collection)
        {
            return product.GetCompactPackageOfType(collection, "Patch");
        }

        /// <summary>
        /// Returns the first dependency that has both the requested type and install type
        /// "Compact". Otherwise it recurses into the last dependency of type "Product". When no
        /// product exists, the recursion receives null and returns null.
        /// </summary>
        private static IPackage GetCompactPackageOfType(this IPackage product, IPackageCollection collection, string packageType)
        {
            if (product == null || collection == null)
            {
                return null;
            }

            IPackage productPackage = null;
            foreach (var c in product.Manifest.Dependencies)
            {
                var component = collection.GetPackage(c);
                // A single unresolvable dependency aborts the whole search, even if a later one
                // would have matched.
                if (component == null)
                {
                    return null;
                }

                var type = component.Manifest?.Metadata.Type;
                if (string.Equals(type, packageType, System.StringComparison.OrdinalIgnoreCase)
                    && string.Equals(c.InstallType, "Compact", System.StringComparison.OrdinalIgnoreCase))
                {
                    return component;
                }

                if (string.Equals(type, "Product", System.StringComparison.OrdinalIgnoreCase))
                {
                    productPackage = component;
                }
            }

            return productPackage.GetCompactPackageOfType(collection, packageType);

        }

        /// <summary>
        /// The product code is wrapped in braces, e.g. "ABC" becomes "{ABC}", and passed to
        /// `WindowsInstaller.GetProductInfo` to read the "InstallLocation" property. If no product
        /// code resolves, it returns an empty string.
        /// </summary>
        public static string GetProductInstallLocation(this IPackage product, IPackageCollection collection)
        {
            var productCode = product.GetProductCode(collection);
            if (string.IsNullOrWhiteSpace(productCode))
            {
                return string.Empty;
            }

            return WindowsInstaller.GetProductInfo("{" + productCode + "}", "InstallLocation");
        }
    }
}
