/*
 * Installs packages from files already on disk instead of downloading them. The constructor first
 * checks that each package's install file is present. If they all are, it checks pending
 * uninstalls and starts the install. If any is missing, it reports completion at once, carrying
 * the failure result that the check stored in PackageInstallResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Shell
{
    public class OfflineInstallingViewModel : BaseInstallingViewModel
    {
        #region Constructors and Destructors

        public OfflineInstallingViewModel()
        {
            if (CheckLocalFiles())
            {
                CheckPendingUninstallPackages();
                RunInstallTask();
            }
            else
            {
                // On failure, the completed event and the context's OnInstallCompleted run on a
                // thread-pool task rather than inside the constructor.
                Task.Run(async () =>
                {
                    await InvokeInstallCompletedEventAsync();
                    InstallContext.OnInstallCompleted();
                });
            }
        }

        #endregion

        #region Public Properties

        public override bool IsOnlineInstall
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Protected Methods

        protected bool CheckLocalFiles()
        {
            var redistDir = InstallPathHelper.GetRedistDir();
            if (!Directory.Exists(redistDir))
            {
                // The result stores exit code 15601 and a message; the constructor then reports
                // completion with it.
                PackageInstallResult = new InstallResult()
                {
                    ExitCode = 15601,
                    Message = Resources.ExceptionMsg_PathArgument
                };
                return false;
            }

            // ToList gives a mutable list, so LoadLocalFiles can append files that live outside
            // the redist directory.
            var localFiles = new DirectoryInfo(redistDir).GetFiles().ToList();

            if (!InstallContext.UseShell)
            {
                LoadLocalFiles(localFiles);
            }

            foreach (var installPackage in InstallContext.Configuration.PackagesToInstall)
            {
                // Files match by name only, ignoring case, so a file appended from another folder
                // counts if its name matches. The first missing file ends the check, and
                // ReadyToInstall keeps the names found before it.
                if (localFiles.All(f => !f.Name.Equals(installPackage.Package.Manifest.InstallInfo.InstallFile.FileName, StringComparison.OrdinalIgnoreCase)))
                {
                    PackageInstallResult = new InstallResult()
                    {
                        ExitCode = 15601,
                        Message = string.Format(Resources.MainViewMsgMissingInstallationFile, installPackage.Package.Manifest.InstallInfo.InstallFile.FileName)
                    };

                    return false;
                }

                ReadyToInstall.Add(installPackage.Package.Manifest.InstallInfo.InstallFile.FileName);
            }

            return true;
        }

        private void LoadLocalFiles(ICollection<FileInfo> files)
        {
            // Dependency files are added without checking that they exist; only their names matter
            // to the match in CheckLocalFiles.
            if (InstallContext.ShellInstallType == ShellInstallType.DotNetFramework)
            {
                foreach (var dependencyDownloadFile in InstallContext.DependencyDownloadFiles)
                {
                    files.Add(new FileInfo(dependencyDownloadFile));
                }

                return;
            }

            var legacyDownloadedFile = new FileInfo(InstallContext.ProductPackage.GetLegacyInstallationDownloadFilePath(serviceProvider));
            if (legacyDownloadedFile.Exists)
            {
                files.Add(legacyDownloadedFile);
            }
        }

        #endregion
    }
}
