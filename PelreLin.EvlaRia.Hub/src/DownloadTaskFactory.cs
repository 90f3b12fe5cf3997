using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using System;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// Picks the download task for a package, as DownloadManager.GetInstallationFile picks its file:
    /// the shell image for a UseShell package, else the patch file of a patch, else the product file.
    /// </summary>
    public static class DownloadTaskFactory
    {
        public static IDownloadTask CreateDownloadTask(IPackage package, IServiceProvider sp)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            if (package.Manifest.Metadata.UseShell)
            {
                return new ShellDownloadTask(package, sp);
            }

            if (package.IsProductPatch(sp.GetService(typeof(IPackageProvider)) as IPackageProvider))
            {
                return new SinglePatchDownloadTask(package, sp);
            }

            return new SingleProductDownloadTask(package, sp);
        }
    }
}
