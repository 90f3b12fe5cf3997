/*
 * Downloads a product for a shell-driven install in four steps. First it fetches Product.zip and,
 * recursively, the manifests of its prerequisites and dependencies into the data folder, queueing
 * each install file found. It then downloads the queued files into the redist folder, fetches the
 * release notes, and extracts the install shell archive into the download folder. Progress over
 * several files is summed in a DownloadQueue, and downloadingBlob marks the file in transfer so
 * the progress and completion handlers update the right entry.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.IO.Compression;

using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Web;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;

using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// 下載 Product.zip 及相關的安裝包
    /// </summary>
    public class ShellDownloadTask : DownloadTask
    {
        /// <summary>
        /// Holds one entry per install file. Entries are added while manifests download and are
        /// read in order during the installation download; overall progress is summed over all
        /// entries.
        /// </summary>
        protected readonly DownloadQueue downloadQueue;
        protected DownloadBlob downloadingBlob; // 目前正在下載的 blob (因為下載檔案大小不是固定值，所以需要變動給他下載佇列使用)

        public ShellDownloadTask(IPackage package, IServiceProvider sp) : base(package, sp)
        {
            this.downloadQueue = new DownloadQueue();
        }

        /// <summary>
        /// The order matters. Manifests fill the queue that DownloadInstallationsAsync walks, and
        /// ExtractInstaller checks the IsFault and IsCancelled states set by earlier steps. An
        /// exception thrown by any step, including one rethrown from the installation step, is
        /// logged and reported through OnDownloadError.
        /// </summary>
        public override async Task Start()
        {
            try
            {
                this.StartTime = DateTime.UtcNow;
                this.IsDownloading = true;

                // When the extracted shell executable already exists, the download is already
                // complete: completion is raised without downloading again, once the caller has
                // taken the task in (as after a download).
                if (this.ExecutionFile.Exists)
                {
                    await Task.Yield();
                    this.OnDownloadCompleted(this, new AsyncCompletedEventArgs(null, false, null));
                    return;
                }

                // 1. 下載 manifest
                if (!await DownloadManifestsAsync())
                {
                    // No completion is raised on this path; the manifest step has already
                    // reported, either through OnDownloadError or through OnDownloadFileCompleted.
                    return;
                }

                // 2. 下載 redist
                if (!await DownloadInstallationsAsync())
                {
                    return;
                }

                // 3. 下載 release notes
                this.DownloadReleaseNotesFiles();

                // 4. 安裝 JalteRioShell
                this.ExtractInstaller();
                // Also reached when the task is cancelled or faulted. In that case extraction was
                // skipped, and the arguments carry Error and IsCancelled.
                this.OnDownloadCompleted(this, new AsyncCompletedEventArgs(this.Error, this.IsCancelled, null));
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(ShellDownloadTask) + "." + nameof(this.Start), ex.Message);
                this.OnDownloadError(ex);
            }
        }

        /// <summary>
        /// The extracted shell executable at the root of the download folder; when it exists, Start
        /// treats the download as already finished.
        /// </summary>
        public override FileInfo ExecutionFile => new FileInfo(Path.Combine(this.DownloadDirectory.FullName, HubConsts.JalteRioShellProcessName));

        /// <summary>
        /// Install files go into the redist subfolder under their manifest file name. A null file
        /// name makes Path.Combine throw ArgumentNullException.
        /// </summary>
        protected override string GetDownloadInstallationPath(IPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            string fileName = package.Manifest?.InstallInfo?.InstallFile?.FileName;
            return Path.Combine(this.DownloadDirectory.FullName, HubConsts.InstallShellRedistDir, fileName);
        }

        protected string GetDownloadManifestPath(string manifestName)
        {
            return Path.Combine(this.DownloadDirectory.FullName, HubConsts.InstallShellDataDir, manifestName);
        }

        /// <summary>
        /// Creates the data folder, then downloads the root manifest as Product.zip with queueing
        /// on. Access denied is turned into a PathUnauthorizedException naming the data folder.
        /// Both error kinds are reported and return false rather than throwing.
        /// </summary>
        protected async Task<bool> DownloadManifestsAsync()
        {
            try
            {
                this.CreateDataDirectory();

                // Passing a file name marks the root call. Only the root is saved as Product.zip,
                // and only calls without a name let a Product-type manifest stop its dependencies
                // from being queued.
                if (!await this.DownloadManifestAsync(this.Package.GetPackageId(), true, @"Product.zip"))
                {
                    return false;
                }

                return true;
            }
            catch (UnauthorizedAccessException unex)
            {
                var downloadPath = this.DownloadDirectory.FullName + @"\" + HubConsts.InstallShellDataDir;
                var errorMessage = string.Format(Assets.Resource.DownloadPathUnauthorizedErrMsg, downloadPath);
                this.OnDownloadError(new PathUnauthorizedException(errorMessage));

                LogService.Error(nameof(ShellDownloadTask) + "." + nameof(this.DownloadManifestsAsync), "UnauthorizedAccessException - " + unex.Message);
                return false;
            }
            catch (Exception ex)
            {
                this.OnDownloadError(ex);

                LogService.Error(nameof(ShellDownloadTask) + "." + nameof(this.DownloadManifestsAsync), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Downloads the remote Manifest.zip of packageId into the data folder, named fileName or
        /// packageId + ".zip", and opens it as a RaldaFen package. It can queue the package's
        /// install file, then recurses into its prerequisites and dependencies. Any exception is
        /// logged, reported and returned as false.
        /// </summary>
        private async Task<bool> DownloadManifestAsync(string packageId, bool isAddBlob, string fileName = null)
        {
            try
            {
                ValidateParam(packageId);

                var downloadFileName = fileName ?? packageId + ".zip";
                var localFileName = this.GetDownloadManifestPath(downloadFileName);

                // On failure, a file-completed event with no error is raised, so the handler marks
                // the current blob done and ends the task if it is cancelled or faulted.
                if (!(await this.DownloadFileAsync(packageId, "Manifest.zip", localFileName)))
                {
                    this.OnDownloadFileCompleted(this.client, new AsyncCompletedEventArgs(null, false, null));
                    return false;
                }

                var package = new RaldaFen(new FileInfo(localFileName));
                var manifest = package.Manifest;
                string packageType = manifest.Metadata.Type;
                var isAddDependencyBlobs = isAddBlob;

                if (isAddBlob)
                {
                    if (!(await this.AddBlobQueueAsync(package))) // add blob queue
                    {
                        this.OnDownloadFileCompleted(this.client, new AsyncCompletedEventArgs(null, false, null));
                        return false;
                    }
                    // A nested, unnamed manifest of type Product still has its own install file
                    // queued, but its prerequisites and dependencies are fetched without queueing.
                    // For example, if root R depends on product P, which depends on D, then R and
                    // P are queued, while D's manifest is downloaded but D is not queued.
                    if (string.IsNullOrWhiteSpace(fileName) && string.Equals(packageType, "Product", StringComparison.OrdinalIgnoreCase))
                    {
                        isAddDependencyBlobs = false;
                    }                                             
                }

                return await DownloadDependencyManifests(isAddDependencyBlobs, manifest);

            }
            catch (Exception e)
            {
                LogService.Error(nameof(this.DownloadManifestAsync), e.ToString());
                this.OnDownloadError(e);

                return false;
            }
        }

        /// <summary>
        /// Prerequisites are handled first, then dependencies, each in manifest order, and the
        /// first failure stops the walk. A package reachable by two paths has its manifest
        /// downloaded each time, while AddBlobQueueAsync still queues it only once.
        /// </summary>
        private async Task<bool> DownloadDependencyManifests(bool isAddBlob, IPackageManifest manifest)
        {
            foreach (var dep in manifest.Prerequisites)
            {
                if (!(await this.DownloadManifestAsync(dep.GetPackageId(), isAddBlob)))
                {
                    return false;
                }
            }

            foreach (var dep in manifest.Dependencies)
            {
                if (!(await this.DownloadManifestAsync(dep.GetPackageId(), isAddBlob)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An id made only of whitespace counts as missing. The ArgumentNullException thrown here
        /// is caught by DownloadManifestAsync.
        /// </summary>
        private static void ValidateParam(string packageId)
        {
            if (string.IsNullOrWhiteSpace(packageId))
            {
                throw new ArgumentNullException(nameof(packageId));
            }
        }

        // NOTE: 原 DIA Install Shell 的回報進度方式並不適用於多檔下載的回報
        //       因此須改由邏列方式累進回報下載的進度情況
        protected async Task<bool> AddBlobQueueAsync(IPackage package)
        {
            // A null package counts as a failure, while a package without an install file name
            // counts as a success with nothing queued.
            if (package == null)
            {
                return false;
            }

            var fileName = package.Manifest?.InstallInfo?.InstallFile?.FileName;
            var componentId = package.GetPackageId();

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return true;
            }

            // The file properties are stored with the blob in the queue. A null result marks the
            // task faulted, which later skips extraction and makes OnDownloadFileCompleted end the
            // task.
            var fileProperties = await this.WebService.GetComponentFileProperties(componentId, fileName, this.GetRequestOptions());
            if (fileProperties == null)
            {
                this.IsFault = true;
                return false;
            }

            // Ids are compared while ignoring case, so a component reached more than once is
            // queued once.
            var isExisted = this.downloadQueue.Any(i => string.Equals(i.Package.GetPackageId(), componentId, StringComparison.OrdinalIgnoreCase));
            if (!isExisted)
            {
                this.downloadQueue.Add(new DownloadBlob(package, fileProperties));
            }

            return true;
        }

        /// <summary>
        /// IsHandling is set before the loop, so progress events count toward queue progress only
        /// from here on; during manifest downloads OnDownloadFileProgressChanged ignores them.
        /// Blobs download in queue order, and downloadingBlob tracks the current one.
        /// </summary>
        protected async Task<bool> DownloadInstallationsAsync()
        {
            try
            {
                this.downloadQueue.IsHandling = true;

                this.CreateRedistDirectory();

                foreach (var blob in this.downloadQueue)
                {
                    this.downloadingBlob = blob;

                    var package = blob.Package;
                    var packageId = package.GetPackageId();
                    var fileName = package.Manifest?.InstallInfo?.InstallFile?.FileName;
                    var localFileName = this.GetDownloadInstallationPath(package);

                    // A failed file stops the rest of the queue.
                    if (!(await this.DownloadFileAsync(packageId, fileName, localFileName)))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(ShellDownloadTask) + ".DownloadInstallations", ex.Message);
                this.OnDownloadError(ex);
                throw;
            }
        }

        /// <summary>
        /// CreateSubdirectory also succeeds when the folder already exists, so a repeated run does
        /// not fail here.
        /// </summary>
        protected DirectoryInfo CreateDataDirectory()
        {
            return this.DownloadDirectory.CreateSubdirectory(HubConsts.InstallShellDataDir);
        }

        protected DirectoryInfo CreateRedistDirectory()
        {
            return this.DownloadDirectory.CreateSubdirectory(HubConsts.InstallShellRedistDir);
        }

        /// <summary>
        /// Failures here are only logged, so missing release notes do not stop the install. A
        /// display version that new Version cannot parse throws, and that exception is caught here.
        /// </summary>
        protected void DownloadReleaseNotesFiles()
        {
            try
            {
                var releaseNotesDir = Path.Combine(this.DownloadDirectory.FullName, HubConsts.ReleaseNotesFolder);
                this.ReleaseNotesProvider.DownloadReleaseNotes(this.Package.GetPackageName(), new Version(this.Package.GetDisplayVersion()), releaseNotesDir);
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(ShellDownloadTask) + ".DownloadInstallations", ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when the task is faulted or cancelled. Otherwise it opens the install shell
        /// archive at InstallPathHelper's path and throws InvalidDataException if
        /// ValidateZipArchive rejects it. It then extracts into the download folder, and
        /// ExtractToDirectory throws if a target file already exists.
        /// </summary>
        protected void ExtractInstaller()
        {
            if (this.IsFault || this.IsCancelled)
            {
                return;
            }

            using (FileStream fs = File.OpenRead(InstallPathHelper.GetInstallShellPath()))
            using (var archive = new ZipArchive(fs))
            {
                if (!archive.ValidateZipArchive())
                {
                    throw new InvalidDataException();
                }

                archive.ExtractToDirectory(this.DownloadDirectory.FullName);
            }
        }

        /// <summary>
        /// Ignored until the installation phase. After that it stores the current blob's received
        /// bytes and computes progress and byte totals over the whole queue rather than the single
        /// file, then forwards to the base progress event.
        /// </summary>
        protected override void OnDownloadFileProgressChanged(object sender, InstallerDownloadProgressChangedEventArgs e)
        {
            if (!this.downloadQueue.IsHandling)
            {
                return;
            }

            if (e == null || this.downloadingBlob == null)
            {
                return;
            }

            this.downloadingBlob.BytesReceived = e.BytesReceived;
            this.Progress = this.downloadQueue.CalculateProgressPercentage();
            this.UpdateDownloadState(this.downloadQueue.GetTotalLength(), this.downloadQueue.GetTotalBytesReceived());

            base.OnDownloadProgressChanged(sender, e);
        }

        /// <summary>
        /// Marks the file in transfer as done. Task completion is raised here only when the task is
        /// cancelled or faulted; on success, Start raises it after extraction.
        /// </summary>
        protected override void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            base.OnDownloadFileCompleted(sender, e);

            if (this.downloadingBlob != null)
            {
                this.downloadingBlob.IsCompleted = true;
            }

            if (this.IsCancelled || this.IsFault)
            {
                this.OnDownloadCompleted(sender, e);
            }
        }
    }
}
