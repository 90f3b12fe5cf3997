using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Web;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DownloadState = PelreLin.EvlaRia.Hub.Interface.DownloadState;

namespace PelreLin.EvlaRia.Hub
{
    public class DownloadManager : IDownloadManager2
    {
        private readonly ServiceProvider serviceProvider;
        private FileSystemWatcher fileWatcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadManager" /> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        internal DownloadManager(ServiceProvider serviceProvider, IHubSettings settings)
        {
            this.serviceProvider = serviceProvider;
            this.Settings = settings;
            Tasks = new List<IDownloadTask>();
            this.InitializeEvents();
            this.GenerateFileWatcher();
        }

        /// <summary>
        /// Gets the package provider.
        /// </summary>
        /// <value>
        /// The package provider.
        /// </value>
        private IPackageProvider PackageProvider =>
            serviceProvider.GetService<IPackageProvider>();

        /// <summary>
        /// Gets the hub environment.
        /// </summary>
        /// <value>
        /// The hub environment.
        /// </value>
        private IHubEnvironment HubEnvironment =>
            serviceProvider.GetService<IHubEnvironment>();

        /// <summary>
        /// Gets the DB manager.
        /// </summary>
        /// <value>
        /// The DB manager.
        /// </value>
        private InstallationManager DBManager =>
            this.serviceProvider.GetService<InstallationManager>();

        /// <summary>
        /// Gets the studio web service.
        /// </summary>
        /// <value>
        /// The studio web service.
        /// </value>
        private IDranoVelWebService StudioWebService =>
            serviceProvider.GetService<IDranoVelWebService>();

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        private IHubSettings Settings { get; }

        /// <summary>
        /// Gets the size of the downloading record.
        /// </summary>
        /// <value>
        /// The size of the downloading record.
        /// </value>
        public int DownloadingRecordCount => DBManager.DownloadRepo.GetAllDownloading().Count;

        #region IDownloadManager Members

        /// <summary>
        /// Gets the task collection.
        /// </summary>
        /// <value>
        /// The task collection.
        /// </value>
        public IList<IDownloadTask> Tasks { get; private set; }

        /// <summary>
        /// Gets the download task.
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <returns></returns>
        public IDownloadTask GetDownloadTask(string productId)
        {
            return Tasks.FirstOrDefault(t => string.Equals(t.Package.GetPackageId(), productId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Starts the task.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <exception cref="System.UnauthorizedAccessException"></exception>
        public async Task StartTask(IDownloadTask task)
        {
            if (task == null || task.Package == null)
            {
                return;
            }

            DirectoryInfo downloadDir = null;
            if (task.IsBackground)
            {
                downloadDir = this.HubEnvironment.GetTempDownloadDirectory();
            }
            else
            {
                downloadDir = task.DownloadDirectory ?? new DirectoryInfo(this.GetDownloadDirectoryPath(task.Package));
                if (!downloadDir.Exists)
                {
                    try
                    {
                        downloadDir.Create();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        throw new UnauthorizedAccessException(string.Format(Resource.DownloadPathUnauthorizedErrMsg, downloadDir.FullName));
                    }
                }
            }

            task.DownloadCompleted += this.OnTaskDownloadCompleted;
            task.DownloadDirectory = downloadDir;
            this.SaveToDatabase(task);
            var downloading = task.Start();
            this.AddTask(task);

            await downloading;

            await this.StudioWebService.SendDownloadEventAsync(task.Package).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes the task.
        /// </summary>
        /// <param name="task">The task.</param>
        public void RemoveTask(IDownloadTask task)
        {
            if (task == null)
            {
                return;
            }

            this.Tasks.Remove(task);
            this.OnDownloadingTasksChanged(DownloadTaskChangedAction.Removed, task);
        }

        /// <summary>
        /// Determines whether [is product downloading] [the specified product].
        /// </summary>
        /// <param name="product">The product.</param>
        /// <returns>
        ///   <c>true</c> if [is product downloading] [the specified product]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsProductDownloading(IProduct product)
        {
            if (product == null)
            {
                return false;
            }

            return this.Tasks.Any(t => t.IsDownloading && string.Equals(t.Package.GetPackageId(), product.GetProductId(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Determines whether [is product downloaded] [the specified product].
        /// </summary>
        /// <param name="product">The product.</param>
        /// <returns>
        ///   <c>true</c> if [is product downloaded] [the specified product]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsProductDownloaded(IProduct product)
        {
            var installFile = this.GetDownloadedInstallation(product);
            return installFile != null && installFile.Exists;
        }

        /// <summary>
        /// Determines whether [is resume download] [the specified product].
        /// </summary>
        /// <param name="product">The product.</param>
        /// <returns>
        ///   <c>true</c> if [is resume download] [the specified product]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsResumeDownload(IProduct product)
        {
            if (this.IsProductDownloaded(product))
            {
                return false;
            }

            var fullName = this.GetDownloadDirectoryPath(product);
            if (HasUnfinishedFile(fullName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the downloaded installation.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <returns></returns>
        public FileInfo GetDownloadedInstallation(IProduct product)
        {
            var productId = product.GetProductId();
            return this.GetDownloadedInstallation(productId);
        }

        /// <summary>
        /// Gets the downloaded installation.
        /// </summary>
        /// <param name="packageId">The package identifier.</param>
        /// <returns></returns>
        public FileInfo GetDownloadedInstallation(string packageId)
        {
            var package = this.PackageProvider.GetPackage(packageId);
            if (package == null)
            {
                return null;
            }


            if (string.IsNullOrWhiteSpace(this.Settings?.DownloadLocation))
            {
                return null;
            }

            var downloadLocation = new DirectoryInfo(this.Settings.DownloadLocation);
            if (!downloadLocation.Exists)
            {
                return null;
            }

            var installationDir = new DirectoryInfo(Path.Combine(downloadLocation.FullName, package.GetPackageInstallationName()));

            if (!installationDir.Exists)
            {
                return null;
            }

            var downloadDir = this.GetDownloadDirectoryPath(package);
            var installationFile = this.GetInstallationFile(package);
            if (installationFile == null)
            {
                return null;
            }

            if (!Path.IsPathRooted(downloadDir) || Path.IsPathRooted(installationFile))
            {
                throw new InvalidDataException(nameof(installationFile));
            }

            return new FileInfo(Path.Combine(downloadDir, installationFile));
        }

        /// <summary>
        /// Gets the downloaded installation.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        public FileInfo GetDownloadedInstallation(IDownloadTask task)
        {
            if (task == null ||
                task.Package == null)
            {
                return null;
            }

            return new FileInfo(Path.Combine(task.DownloadDirectory.FullName, this.GetInstallationFile(task.Package)));
        }

        /// <summary>
        /// Gets the download directory path.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns></returns>
        /// <exception cref="System.IO.FileNotFoundException">package</exception>
        /// <exception cref="System.IO.DirectoryNotFoundException"></exception>
        public string GetDownloadDirectoryPath(IPackage package)
        {
            if (package == null)
            {
                throw new FileNotFoundException(nameof(package));
            }

            var downloadLocation = this.Settings?.DownloadLocation;
            if (string.IsNullOrWhiteSpace(downloadLocation) ||
                !downloadLocation.ValidatePath().Pass)
            {
                throw new DirectoryNotFoundException();
            }

            return Path.Combine(downloadLocation, package.GetPackageInstallationName());
        }

        /// <summary>
        /// Gets the download directory path.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <returns></returns>
        public string GetDownloadDirectoryPath(IProduct product)
        {
            IPackage package = this.GetProductPackage(product);

            return this.GetDownloadDirectoryPath(package);
        }

        /// <summary>
        /// Occurs when [downloading tasks changed].
        /// </summary>
        public event EventHandler<DownloadTaskCollectionChangedEventArgs> DownloadingTasksChanged;

        /// <summary>
        /// Occurs when [on download task completed].
        /// </summary>
        public event EventHandler<EventArgs> OnDownloadTaskCompleted;

        /// <summary>
        /// Occurs when [installation file deleted].
        /// </summary>
        public event EventHandler<FileSystemEventArgs> InstallationFileDeleted;

        /// <summary>
        /// Occurs when [download progress changed].
        /// </summary>
        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;

        /// <summary>
        /// Fires the downloading tasks changed.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="tasks">The tasks.</param>
        protected void OnDownloadingTasksChanged(DownloadTaskChangedAction action, params IDownloadTask[] tasks)
        {
            if (tasks == null)
            {
                return;
            }

            var downloadTaskChangedEvent = new DownloadTaskCollectionChangedEventArgs(action);
            foreach (var task in tasks)
            {
                downloadTaskChangedEvent.ChangedTasks.Add(task);
            }

            DownloadingTasksChanged?.Invoke(this, downloadTaskChangedEvent);
        }

        /// <summary>
        /// Determines whether [has unfinished file] [the specified download dir].
        /// </summary>
        /// <param name="downloadDir">The download dir.</param>
        /// <returns></returns>
        private bool HasUnfinishedFile(string downloadDir)
        {
            var dirInfo = new DirectoryInfo(downloadDir);
            return dirInfo.Exists && dirInfo.GetFiles("*.download", SearchOption.AllDirectories).Any();
        }
        #endregion

        /// <summary>
        /// Initializes the events.
        /// </summary>
        private void InitializeEvents()
        {
            this.Settings.DownloadLocationChanged += this.OnSettingsDownloadLocationChanged;
        }

        /// <summary>
        /// Adds the task.
        /// </summary>
        /// <param name="task">The task.</param>
        private void AddTask(IDownloadTask task)
        {
            this.Tasks.Add(task);
            task.DownloadProgressChanged += this.OnDownloadProgressChanged;
            task.DownloadCompleted += this.OnDownloadProgressCompleted;
            this.OnDownloadingTasksChanged(DownloadTaskChangedAction.Added, task);
        }

        /// <summary>
        /// Called when [download progress changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void OnDownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.Tasks.Any())
            {
                this.DownloadProgressChanged?.Invoke(this, new DownloadProgressEventArgs(Tasks.Max(t => t.Progress) / 100.0));
            }
        }

        /// <summary>
        /// Called when [download progress completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="AsyncCompletedEventArgs"/> instance containing the event data.</param>
        private void OnDownloadProgressCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (!this.Tasks.Any())
            {
                // set progress bar back to 0
                this.DownloadProgressChanged?.Invoke(this, new DownloadProgressEventArgs(0));
            }
        }

        /// <summary>
        /// Called when [task download completed].
        /// </summary>
        /// <param name="downloadTask">The download task.</param>
        /// <param name="e">The <see cref="AsyncCompletedEventArgs"/> instance containing the event data.</param>
        /// <exception cref="System.ArgumentNullException">downloadTask</exception>
        private void OnTaskDownloadCompleted(object downloadTask, AsyncCompletedEventArgs e)
        {
            var curTask = downloadTask as DownloadTask;
            if (curTask == null)
            {
                throw new ArgumentNullException(nameof(downloadTask));
            }

            this.RemoveTask(curTask);
            this.UpdateDatabase(curTask, e);
            this.OnDownloadTaskCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// Called when [file deleted].
        /// </summary>
        /// <param name="args">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        private void OnFileDeleted(FileSystemEventArgs args)
        {
            this.InstallationFileDeleted?.Invoke(this, args);
        }

        /// <summary>
        /// Saves the database.
        /// </summary>
        /// <param name="downloadTask">The download task.</param>
        /// <exception cref="System.ArgumentNullException">downloadTask</exception>
        private void SaveToDatabase(IDownloadTask downloadTask)
        {
            var curTask = downloadTask as DownloadTask;
            if (curTask == null)
            {
                throw new ArgumentNullException(nameof(downloadTask));
            }

            var downloadEntity = new DownloadEntity
            {
                Name = curTask.DisplayName,
                ProductId = curTask.Package.GetPackageId(),
                FullName = curTask.DownloadDirectory.FullName,
                IsDownloaded = false,
                State = (int)DownloadState.Downloading,
                StartTime = DateTime.UtcNow,
                EndTime = DateTime.UtcNow
            };

            this.DBManager.DownloadRepo.TryAdd(downloadEntity, out var id);
            curTask.Id = id;
        }

        /// <summary>
        /// Updates the database.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="args">The <see cref="AsyncCompletedEventArgs"/> instance containing the event data.</param>
        private void UpdateDatabase(DownloadTask task, AsyncCompletedEventArgs args)
        {
            DownloadState taskState = DownloadState.Completed;
            var errMsg = string.Empty;

            if (task.IsSuccess)
            {
                this.GenerateFileWatcher();
            }

            if (task.IsBackground)
            {
                return;
            }

            if (args.Cancelled)
            {
                taskState = DownloadState.Canceled;
            }

            if (!args.Cancelled && args.Error != null)
            {
                // if one task has error, it cannot be a Success.
                taskState = DownloadState.Error;
                errMsg = args.Error.Message;
            }

            var downloadEntity = new DownloadEntity
            {
                Id = task.Id,
                Name = task.DisplayName,
                ProductId = task.Package.GetPackageId(),
                FullName = task.DownloadDirectory.FullName,
                IsDownloaded = (!task.IsCancelled && !task.IsFault),
                Status = errMsg,
                State = (int)taskState,
                StartTime = task.StartTime,
                EndTime = DateTime.UtcNow
            };

            this.DBManager.DownloadRepo.Update(downloadEntity);
        }

        /// <summary>
        /// Gets the installation file.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns></returns>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        private string GetInstallationFile(IPackage package)
        {
            if (package == null)
            {
                throw new FileNotFoundException();
            }

            if (this.UseShell(package))
            {
                return HubConsts.JalteRioShellProcessName;
            }

            if (package.IsProductPatch(this.PackageProvider))
            {
                return package.GetPatchComponent(this.PackageProvider)?.Manifest?.InstallInfo?.InstallFile?.FileName;
            }
            return package.GetCoreComponent(this.PackageProvider)?.Manifest?.InstallInfo?.InstallFile?.FileName;
        }

        /// <summary>
        /// Uses the shell.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">package</exception>
        private bool UseShell(IPackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            return package.Manifest.Metadata.UseShell;
        }

        /// <summary>
        /// Gets the product package.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">product</exception>
        private IPackage GetProductPackage(IProduct product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            return this.PackageProvider.GetPackage(product.GetProductId());
        }

        /// <summary>
        /// Called when [settings installation location changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnSettingsDownloadLocationChanged(object sender, EventArgs e)
        {
            // close old watcher and watch the new location
            this.CleanupFileWatcher();
            this.GenerateFileWatcher();
        }

        /// <summary>
        /// Generates the file watcher.
        /// </summary>
        private void GenerateFileWatcher()
        {
            if (string.IsNullOrWhiteSpace(this.Settings?.DownloadLocation))
            {
                return;
            }

            if (fileWatcher != null)
            {
                if (string.Equals(fileWatcher.Path, this.Settings.DownloadLocation, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                this.CleanupFileWatcher();
            }

            try
            {
                this.fileWatcher = new FileSystemWatcher(this.Settings.DownloadLocation, "*.exe")
                {
                    EnableRaisingEvents = true,
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess
                };

                fileWatcher.Deleted += OnDownloadFileDeleted;
                this.fileWatcher.Renamed += this.OnDownloadFileRenamed;
            }
            catch (Exception ex)
            {
                if (ex is ArgumentNullException || ex is ArgumentException || ex is PathTooLongException)
                {
                    LogService.Error("DownloadManager.GenerateFileWatcher", $"{ex}");
                    this.fileWatcher = null;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Called when [download file deleted].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        private void OnDownloadFileDeleted(object sender, FileSystemEventArgs e)
        {
            this.OnFileDeleted(e);
        }

        /// <summary>
        /// Called when [download file renamed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        private void OnDownloadFileRenamed(object sender, FileSystemEventArgs e)
        {
            this.OnFileDeleted(e);
        }

        /// <summary>
        /// Cleanups the file watcher.
        /// </summary>
        private void CleanupFileWatcher()
        {
            if (this.fileWatcher != null)
            {
                this.fileWatcher.Deleted -= this.OnDownloadFileDeleted;
                this.fileWatcher.Renamed -= this.OnDownloadFileRenamed;
                this.fileWatcher.Dispose();
                this.fileWatcher = null;
            }
        }

    }
}
