/*
 * A view model for one entry in the updates list. It lazily resolves the product's package,
 * reflects download and installer state in a main action button and a context menu, and runs
 * download, cancel and upgrade. Construction loads the icon, reattaches to any existing download
 * task for the package, and subscribes to install-manager and download-manager events. Clear
 * detaches all of these again. Task events feed DownloadProgress, DownloadSpeed and
 * EstimatedRemainingTime. UpdateAsync takes one of two routes: a self-upgrade path, or a regular
 * upgrade that compares upgrade codes and then records the action on the web service.
 */
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Web;
using PelreLin.EvlaRia.Web.Model;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using WPF.Extension.Library.Controls;
using WPF.Extension.Library.Media;
using WPF.Extension.Library.Presentation;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// UpdateItem
    /// </summary>
    public class UpdateItem : ViewModelBase, ICleanup
    {
        /// <summary>
        /// Never null after construction. Version, VersionStatus and UpdateAsync dereference it
        /// directly.
        /// </summary>
        private readonly IProduct product;

        /// <summary>
        /// Set by the install manager's before and after events for both install and uninstall.
        /// While true, the main action is disabled unless a download is in progress.
        /// </summary>
        private bool isInstallExecutorRunning;

        private bool isUpdating;

        private bool isDownloading;

        /// <summary>
        /// Cached by the Package getter. LoadDownloadTask, DownloadAsync, OpenDownloadFolder and
        /// Clear read this field directly, so they see null until Package has been read once.
        /// </summary>
        private IPackage package;

        private int downloadProgress;

        private string estimatedRemainingTime;

        private string downloadSpeed;

        private bool isMenuOpen;

        /// <summary>
        /// Shown briefly when a task reports success, just before the completion handler resets
        /// progress to 0.
        /// </summary>
        private readonly int PROGRESS_COMPLETE = 100;

        /// <summary>
        /// UpdateItem
        /// </summary>
        /// <param name="product"></param>
        public UpdateItem(IProduct product)
        {
            // Rejected up front because many members dereference product without a null check.
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            this.product = product;

            // Created before Initialize so the collection exists before any event handler can
            // fire.
            this.ContextMenus = new ObservableCollection<ContextMenuItem>();

            this.Initialize();
        }

        #region Properties

        /// <summary>
        /// Gets the caption of the main action that can be done.
        /// </summary>
        public string MainActionCaption
        {
            get
            {
                // While downloading, the main button becomes a cancel button. UpdateAsync turns
                // into Cancel in that state.
                if (IsDownloading)
                {
                    return Resource.CancelButtonCaption;
                }

                if (IsUpdating)
                {
                    return Resource.UpdatesViewUpdatingButtonCaption;
                }

                return Resource.UpdatesViewUpdateButtonCaption;
            }
        }

        /// <summary>
        /// Gets a value indicating whether whether the Main Action Button should be enabled.
        /// </summary>
        public bool IsMainActionEnabled
        {
            get
            {
                // A running download keeps the button enabled so it can still be cancelled, even
                // while the installer is busy.
                if (IsDownloading)
                {
                    return true;
                }

                // Otherwise the button is blocked by an update in progress, by any install or
                // uninstall execution, or by a pending self-upgrade conflict.
                if (IsUpdating || isInstallExecutorRunning || DisableSelfUpgrade)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// A self-upgrade is blocked while the download manager holds any task at all, finished or
        /// not. Other products are never blocked by this rule.
        /// </summary>
        private bool DisableSelfUpgrade =>
            IsSelfUpgrade && this.DownloadManager.Tasks.Any();

        /// <summary>
        /// Gets or sets a value indicating whether whether the product is updating.
        /// </summary>
        public bool IsUpdating
        {
            get
            {
                return this.isUpdating;
            }

            set
            {
                // Notifies only on a real change. It also re-announces the caption and enabled
                // state because both are derived from this flag.
                if (this.isUpdating != value)
                {
                    this.isUpdating = value;

                    this.OnPropertyChanged(nameof(IsUpdating));

                    this.OnPropertyChanged(nameof(IsMainActionEnabled));

                    this.OnPropertyChanged(nameof(MainActionCaption));
                }
            }
        }

        /// <summary>
        /// Get the product.
        /// </summary>
        public IProduct Product
        {
            get
            {
                return this.product;
            }
        }

        /// <summary>
        /// Get the manifest.
        /// </summary>
        public IPackageManifest Manifest
        {
            get
            {
                return this.Package?.Manifest;
            }
        }

        /// <summary>
        /// Gets the product icon
        /// </summary>
        public BitmapImage Icon { get; private set; }

        /// <summary>
        /// Gets the productd id.
        /// </summary>
        public string ProductId
        {
            get
            {
                return this.Package?.GetPackageId();
            }
        }

        /// <summary>
        /// Gets the product name.
        /// </summary>
        public string Name
        {
            get
            {
                // Returns null instead of throwing when the package, manifest or metadata is
                // missing.
                return Manifest?.Metadata?.GetNameByCulture(Settings.SelectedCulture.Name);
            }
        }

        /// <summary>
        /// Gets the product description.
        /// </summary>
        public string Description
        {
            get
            {
                // The description shown is the version-info text for the selected culture, not the
                // product description.
                return this.Manifest?.Metadata?.GetVersionInfoByCulture(Settings.SelectedCulture.Name);
            }
        }

        /// <summary>
        /// Gets the product release date.
        /// </summary>
        public string ReleaseDate
        {
            get
            {
                // A missing or unparsable release date yields an empty string. A valid one is
                // shown with the "Y" pattern, which gives only the month and year in the current
                // culture.
                if (DateTime.TryParse(product?.ReleaseDate, out DateTime result))
                {
                    return result.ToString("Y");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string Version
        {
            get
            {
                var version = Manifest?.Metadata?.DisplayVersion;

                // A display version from the manifest wins when it is non-blank.
                if (!string.IsNullOrWhiteSpace(version))
                {
                    return version;
                }

                // Otherwise the identity version string is parsed, which throws if it is not a
                // valid version. It is then trimmed to VersionExtension.VERSION_FIELDCOUNT
                // components.
                Version v = new Version(product.Identity.Version);
                return v.ToString(VersionExtension.VERSION_FIELDCOUNT);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether whether the product is being downloaded.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return this.isDownloading;
            }

            set
            {
                // Besides the flag itself, this re-announces the caption, the enabled state and
                // the more-button state, because all of them branch on IsDownloading.
                if (this.isDownloading != value)
                {
                    this.isDownloading = value;

                    this.OnPropertyChanged(nameof(IsDownloading));

                    this.OnPropertyChanged(nameof(MainActionCaption));

                    this.OnPropertyChanged(nameof(IsMainActionEnabled));

                    this.OnPropertyChanged(nameof(IsEnableBtnMore));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether whether the product can be downloaded.
        /// </summary>
        public bool CanDownload
        {
            get
            {
                // With no manifest, downloading is reported as unsupported rather than failing.
                if (this.Manifest == null)
                {
                    return false;
                }

                return this.Manifest.Metadata.SupportDownload;
            }
        }

        /// <summary>
        /// Get the product's package.
        /// </summary>
        public IPackage Package
        {
            get
            {
                // Once a package has been found it is reused. A null result from the provider is
                // not cached, so the lookup is retried on the next read.
                if (this.package != null)
                {
                    return this.package;
                }

                if (this.product == null)
                {
                    return null;
                }

                var productId = this.product.GetProductId();

                package = PackageProvider.GetPackage(productId);

                return this.package;
            }
        }

        /// <summary>
        /// Get or sets a value indicating the progress of product downloading.
        /// </summary>
        public int DownloadProgress
        {
            get
            {
                return this.downloadProgress;
            }

            set
            {
                if (this.downloadProgress != value)
                {
                    this.downloadProgress = value;

                    this.OnPropertyChanged(nameof(this.DownloadProgress));
                }
            }
        }

        /// <summary>
        /// Get or sets a value indicating the estimated remaining time.
        /// </summary>
        public string EstimatedRemainingTime
        {
            get
            {
                return this.estimatedRemainingTime;
            }

            set
            {
                // The comparison ignores case, so a value that differs only in letter case is
                // neither stored nor announced. The same rule applies to DownloadSpeed.
                if (!string.Equals(estimatedRemainingTime, value, StringComparison.OrdinalIgnoreCase))
                {
                    this.estimatedRemainingTime = value;

                    this.OnPropertyChanged(nameof(EstimatedRemainingTime));
                }
            }
        }

        /// <summary>
        /// Get or set a value indicating the download speed.
        /// </summary>
        public string DownloadSpeed
        {
            get
            {
                return this.downloadSpeed;
            }

            set
            {
                if (!string.Equals(downloadSpeed, value, StringComparison.OrdinalIgnoreCase))
                {
                    this.downloadSpeed = value;

                    this.OnPropertyChanged(nameof(DownloadSpeed));
                }
            }
        }

        private bool IsSelfUpgrade
        {
            get
            {
                // Guid.ToString produces the lowercase hyphenated form, and the ignore-case
                // comparison lets the constant match in either case. This requires Manifest to be
                // non-null.
                return string.Equals(Manifest.Identity.CategoryId.ToString(), EvlaRiaConsts.EvlaRiaCategoryId, StringComparison.OrdinalIgnoreCase);
            }
        }

        private string ReleaseNotesFilePath
        {
            get
            {
                // The path depends on the product name, the selected culture and the Version
                // property, so a culture change can point it to a different file.
                return ReleaseNotesProvider.GetReleaseNotesFilePath(this.product?.Name, Settings.SelectedCulture.Name, Version);
            }
        }
        #endregion Properties

        #region Override Methods
        /// <summary>
        /// Refresh
        /// </summary>
        public override void Refresh()
        {
            RefreshUI();
        }

        /// <summary>
        /// NotifyLocalizationUpdate
        /// </summary>
        protected override void NotifyLocalizationUpdate()
        {
            base.NotifyLocalizationUpdate();

            // Re-announces the culture-dependent properties after the base class has done its own
            // localization work.
            RefreshUI();
        }

        #endregion Override Methods

        private void Initialize()
        {
            // Runs first: reading Package here fills the package field, which LoadDownloadTask
            // needs next.
            this.LoadIcon();

            this.LoadDownloadTask();

            // Subscribes after the existing task has been attached. Tasks added later arrive
            // through DownloadingTasksChanged.
            this.SubscribeEvents();

            // Takes a snapshot of the executor state at creation. The before and after events keep
            // it current afterwards.
            isInstallExecutorRunning = InstallManager.IsExecutorRunning();
        }

        private void DownloadManager_DownloadingTasksChanged(object sender, DownloadTaskCollectionChangedEventArgs e)
        {
            if (e.Action == DownloadTaskChangedAction.Added)
            {
                // Only added tasks are examined; LoadDownloadTask attaches to the new task only if
                // it belongs to this package.
                LoadDownloadTask();
            }

            // Always re-announced, because DisableSelfUpgrade depends on how many tasks the
            // manager holds.
            OnPropertyChanged(nameof(IsMainActionEnabled));
        }

        private void LoadIcon()
        {
            if (this.Package == null)
            {
                return;
            }

            var imagePath = Manifest.Metadata.ComponentImage;

            // The icon comes from the manifest's component image entry. It stays null when no
            // package is found.
            Icon = this.Package.GetImage(imagePath);
        }

        private void LoadDownloadTask()
        {
            // Uses the package field rather than the Package property, so it relies on Package
            // having been resolved earlier; without a local package there is no task.
            if (package == null)
            {
                return;
            }

            var task = this.DownloadManager.GetDownloadTask(package.GetPackageId());

            if (task == null)
            {
                return;
            }

            task.DownloadCompleted += OnDownloadTaskCompleted;

            task.DownloadProgressChanged += OnDownloadTaskProgressChanged;

            // Picks up a download that was already running when the item was created, so the UI
            // shows the cancel state at once.
            IsDownloading = task.IsDownloading;

            if (IsDownloading)
            {
                // Progress is copied only for a running task; a finished or idle task leaves it at
                // 0.
                DownloadProgress = task.Progress;
            }
        }

        private void SubscribeEvents()
        {
            // Removing first keeps a repeated call from attaching the same handlers twice.
            this.UnSubscribeEvents();

            // The same pair of handlers serves install and uninstall, so any execution by the
            // install manager locks the main action.
            InstallManager.BeforeInstall += OnInstallManagerBeforeExecution;

            InstallManager.AfterInstall += OnInstallManagerAfterExecution;

            InstallManager.BeforeUnInstall += OnInstallManagerBeforeExecution;

            InstallManager.AfterUnInstall += OnInstallManagerAfterExecution;

            DownloadManager.DownloadingTasksChanged += DownloadManager_DownloadingTasksChanged;
        }

        private void RefreshUI()
        {
            OnPropertyChanged(nameof(IsUpdating));
            OnPropertyChanged(nameof(MainActionCaption));
            OnPropertyChanged(nameof(Icon));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(ReleaseDate));
            OnPropertyChanged(nameof(Version));
            OnPropertyChanged(nameof(IsEnableBtnMore));
            OnPropertyChanged(nameof(ReleaseNotesFilePath));
        }

        #region Commands

        /// <summary>
        /// Gets the more command.
        /// </summary>
        public RelayCommand MoreCommand
        {
            get
            {
                // Each read of the property builds a new command object around the current
                // instance.
                return new RelayCommand((o) =>
                {
                    PopupContextMenu();
                });
            }
        }

        /// <summary>
        /// Gets the update command
        /// </summary>
        public RelayCommand UpdateCommand
        {
            get
            {
                // The async lambda awaits UpdateAsync, so the command returns to the caller at the
                // first await.
                return new RelayCommand(async (o) =>
                {
                    await this.UpdateAsync();
                });
            }
        }

        /// <summary>
        /// Gets the download command.
        /// </summary>
        public RelayCommand DownloadCommand
        {
            get
            {
                return new RelayCommand(async (o) =>
                {
                    await this.DownloadAsync(false);
                });
            }
        }

        /// <summary>
        /// Gets the open command.
        /// </summary>
        public RelayCommand OpenCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    OpenDownloadFolder();
                });
            }
        }

        /// <summary>
        /// Gets the release info command.
        /// </summary>
        public RelayCommand ViewReleaseInfoCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    ViewReleaseInfo();
                });
            }
        }
        #endregion Commands

        #region Context Menu
        /// <summary>
        /// Gets a value indicating whether whether the context menu is opened.
        /// </summary>
        public bool IsMenuOpen
        {
            get
            {
                return isMenuOpen;
            }
            set
            {
                if (isMenuOpen != value)
                {
                    isMenuOpen = value;
                    OnPropertyChanged(nameof(IsMenuOpen));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether whether the more button is enabled.
        /// </summary>
        public bool IsEnableBtnMore
        {
            get
            {
                return IsNeedEnableBtnMore();
            }
        }

        /// <summary>
        /// Gets the context menus
        /// </summary>
        public ObservableCollection<ContextMenuItem> ContextMenus { get; }

        /// <summary>
        /// Gets the version status of product.
        /// </summary>
        public VersionStatus VersionStatus
        {
            get
            {
                return product.VersionStatus;
            }
        }

        private void PopupContextMenu()
        {
            // The menu is rebuilt from the current state on every open. Update and Cancel are
            // mutually exclusive because both branch on IsDownloading.
            ContextMenus.Clear();
            AppendUpdateMenuItem();
            AppendDownloadMenuItem();
            AppendCancelMenuItem();
            AppendOpenDownloadMenuItem();
            AppendViewReleaseInfoMenuItem();

            // Opens the menu only after its items are filled. Most actions close it again by
            // setting IsMenuOpen to false.
            IsMenuOpen = true;
        }
        #endregion Context Menu

        #region Public Methods
        /// <summary>
        /// Update the original product (installed).
        /// </summary>
        /// <returns></returns>
        public async Task UpdateAsync()
        {
            // While a download runs, the main action cancels it instead of updating.
            if (IsDownloading)
            {
                Cancel();
                return;
            }

            UpdateProduct updateProduct = null;

            // Only an UpdateProduct carries the installed product id needed as the upgrade source.
            // Any other product type is ignored.
            if (this.Product is UpdateProduct product)
            {
                updateProduct = product;
            }
            else
            {
                return;
            }

            var fromProductId = updateProduct.InstalledProductId;
            var toProductId = this.ProductId;

            // Both ids must be present. For example, a package that failed to resolve gives a null
            // ProductId and stops here.
            if (string.IsNullOrWhiteSpace(fromProductId) ||
                string.IsNullOrWhiteSpace(toProductId))
            {
                return;
            }

            // Self-upgrade waits for running downloads. The warning names the first downloading
            // task and the method returns without installing.
            if (IsSelfUpgrade)
            {
                var task = this.DownloadManager.Tasks.FirstOrDefault(t => t.IsDownloading);

                if (task != null)
                {
                    var message = string.Format(Resource.UpdatesViewUpgradeDownloadingWarningMsg, task.DisplayName);
                    ModernMessageBox.ShowInfomation(Resource.ModernMessageBoxPleaseWaitCaption, message);
                    return;
                }

                // This path returns right after the self-upgrade, without the action record or UI
                // reset done below.
                await this.InstallManager.SelfUpgradeAsync(fromProductId, toProductId);

                return;
            }

            // Refuses an upgrade to a package whose definition version is newer than this client
            // supports. The check shows its own warning.
            if (!CheckIsPackageDefRevCompatible())
            {
                return;
            }

            if (this.Package == null)
            {
                return;
            }

            var fromUpgradeCode = this.PackageProvider.GetPackage(fromProductId).GetProductUpgradeCode(this.PackageProvider);
            var toUpgradeCode = this.PackageProvider.GetPackage(toProductId).GetProductUpgradeCode(this.PackageProvider);

            // When both packages share an upgrade code, the source id is passed as empty. When the
            // codes differ, both ids are passed.
            if (fromUpgradeCode.Equals(toUpgradeCode, StringComparison.OrdinalIgnoreCase))
            {
                await InstallManager.InstallUpgradeAsync(string.Empty, toProductId);
            }
            else
            {
                await InstallManager.InstallUpgradeAsync(fromProductId, toProductId);
            }

            // The update is recorded only for a logged-in user. Failures there are logged and do
            // not undo the install.
            if (this.LogonService.LoginUser != null)
            {
                await AddActionRecordIntoServerAsync(toProductId, this.LogonService.LoginUser.UserId, RecordAction.Update);
            }

            // The reset and refresh run through the dispatcher, so the bound properties change on
            // the UI thread.
            Dispatcher.Invoke(() =>
            {
                this.IsUpdating = false;
                this.Refresh();
            });

            IsMenuOpen = false;
        }

        /// <summary>
        /// Start downloading the product ,if isBackground is true that will continue the uncompleted download task.
        /// </summary>
        /// <param name="isBackground"></param>
        ///  <returns></returns>
        public async Task<IDownloadTask> DownloadAsync(bool isBackground)
        {
            // The same compatibility gate as UpdateAsync. It runs before the login prompt so an
            // unusable package never asks for credentials.
            if (!CheckIsPackageDefRevCompatible())
            {
                return null;
            }

            IDownloadTask downloadTask = null;

            if (!LogonService.IsLogin)
            {
                // A declined or failed login ends the method with null.
                if (!await LogonService.Login())
                {
                    return downloadTask;
                }
            }

            // Background resumes skip the duplicate and disk-space checks. Interactive downloads
            // must pass them.
            if (isBackground || CheckBeforeDownloadStart())
            {
                // Built from the package field, which Initialize has already filled through
                // LoadIcon.
                downloadTask = DownloadTaskFactory.CreateDownloadTask(package, this.serviceProvider);

                downloadTask.IsBackground = isBackground;

                downloadTask.DownloadCompleted += OnDownloadTaskCompleted;

                downloadTask.DownloadProgressChanged += OnDownloadTaskProgressChanged;

                // Set before the task starts, so the button switches to Cancel immediately. Each
                // catch below sets it back.
                IsDownloading = true;

                IsMenuOpen = false;

                try
                {
                    await DownloadManager.StartTask(downloadTask);
                }
                catch (UnauthorizedAccessException ex)
                {
                    IsDownloading = false;
                    LogService.Error(nameof(DownloadAsync), ex.Message);
                    ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption, ex.Message);
                    return null;
                }
                catch (Exception ex)
                {
                    IsDownloading = false;
                    LogService.Error(nameof(DownloadAsync), ex.Message);
                    ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption, Resource.DownloadFailedErrMsg);
                    return null;
                }

                // Recorded only after StartTask returns without throwing. The user id may be null
                // here, unlike the update record.
                await AddActionRecordIntoServerAsync(package.GetPackageId(), this.LogonService?.LoginUser?.UserId, RecordAction.Download);
            }

            return downloadTask;
        }

        /// <summary>
        /// Cancel the downloading or update.
        /// </summary>
        public void Cancel()
        {
            if (!IsDownloading)
            {
                return;
            }

            // The task is found by comparing its package id with ProductId, ignoring case.
            var task = this.DownloadManager.Tasks.FirstOrDefault(i => string.Equals(i.Package.GetPackageId(), ProductId, StringComparison.OrdinalIgnoreCase));

            // A task that is missing or already completed has nothing to cancel.
            if (task == null || task.IsCompleted)
            {
                return;
            }

            // Cancellation runs on the thread pool so the UI thread does not wait for it.
            // IsDownloading is left for the task's completion handler to reset.
            Task.Run(task.Cancel);

            IsMenuOpen = false;
        }

        /// <summary>
        /// View release notes functionality
        /// </summary>
        public void ViewReleaseInfo()
        {
            try
            {
                ReleaseNotesProvider.OpenReleaseNotesFile(ReleaseNotesFilePath);
                // The menu is closed only when opening succeeds. A failure is logged and the menu
                // stays open.
                IsMenuOpen = false;
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(ViewReleaseInfo), ex.Message);
            }
        }

        /// <summary>
        /// Open the download folder.
        /// </summary>
        public void OpenDownloadFolder()
        {
            var downloadDirectoryPath = this.DownloadManager.GetDownloadDirectoryPath(package);
            var workingDirectory = new DirectoryInfo(downloadDirectoryPath);

            // Nothing is opened when the folder does not exist. The menu closes either way.
            if (workingDirectory.Exists)
            {
                Task.Run(() => WindowsOperation.OpenAndSelectFolder(workingDirectory.FullName));
            }

            IsMenuOpen = false;
        }
        #endregion Public Methods

        private void AppendUpdateMenuItem()
        {
            if (IsDownloading)
            {
                return;
            }

            var item = new ContextMenuItem()
            {
                Name = UpdateContextMenuNames.UpdateMenu,
                DisplayName = Resource.UpdatesViewUpdateButtonCaption,
                Command = this.UpdateCommand,
                IsEnabled = this.IsMainActionEnabled
            };

            this.ContextMenus.Add(item);
        }

        private void AppendDownloadMenuItem()
        {
            if (isDownloading)
            {
                return;
            }

            // The item is hidden when the manifest forbids downloads, or when the product is
            // already downloading or downloaded.
            if (!CanDownload || !IsDownloadNeeded())
            {
                return;
            }

            // The item is also hidden while the install manager is executing this same package.
            if (string.Equals(InstallManager.ExecutingProductId, this.Package?.GetPackageId(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var item = new ContextMenuItem()
            {
                Name = UpdateContextMenuNames.DownloadMenu,
                DisplayName = Resource.DownloadMenuCaption,
                Command = DownloadCommand,
                IsEnabled = IsDownloadNeeded()
            };

            this.ContextMenus.Add(item);
        }

        private void AppendCancelMenuItem()
        {
            if (!IsDownloading)
            {
                return;
            }

            var item = new ContextMenuItem()
            {
                Name = UpdateContextMenuNames.CancelMenu,
                DisplayName = Resource.CancelButtonCaption,
                Command = new RelayCommand((o) =>
                {
                    Cancel();
                }),
                IsEnabled = IsDownloading
            };

            ContextMenus.Add(item);
        }

        private void AppendOpenDownloadMenuItem()
        {
            // Offered only once the download manager reports the product as downloaded.
            if (DownloadManager.IsProductDownloaded(this.Product) == false)
            {
                return;
            }

            var item = new ContextMenuItem()
            {
                Name = UpdateContextMenuNames.OpenFolderMenu,
                DisplayName = Resource.OpenFolderButtonMenuCaption,
                Command = new RelayCommand((o) =>
                {
                    OpenDownloadFolder();
                }),
                IsEnabled = true
            };

            ContextMenus.Add(item);
        }

        private void AppendViewReleaseInfoMenuItem()
        {
            // Without a release notes path there is nothing to open, so no item is added.
            if (string.IsNullOrWhiteSpace(ReleaseNotesFilePath))
            {
                return;
            }

            var item = new ContextMenuItem()
            {
                Name = UpdateContextMenuNames.ViewReleaseInfoMenu,
                DisplayName = Resource.ViewReleaseInfoMenuCaption,
                Command = new RelayCommand((o) =>
                {
                    ViewReleaseInfo();
                }),
                IsEnabled = true
            };

            ContextMenus.Add(item);
        }

        #region Private Methods
        private bool IsNeedEnableBtnMore()
        {
            if (!string.IsNullOrWhiteSpace(ReleaseNotesFilePath))
            {
                return true;
            }

            if (CanDownload && IsDownloadNeeded())
            {
                return true;
            }

            if (DownloadManager.IsProductDownloaded(this.Product))
            {
                return true;
            }

            return true;
        }

        private bool CheckBeforeDownloadStart()
        {
            // An already running or finished download is not started again.
            if (!IsDownloadNeeded())
            {
                return false;
            }

            if (Settings.IsAlertSpaceNotEnough)
            {
                // With the alert setting on and space below the minimum, the user is asked Yes/No.
                // Only No stops the download, while Yes continues despite low space.
                if (!IsEnoughDiskSpaceSize() && ModernMessageBox.ShowWarning(Resource.ApplicationLowDiskSpaceMsgCaption, GetNotEnoughDiskSpaceMsg(), MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsDownloadNeeded()
        {
            // Needed only when the product is neither being downloaded nor already downloaded.
            return !this.DownloadManager.IsProductDownloading(product) &&
                   !this.DownloadManager.IsProductDownloaded(product);
        }

        private bool CheckIsPackageDefRevCompatible()
        {
            Version maxSupportVersion = new Version(PackageDefVerRequirement.MaxSupportPackageDefVer);
            Version packageDefVersion = new Version(Package.GetPackageDefVer());
            // Both versions pass through Coerce before the comparison. For example, a maximum of
            // 2.1 against a package of 2.3 fails and shows the update-client warning.
            var result = maxSupportVersion.Coerce() >= packageDefVersion.Coerce();

            if (!result)
            {
                ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption, Resource.NeedUpdateEvlaRiaMsg);
            }

            return result;
        }

        private bool IsEnoughDiskSpaceSize()
        {
            // A strict greater-than is used. For example, free space of 10 against a minimum of 10
            // counts as not enough and triggers the prompt.
            return WindowsOperation.GetDriveTotalFreeSpaceGBSize(Path.GetPathRoot(Settings.DownloadLocation)) > Settings.MinSpaceRequirement;
        }

        private string GetNotEnoughDiskSpaceMsg()
        {
            var freeSpace = WindowsOperation.GetDriveTotalFreeSpaceGBSize(Path.GetPathRoot(Settings.DownloadLocation));

            return string.Format(Resource.ApplicationMsgNotEnoughSpace, freeSpace, Settings.MinSpaceRequirement);
        }
        #endregion Private Methods

        #region Events
        private void OnDownloadTaskProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Events from senders that are not download tasks are ignored.
            if (!(sender is IDownloadTask task))
            {
                return;
            }

            DownloadProgress = task.Progress;
            DownloadSpeed = task.Speed.GetDisplaySpeedText();
            // The remaining time is rendered as hours, minutes and seconds. For example, 1 hour 5
            // minutes 9 seconds becomes "01:05:09" inside the localized caption.
            EstimatedRemainingTime = string.Format(Resource.DownloadEstimatedRemainingTimeCaption, task.EstimatedRemainingTime.ToString(@"hh\:mm\:ss"));
        }

        private void OnDownloadTaskCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The handler requires the concrete DownloadTask type, which exposes IsSuccess.
            if (!(sender is DownloadTask task))
            {
                return;
            }

            if (task.IsSuccess)
            {
                // On success, progress first jumps to 100 and then drops to 0 a few lines later,
                // raising two notifications.
                DownloadProgress = PROGRESS_COMPLETE;
            }

            // Clearing the flag restores the Update caption and re-enables the menu's
            // download-related items.
            IsDownloading = false;

            DownloadSpeed = string.Empty;

            EstimatedRemainingTime = string.Empty;

            DownloadProgress = 0;
        }

        private void OnInstallManagerBeforeExecution(object sender, EventArgs e)
        {
            isInstallExecutorRunning = true;

            OnPropertyChanged(nameof(IsMainActionEnabled));
        }

        private void OnInstallManagerAfterExecution(object sender, EventArgs e)
        {
            isInstallExecutorRunning = false;

            OnPropertyChanged(nameof(IsMainActionEnabled));
        }

        /// <summary>
        /// Catches and logs every failure, so an unreachable web service never fails an update or
        /// download that has already succeeded.
        /// </summary>
        private async Task AddActionRecordIntoServerAsync(string productId, Guid? userId, RecordAction action)
        {
            try
            {
                await WebService.AddRecordAsync(productId, userId, action);
            }
            catch (Exception ex)
            {
                LogService.Error($"{nameof(UpdateItem)}.{nameof(AddActionRecordIntoServerAsync)}", ex.Message ?? string.Empty);
            }
        }
        #endregion Events

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            // Detaches shared manager events, and those of this package's running download task,
            // so the long-lived managers do not keep this item alive.
            this.UnSubscribeEvents();

            var task = this.DownloadManager.GetDownloadTask(this.package?.GetPackageId());
            if (task != null)
            {
                task.DownloadCompleted -= OnDownloadTaskCompleted;
                task.DownloadProgressChanged -= OnDownloadTaskProgressChanged;
            }
        }

        private void UnSubscribeEvents()
        {
            // Mirrors SubscribeEvents handler for handler. It is called both before subscribing
            // and from Clear.
            InstallManager.BeforeInstall -= OnInstallManagerBeforeExecution;

            InstallManager.AfterInstall -= OnInstallManagerAfterExecution;

            InstallManager.BeforeUnInstall -= OnInstallManagerBeforeExecution;

            InstallManager.AfterUnInstall -= OnInstallManagerAfterExecution;

            DownloadManager.DownloadingTasksChanged -= DownloadManager_DownloadingTasksChanged;
        }
    }
}
