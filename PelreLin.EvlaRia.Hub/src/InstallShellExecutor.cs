/*
 * Prepares and launches an external install shell for one product. Each public action appends its
 * own switches to the caller's arguments and hands off to RunShell or RunUpgradeShell. Those build
 * a fresh temp folder, unpack the shell zip into it, copy the product package (and, for upgrades,
 * the older product's package), write a lock file, and start the shell elevated with extra
 * switches for mode, culture, release notes, region and server. A failure during preparation or
 * launch is logged, the temp folder is deleted, and a failed InstallActionResult is returned.
 */
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Principal;
using System.Text;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// In this version, execute install shell:
    /// 1) Extract install shell zip file to temp directory
    /// 2) Copy product install package zip file
    /// 3) Generate lock file
    /// 4) Run install shell and pass arguments using product install package id
    /// </summary>
    internal class InstallShellExecutor : InstallExecutor
    {
        public InstallShellExecutor(string productId, IServiceProvider sp)
            : base(productId, sp)
        {
        }

        public override InstallActionResult Install(string arguments)
        {
            arguments += string.Format(" -Action=Install -VersionStatus={0}", GetProductVersionStatus(productId));
            // The one-argument RunShell passes isOnline as true, so Install always starts the
            // shell with -OnlineMode=Online.
            return this.RunShell(arguments);
        }

        public override InstallActionResult InstallUpgrade(string arguments)
        {
            arguments += string.Format(" -Action=Install -VersionStatus={0}", GetProductVersionStatus(productId));
            // The caller's arguments must already contain -UpgradeFrom=<id>, because
            // RunUpgradeShell reads that id to copy the older product's package next to this
            // product's package.
            return this.RunUpgradeShell(arguments);
        }

        public override InstallActionResult Uninstall(string arguments)
        {
            // Plain Uninstall launches in offline mode, unlike Install and Modify, which run
            // online.
            return Uninstall(arguments, false);
        }

        public override InstallActionResult Uninstall(string arguments, bool isOnline)
        {
            arguments += string.Format(" -Action=UnInstall -VersionStatus={0}", GetProductVersionStatus(productId));
            return this.RunShell(arguments, isOnline);
        }

        public override InstallActionResult Modify(string arguments)
        {
            arguments += string.Format(" -Action=Modify -VersionStatus={0}", GetProductVersionStatus(productId)); ;
            return this.RunShell(arguments);
        }

        public override InstallActionResult SelfUpgrade(string arguments)
        {
            // Unlike the other actions, self-upgrade adds no -VersionStatus switch. It still goes
            // through the upgrade path, so it also needs -UpgradeFrom in the arguments.
            arguments += " -Action=SelfUpgrade";
            return this.RunUpgradeShell(arguments);
        }

        /// <summary>
        /// Create install shell temp dir
        /// </summary>
        private DirectoryInfo CreateTempInstallDir()
        {
            var tempInstallDir = new DirectoryInfo(WindowsOperation.GetEvlaRiaRandomTempFolder());
            // The folder must start empty, so a leftover folder at the same random path is deleted
            // with its contents before being recreated. The later File.Copy calls, which do not
            // overwrite, rely on this.
            if (tempInstallDir.Exists)
            {
                tempInstallDir.Delete(true);
            }

            tempInstallDir.Create();
            return tempInstallDir;
        }

        private void CopyInstallShell(FileSystemInfo target)
        {
            try
            {
                // A missing target fails before the zip is opened, and the exception is logged and
                // rethrown below like every other failure here.
                if (target == null || !Directory.Exists(target.FullName))
                {
                    throw new DirectoryNotFoundException();
                }

                string zipFilePath = InstallPathHelper.GetInstallShellPath();
                using (var stream = File.OpenRead(zipFilePath))
                using (var zipArchive = new ZipArchive(stream))
                {
                    // The archive is validated before anything is extracted, and an invalid one
                    // stops the whole run through InvalidDataException.
                    if (!zipArchive.ValidateZipArchive())
                    {
                        throw new InvalidDataException();
                    }

                    zipArchive.ExtractToDirectory(target.FullName);
                }

                // Besides the unpacked shell, the zip itself is copied unchanged into the shell's
                // redist subfolder under its original file name.
                var shellFile = new FileInfo(zipFilePath);
                var redistCopy = new FileInfo(Path.Combine(target.FullName, HubConsts.InstallShellRedistDir, shellFile.Name));
                if (!redistCopy.Directory.Exists)
                {
                    redistCopy.Directory.Create();
                }

                File.Copy(zipFilePath, redistCopy.FullName);
            }
            catch (Exception e)
            {
                LogService.Error(nameof(CopyInstallShell), e.Message);
                // Rethrown so that RunShell or RunUpgradeShell can delete the temp folder and turn
                // the error into a failed result.
                throw;
            }
        }

        private void CopyProductEntryFile(FileSystemInfo target, FileSystemInfo file)
        {
            if (file == null || !file.Exists)
            {
                throw new FileNotFoundException("Copy product entry file");
            }

            // Data dir is created from installation shell.
            var dataDir = Directory.CreateDirectory(Path.Combine(target.FullName, HubConsts.InstallShellDataDir));
            // The shell finds this product's package under the fixed name Product.zip in its data
            // folder, and the upgrade source goes next to it as UpgradeFromProduct.zip.
            var desFile = Path.Combine(dataDir.FullName, "Product.zip");
            File.Copy(file.FullName, desFile);
        }

        /// <summary>
        /// Generate custom extension lock file on temp shell directory.
        /// Shell will confirm if current Installer is still running with this file.
        /// </summary>
        /// <param name="target">Temp directory path.</param>
        private void GenerateTempLockFile(FileSystemInfo target)
        {
            // File.Create returns an open stream, and the empty using block closes it at once.
            // This leaves an empty file that the shell can detect without it being held open.
            using (File.Create(Path.Combine(target.FullName, $"shell{EvlaRiaConsts.EvlaRiaTempLockExt}")))
            {
            }
        }

        private void CopyUpgradeFromProductEntryFile(FileSystemInfo target, FileSystemInfo file)
        {
            if (file == null || !file.Exists)
            {
                throw new FileNotFoundException("Copy upgrade from product entry file");
            }

            // Data dir is created from installation shell.
            var dataDir = Directory.CreateDirectory(Path.Combine(target.FullName, HubConsts.InstallShellDataDir));
            var desFile = Path.Combine(dataDir.FullName, "UpgradeFromProduct.zip");
            File.Copy(file.FullName, desFile);
        }

        private InstallActionResult RunShell(string arguments)
        {
            return RunShell(arguments, true);
        }

        private InstallActionResult RunShell(string arguments, bool isOnline)
        {
            // The temp folder and the package lookup run before the try, so an exception from
            // either reaches the caller directly rather than becoming a failed result.
            var tempTargetFolder = CreateTempInstallDir();
            var packageFile = PackageProvider.GetPackageFile(productId);

            try
            {
                CopyInstallShell(tempTargetFolder);
                CopyProductEntryFile(tempTargetFolder, packageFile);
                // The lock file is written only after both copies succeed, just before launch.
                GenerateTempLockFile(tempTargetFolder);
                return StartShell(tempTargetFolder, arguments, isOnline);
            }
            catch (Exception e)
            {
                LogService.Error("InstallShellAgent.Install", e.Message);

                // Try to clean destination folder if error occurred.
                if (Directory.Exists(tempTargetFolder.FullName))
                {
                    // Cleanup runs after any failure, including one raised by StartShell after
                    // every file was already laid down.
                    WindowsOperation.DeleteFolder(tempTargetFolder.FullName, 5);
                }

                // The same fixed exit code marks every preparation or launch failure in both shell
                // paths.
                return new InstallActionResult
                {
                    Success = false,
                    Message = e.Message,
                    ExitCode = 15609
                };
            }
        }

        private InstallActionResult RunUpgradeShell(string arguments)
        {
            var tempTargetFolder = CreateTempInstallDir();
            var packageFile = PackageProvider.GetPackageFile(productId);
            // Example: the arguments " -UpgradeFrom=ProdA -Action=Install" give "ProdA", and that
            // product's package is resolved on the next line, outside the try.
            var upgradeProductId = GetArgument("-UpgradeFrom", arguments);
            var upgradeFileInfo = PackageProvider.GetPackageFile(upgradeProductId);

            try
            {
                CopyInstallShell(tempTargetFolder);
                CopyProductEntryFile(tempTargetFolder, packageFile);
                CopyUpgradeFromProductEntryFile(tempTargetFolder, upgradeFileInfo);
                GenerateTempLockFile(tempTargetFolder);
                return StartShell(tempTargetFolder, arguments);
            }
            catch (Exception e)
            {
                LogService.Error("InstallShellAgent.Install", e.Message);

                if (Directory.Exists(tempTargetFolder.FullName))
                {
                    WindowsOperation.DeleteFolder(tempTargetFolder.FullName, 5);
                }

                return new InstallActionResult
                {
                    Success = false,
                    Message = e.Message,
                    ExitCode = 15609
                };
            }
        }

        private string GetArgument(string key, string arguments)
        {
            // Splits on single spaces and then on '=', so the token "-UpgradeFrom=abc" returns
            // "abc". Tokens without '=' are skipped, keys match case-insensitively and only the
            // first match counts. Text after a second '=' is dropped, so "-K=a=b" gives "a".
            // Returns null when the key is absent.
            var argsArray = arguments.Split(' ');
            foreach (var argStrPair in argsArray)
            {
                var argPair = argStrPair.Split('=');
                if (argPair.Length > 1 && argPair[0].Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return argPair[1];
                }
            }

            return null;
        }

        private InstallActionResult StartShell(FileSystemInfo target, string arguments)
        {
            return StartShell(target, arguments, true);
        }

        private InstallActionResult StartShell(FileSystemInfo target, string arguments, bool isOnline)
        {
            // These shell-wide switches go after the caller's and the action's switches, in a
            // fixed order: online mode, owner, culture, optional release notes, download location,
            // region, then server URL.
            var builder = new StringBuilder();
            if (isOnline)
            {
                builder.Append(" -OnlineMode=Online");
            }
            else
            {
                builder.Append(" -OnlineMode=Offline");
            }

            builder.Append(" -Owner=EvlaRia");
            builder.Append($" -Culture={Settings.SelectedCulture}");

            var releaseNoteLink = GetReleaseNoteLink();
            if (!string.IsNullOrWhiteSpace(releaseNoteLink))
            {
                // The link is wrapped in double quotes so the shell receives it as one argument.
                builder.Append(" -ReleaseNotes=\"" + releaseNoteLink + "\"");
            }

            AppendDownloadLocationArgument(builder);

            // Get real user region.
            builder.Append($" -Region={Settings.GetServerRegion()}");

            builder.Append(" -ServerUrl=" + WebService.BaseUrl);
            arguments += builder?.ToString();


            var shellFile = Path.Combine(target.FullName, HubConsts.JalteRioShellProcessName);
            // A failed check throws here, and RunShell or RunUpgradeShell catch it to clean up and
            // return a failed result.
            if (!ValidateExecutorArguments(arguments))
            {
                throw new InvalidDataException();
            }

            // The runas verb asks Windows to start the shell elevated.
            var startInfo = new ProcessStartInfo(shellFile, arguments)
            {
                Verb = "runas"
            };

            return Start(startInfo);
        }

        private string GetReleaseNoteLink()
        {
            var package = PackageProvider.GetPackage(productId);
            if (package == null)
            {
                return string.Empty;
            }

            var productName = package.GetPackageName();
            var version = package.Manifest?.Identity?.Version?.ToString(3);

            // Returns null when no loaded release note matches. StartShell treats that the same as
            // empty and skips the -ReleaseNotes switch.
            return ReleaseNotesProvider.GetReleaseNotesFilePath(productName, Settings.SelectedCulture.Name, version);
        }

        private bool ValidateExecutorArguments(string arguments)
        {
            if (string.IsNullOrWhiteSpace(arguments))
            {
                return false;
            }
            return arguments.ValidateProcessArgument();
        }
    }
}
