/*
 * Extracts a zip package's entries under productInstallPath, overwriting files already there, with
 * progress reported only as 0 and 100. The archive is executeFilePath when set; otherwise it is
 * read from the redistributables folder for offline installs or from the download path for online
 * ones. Any exception is logged and returned as a failed result, and files extracted before it
 * stay in place. Uninstall and Configure throw NotSupportedException.
 */
using System;
using System.IO;
using System.IO.Compression;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Installs a .zip package by extracting it into the install path, replacing files that are
    /// there. It supports install only.
    /// </summary>
    public class ZipInstallExecutor : InstallExecutor
    {
        public ZipInstallExecutor(IInstallPackage package, IServiceProvider serviceProvider) : base(package, serviceProvider)
        {
        }

        public override IResult Install(string arguments)
        {
            try
            {
                OnProgressChanged(0);
                string fileName = package.Manifest.InstallInfo.InstallFile.FileName;
                string archive = executeFilePath
                    ?? (InstallContext.IsOfflineInstall ? Path.Combine(InstallPathHelper.GetRedistDir(), fileName) : GetDownloadFilePath(fileName));
                using (ZipArchive zip = ZipFile.OpenRead(archive))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string target = Path.Combine(productInstallPath, entry.FullName);
                        // An entry with an empty Name is a directory entry, for example "bin/", so
                        // it only creates that folder.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }

                        // The parent folder is created first because an archive may list a file
                        // without, or before, its directory entry. The true argument lets
                        // ExtractToFile replace an existing file.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }

                OnProgressChanged(100);
                OnCompleted(string.Empty);
                return new InstallResult { Success = true };
            }
            catch (Exception ex)
            {
                LogService.Error("ZipInstallExecutor.Install", ex.ToString());
                return new InstallResult { Success = false, Message = ex.Message };
            }
        }

        public override IResult Uninstall(string arguments)
        {
            throw new NotSupportedException();
        }

        public override IResult Configure(string arguments)
        {
            throw new NotSupportedException();
        }
    }
}
