/*
 * Downloads each package's install file and installs it, for installs that need the network. The
 * constructor starts a progress-detect timer and checks pending uninstalls. It then launches the
 * download loop on a background task and starts the install task without waiting; each downloaded
 * file name is added to ReadyToInstall as it finishes. Each download goes to a temp name, has its
 * checksum checked and is renamed, with up to three retries on web errors. When shell installs
 * save downloads, completion also copies manifests, an install image and the extracted installer
 * shell into the saving folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

using System.Threading.Tasks;

using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Web.Model;
using PelreLin.EvlaRia.Package.Model;

namespace PelreLin.EvlaRia.Shell
{
    public class OnlineInstallingViewModel : BaseInstallingViewModel
    {
        #region Constructors and Destructors

        public OnlineInstallingViewModel()
        {
            SetDownloadProgressDetectTimer();
            RunDownloadAndInstallTask();
        }

        #endregion

        #region Private Methods

        private void RunDownloadAndInstallTask()
        {
            CheckPendingUninstallPackages();
            // RunDownloadTask returns as soon as its background task is queued, so RunInstallTask
            // starts while downloads are still running.
            RunDownloadTask();
            RunInstallTask();
        }

        protected override void DeleteTempFile(IPackage package)
        {
            try
            {
                // When downloads are saved, the file lives in the saving folder, not the temp
                // directory, and is kept. Errors are logged and swallowed, so cleanup does not
                // throw.
                if (package == null || InstallContext.Configuration.IsSavingDownloads)
                {
                    return;
                }

                var installPath = Path.Combine(InstallEnv.GetTempDownloadDirectory().FullName, package.Manifest.InstallInfo.InstallFile.FileName);
                if (File.Exists(installPath))
                {
                    File.Delete(installPath);
                }
            }
            catch (Exception ex)
            {
                LogService.Error("DeleteTempInstallFile", ex.ToString());
            }
        }

        protected void RunDownloadTask()
        {
            Task.Run(async () =>
            {
                // The network gets ten health probes. If none succeeds, the install is reported
                // complete with Success false and no package is downloaded.
                if (!await WaitNetworkReady(10))
                {
                    PackageInstallResult.Success = false;
                    InstallContext.Result = PackageInstallResult;
                    await InvokeInstallCompletedEventAsync();
                    return;
                }

                // The token only keeps the task from starting if cancellation came first. Once it
                // runs, cancellation is seen through IsInstallationCanceled and the client cancel.
                await DownloadPackagesAsync();
            }, _tokenSource.Token);
        }

        private async Task DownloadPackagesAsync()
        {
            foreach (var package in InstallContext.Configuration.PackagesToInstall)
            {
                // RetryCount is reset for each package, so each file gets its own three retries in
                // DownloadAsync.
                RetryCount = 0;
                var installFileName = package.Package.Manifest.InstallInfo.InstallFile.FileName;
                // Packages that need no download are skipped and never added to ReadyToInstall.
                if (IsPackageNeedDownload(package.Package))
                {
                    if (IsInstallationCanceled)
                    {
                        break;
                    }

                    Dispatcher.Invoke(() =>
                    {
                        DownloadStatus = string.Format(Resources.InstallingDownloadingCaption, package.Package.Manifest.InstallInfo.InstallFile.FileName);
                    });

                    var result = await DownloadAsync(package.Package);

                    // A cancel surfaces as a failed result; checking cancellation first keeps it
                    // from being reported as a download error.
                    if (!result.Success && IsInstallationCanceled)
                    {
                        DownloadStatus = Resources.InstallingCancelDownloadMessage;
                        break;
                    }

                    if (!result.Success)
                    {
                        DownloadStatus = string.Format(Resources.InstallingErrorMsgDownload, installFileName);
                        IsDownloadFailed = true;
                        LogService.Error("Download Result", "Message:" + result.Message + ".Package:" + installFileName);
                        // The loop stops at the first failed file, so later packages are not
                        // downloaded.
                        break;
                    }

                    ReadyToInstall.Add(package.Package.Manifest.InstallInfo.InstallFile.FileName); // add to list after downloaded
                }
            }
        }

        protected override void InstallContext_InstallCanceled(object sender, EventArgs e)
        {
            // If cancelling the busy client surfaces as a WebException with status
            // RequestCanceled, DownloadAsync does not retry it unless IsNeedRestartDownload is
            // set.
            base.InstallContext_InstallCanceled(sender, e);

            if (CurrentDownloadClient != null && CurrentDownloadClient.IsBusy)
            {
                CurrentDownloadClient.CancelAsync();
            }
        }

        private void ReuseDownloadedFile(FileInfo downloadFileInfo)
        {
            try
            {
                // This runs only for .NET Framework installs whose target file is missing. A file
                // saved earlier under the saving folder of the package from GetPatchFor is copied
                // into place. DownloadAsync then finds it and skips the download.
                if (downloadFileInfo.Exists || InstallContext.ShellInstallType != ShellInstallType.DotNetFramework)
                {
                    return;
                }

                var installedPkg = InstallContext.ProductPackage.GetPatchFor(PackageProvider);
                if (installedPkg == null)
                {
                    return;
                }

                // Path.Combine skips the empty middle segment when the shell is not used, giving
                // saving dir, installation name, file name.
                var sourceFilePath = Path.Combine(
                    InstallContext.Configuration.SavingDownloadsDirectory,
                    installedPkg.GetPackageInstallationName(),
                    InstallContext.UseShell ? ShellConsts.RedistDir : string.Empty,
                    downloadFileInfo.Name);
                var sourceFileInfo = new FileInfo(sourceFilePath);

                if (sourceFileInfo.Exists)
                {
                    sourceFileInfo.CopyTo(downloadFileInfo.FullName);
                }
            }
            catch (Exception ex)
            {
                LogService.Error("ReuseDownloadedFile", ex.ToString());
            }
        }

        private async Task<IResult> DownloadAsync(IPackage package)
        {
            try
            {
                var downloadFileName = GetDownloadFileName(package);
                var fileInfo = new FileInfo(downloadFileName);

                if (!fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }

                // This must run before the existence check below, so that a reused copy counts as
                // already downloaded.
                ReuseDownloadedFile(fileInfo);

                // The download is written to a temp name and renamed only after its checksum
                // passes. An unverified file therefore never takes the final name that the
                // existence check trusts.
                var tempName = downloadFileName + TempFileExtension;

                if (File.Exists(downloadFileName) || SkipPrerequisite(package))
                {
                    Dispatcher.Invoke(() =>
                    {
                        DownloadProgress = PERCENT_100;
                        DownloadStatus = string.Format(Settings.SelectedCulture, Resources.InstallingDownloadFileExistCaption, package.Manifest.InstallInfo.InstallFile.FileName);
                    });

                    return new ActionResult { Success = true };
                }

                var packageId = package.GetPackageId();
                var fileName = package.Manifest.InstallInfo.InstallFile.FileName;
                var properties = await WebService.GetComponentFileProperties(packageId, fileName, InstallContext.GenerateRequestOptions());
                // Without file properties there is nothing to download or check against, so the
                // package fails without a retry.
                if (properties == null)
                {
                    return new ActionResult { Success = false };
                }

                await StartDownloadAsync(package, properties, tempName);
                if (!ValidateChecksum(properties, tempName))
                {
                    LogService.Error("Download", "Validate file " + tempName + " checksum failure");
                    return new ActionResult { Success = false };
                }

                //Rename
                File.Move(tempName, downloadFileName);

                //Update UI
                Dispatcher.Invoke(() =>
                {
                    DownloadStatus = string.Format(Resources.InstallingDownloadCompletedCaption, fileName);
                    DownloadProgress = PERCENT_100;
                });

                return new ActionResult { Success = true };
            }
            catch (WebException ex)
            {
                LogService.Error("Download.WebException", ex.ToString());
                DownloadDetectTimer.Stop();

                // Example: the first WebException at RetryCount 0 retries as attempt two after a
                // SLEEP_1000 pause. After the third retry RetryCount is 3, so a fourth failure
                // returns the error. Each retry re-runs the whole method, including the reuse and
                // existence checks.
                if (RetryCount < 3 && (ex.Status != WebExceptionStatus.RequestCanceled || IsNeedRestartDownload))
                {
                    RetryCount++;
                    await Task.Delay(SLEEP_1000);
                    LogService.Info("Download.WebException", string.Format("Retry to download, retry count: {0}", RetryCount));
                    return await DownloadAsync(package);
                }

                return new ActionResult
                {
                    Success = false,
                    Message = ex.Message
                };
            }
            catch (Exception ex)
            {
                LogService.Error("Download.Exception", ex.ToString());
                DownloadDetectTimer.Stop();

                return new ActionResult { Success = false, Message = ex.Message };
            }
        }

        private async Task<bool> WaitNetworkReady(int timeoutSeconds)
        {
            for (var i = 0; i < timeoutSeconds; i++)
            {
                // Each round waits 500 ms before probing, so a call with 10 spends at least five
                // seconds in delays while the network stays down.
                await Task.Delay(500);
                if (await WebService.DetectHealth())
                {
                    return true;
                }
            }

            return false;
        }

        protected override void BaseInstallingViewModel_OnInstallCompleted(object sender, EventArgs e)
        {
            base.BaseInstallingViewModel_OnInstallCompleted(sender, e);

            // The extra artifacts are written only for shell installs that save downloads and are
            // not offline; otherwise only the base handling runs.
            if (!(InstallContext.UseShell && InstallContext.Configuration.IsSavingDownloads) || InstallContext.IsOfflineInstall)
            {
                return;
            }

            CopyManifests();
            SaveInstallImage();
            ExtractInstallShell();
        }

        private bool IsPackageNeedDownload(IPackage package)
        {
            // When downloads are saved, every package is fetched, installed or not. Otherwise an
            // installed package is fetched only if it is also pending uninstall, compared by
            // package id ignoring case.
            if (InstallContext.Configuration.IsSavingDownloads)
            {
                return true;
            }

            if (!IsPackageInstalled(package))
            {
                return true;
            }

            if (PendingUninstallPackages.Any(p => string.Equals(p.Package.GetPackageId(), package.GetPackageId(), StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            return false;
        }

        private string GetDownloadFileName(IPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            var fileName = package.Manifest.InstallInfo.InstallFile.FileName;

            if (string.IsNullOrWhiteSpace(fileName))
            {
                // An empty or whitespace file name yields an empty path rather than an exception.
                return string.Empty;
            }

            if (InstallContext.Configuration.IsSavingDownloads)
            {
                string installationDownloadFolder;
                // Example for file a.exe: saving with no shell on .NET Framework gives download
                // folder, installation name, a.exe. Saving with the shell gives download folder,
                // RedistDir, a.exe. Not saving gives the temp download directory and a.exe.
                if (!InstallContext.UseShell && InstallContext.ShellInstallType == ShellInstallType.DotNetFramework)
                {
                    var parentFolder = GetInstallationDownloadFolder();
                    var productFolderName = package.GetPackageInstallationName();
                    installationDownloadFolder = Path.Combine(parentFolder, productFolderName);
                }
                else
                {
                    installationDownloadFolder = GetInstallationDownloadFolder();
                }

                var installationDownloadFolderInfo = new DirectoryInfo(installationDownloadFolder);
                if (!installationDownloadFolderInfo.Exists)
                {
                    installationDownloadFolderInfo.Create();
                }

                // Only the base folder is created here; DownloadAsync creates the RedistDir
                // subfolder from the returned file's directory.
                if (InstallContext.UseShell)
                {
                    return Path.Combine(installationDownloadFolderInfo.FullName, ShellConsts.RedistDir, fileName);
                }

                return Path.Combine(installationDownloadFolderInfo.FullName, fileName);
            }

            return Path.Combine(InstallEnv.GetTempDownloadDirectory().FullName, fileName);
        }

        private void CopyManifests()
        {
            var sourceDirInfo = new DirectoryInfo(InstallPathHelper.GetPackageDataDir());
            var destDirInfo = new DirectoryInfo(Path.Combine(GetInstallationDownloadFolder(), ShellConsts.DataDir));

            if (!destDirInfo.Exists)
            {
                destDirInfo.Create();
            }

            foreach (var fileInfo in sourceDirInfo.GetFiles())
            {
                var destFilePath = Path.Combine(destDirInfo.FullName, fileInfo.Name);
                // Files already in the destination are kept, not overwritten.
                if (!File.Exists(destFilePath))
                {
                    fileInfo.CopyTo(destFilePath);
                }
            }
        }

        private void ExtractInstallShell()
        {
            var archiveFilePath = Path.Combine(InstallPathHelper.GetRedistDir(), ShellConsts.InstallerArchiveFileName);
            var fileInfo = new FileInfo(archiveFilePath);
            // A missing or invalid archive throws before anything is extracted, and the exception
            // leaves the completion handler.
            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException();
            }

            using (var fileStream = fileInfo.OpenRead())
            {
                using (var archive = new ZipArchive(fileStream))
                {
                    var isValidArchiveFile = archive.ValidateZipArchive();
                    if (!isValidArchiveFile)
                    {
                        throw new InvalidDataException();
                    }

                    //Extract zip to downloads folder for install.
                    foreach (var entry in archive.Entries.Where(e => e.Name.Length > 0))
                    {
                        // Entries with an empty Name are directory entries and are skipped. For
                        // each file, its directories are created first and any existing file is
                        // overwritten.
                        var entryPath = Path.Combine(GetInstallationDownloadFolder(), entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                        entry.ExtractToFile(entryPath, true);
                    }
                }
            }
        }

        private void SaveInstallImage()
        {
            var imageFileName = ShellConsts.InstallImageName;
            var imageFileInfo = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imageFileName));
            var image = new InstallImage();

            foreach (var package in InstallContext.SelectedComponents)
            {
                // The image records the package id of each selected component.
                image.ComponentIds.Add(package.GetPackageId());
            }

            image.Save();

            var destinationPath = Path.Combine(GetInstallationDownloadFolder(), imageFileInfo.Name);
            // If the download folder is the application's base directory, the file is already in
            // place; copying it onto itself and then deleting it would lose it.
            if (imageFileInfo.FullName.Equals(destinationPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The copy and delete move the image out of the base directory, replacing any earlier
            // copy in the download folder.
            imageFileInfo.CopyTo(destinationPath, true);
            imageFileInfo.Delete();
        }

        #endregion
    }
}
