using System;
using System.Globalization;
using System.IO;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Web;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The package and context helpers the shell's views and tasks call.
    /// </summary>
    public static class ShellExtensions
    {
        /// <summary>
        /// The culture the shell shows its texts in.
        /// </summary>
        public static string UICultureName => (Resources.Culture ?? CultureInfo.CurrentUICulture).Name;

        public static string GetPackageNameWithCulture(this IPackage package, string cultureName)
        {
            return package.Manifest.Metadata.GetNameByCulture(cultureName);
        }

        /// <summary>
        /// E.g. "Sample 1.2.3", for messages naming a package.
        /// </summary>
        public static string GetPackageNameWithVersion(this IPackage package)
        {
            return package.GetPackageName() + " " + package.GetDisplayVersion();
        }

        /// <summary>
        /// The size the package takes once installed: the manifest's actual size where it gives
        /// one, else its required size; 0 without a RequiredDiskSpace.
        /// </summary>
        public static long GetPackageActualSize(this IPackage package)
        {
            IPackageRequiredDiskSpace diskSpace = package?.Manifest?.InstallInfo?.RequiredDiskSpace;
            if (diskSpace is IPackageRequiredDiskSpace2 diskSpace2)
            {
                return diskSpace2.GetTotalActualSize();
            }

            return diskSpace?.GetTotalSize() ?? 0;
        }

        /// <summary>
        /// Where an install without the shell saved the package's install file:
        /// &lt;download folder&gt;\&lt;package installation name&gt;\&lt;file name&gt;.
        /// </summary>
        public static string GetLegacyInstallationDownloadFilePath(this IPackage package, IServiceProvider serviceProvider)
        {
            var context = serviceProvider.GetService(typeof(IInstallContext)) as IInstallContext;
            return Path.Combine(
                context?.Configuration?.SavingDownloadsDirectory ?? string.Empty,
                package.GetPackageInstallationName(),
                package.Manifest.InstallInfo.InstallFile.FileName ?? string.Empty);
        }

        /// <summary>
        /// The user and region the server is asked for (-Token and -Region).
        /// </summary>
        public static RequestOptions GenerateRequestOptions(this IInstallContext context)
        {
            return new RequestOptions
            {
                AccessToken = context.UserToken,
                Region = context.ServerRegion
            };
        }
    }
}
