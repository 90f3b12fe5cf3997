/*
 * Models one product card in the hub: it works out the main button's caption and enabled state
 * from install and download state, runs the chosen action (cancel, launch, download, open folder
 * or install), and builds the "more" context menu when asked. The package is looked up lazily from
 * the product id and cached, and the manifest, name, version and upgrade code all come from it.
 * The constructor calls Initialize, which loads the icon, attaches to any download already running
 * for this package, subscribes to install manager, settings and download manager events, and then
 * samples whether an installer is busy. Download task events update progress, speed and remaining
 * time. Clear detaches the manager and settings subscriptions when the card is discarded.
 */
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Web;
using PelreLin.EvlaRia.Web.Model;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using WPF.Extension.Library.Controls;
using WPF.Extension.Library.Presentation;
using System.IO.Compression;

namespace PelreLin.EvlaRia.Hub
{
    public class ApplicationItem : ViewModelBase, EvlaRia.Utility.Interface.ICleanup
    {
        /// <summary>
        /// Written to DownloadProgress when a finished task reports success, just before the
        /// completion handler resets progress to 0.
        /// </summary>
        private readonly int PROGRESS_COMPLETED = 100;

        /// <summary>
        /// Non-null from construction on, because the constructor throws ArgumentNullException for
        /// null.
        /// </summary>
        private readonly IProduct product;
        /// <summary>
        /// Set from InstallManager.IsExecutorRunning in Initialize, then set true by the
        /// before-install and before-uninstall events and false by the after events. Only
        /// IsMainActionEnabled reads it.
        /// </summary>
        private bool isInstallExecutorRunning;
        private bool isDownloading;

        /// <summary>
        /// Filled on the first non-null lookup by the Package getter. A null result is not stored,
        /// so the provider is asked again on the next read.
        /// </summary>
        private IPackage package;
        private int downloadProgress;
        private string downloadSpeed;
        private string estimatedRemainingTime;
        /// <summary>
        /// Null means not computed yet. IsPatch fills it on first use and returns the stored value
        /// from then on.
        /// </summary>
        private bool? isPatch;
        private bool isMenuOpen;

        /// <summary>
        /// Initialize reads Package, DownloadManager and InstallManager, so those must already be
        /// usable when the constructor runs.
        /// </summary>
        public ApplicationItem(IProduct product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            this.product = product;
            this.ContextMenus = new ObservableCollection<ContextMenuItem>();
            this.Initialize();
        }

        /// <summary>
        /// Checks run in the same priority order as MainActionAsync, so the caption names the
        /// action a click will run: Cancel while downloading, then Launch, then Install when no
        /// product with this upgrade code is installed.
        /// </summary>
        public string MainActionCaption
        {
            get
            {
                if (this.IsDownloading)
                {
                    return Resource.CancelButtonCaption;
                }

                if (this.IsProductInstalled && this.IsCanLaunch())
                {
                    return Resource.LaunchButtonCaption;
                }

                if (!this.IsUpgradeCodeInstalled)
                {
                    return Resource.InstallButtonCaption;
                }

                // From here on, a package with the upgrade code installed shows Download until its
                // files are local (Install, as the main action does, when it cannot be downloaded),
                // and Open Folder after that.
                if (!this.DownloadManager.IsProductDownloaded(this.Product))
                {
                    // Example: the upgrade code is installed, the files are not downloaded and the
                    // manifest has SupportDownload false, so the caption is Install.
                    // MainActionAsync then falls through to InstallAsync.
                    return this.CanDownload ? Resource.DownloadMenuCaption : Resource.InstallButtonCaption;
                }

                return Resource.OpenFolderButtonMenuCaption;
            }
        }

        /// <summary>
        /// Launch and Cancel states are always enabled. The action is disabled when the upgrade
        /// code is not installed and an installer is running, or when the package is not downloaded
        /// and the install manager is executing this same package id. All other states are enabled.
        /// </summary>
        public bool IsMainActionEnabled
        {
            get
            {
                if (this.IsProductInstalled && this.IsCanLaunch())
                {
                    return true;
                }

                if (this.IsDownloading)
                {
                    return true;
                }

                if (!this.IsUpgradeCodeInstalled && this.isInstallExecutorRunning)
                {
                    return false;
                }

                // Because of short-circuiting, IsPatch is only evaluated when the upgrade code is
                // not installed, which is also when its lazy lookup first runs.
                if (this.IsUpgradeCodeInstalled || this.IsPatch)
                {
                    if (!this.DownloadManager.IsProductDownloaded(this.Product))
                    {
                        if (string.Equals(this.InstallManager.ExecutingProductId, this.Package?.GetPackageId(), StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }
                    }

                    return true;
                }

                return true;
            }
        }

        private bool IsPatch
        {
            get
            {
                if (this.isPatch == null)
                {
                    this.isPatch = this.Package.IsProductPatch(this.PackageProvider);
                }

                return this.isPatch.Value;
            }
        }

        /// <summary>
        /// Rebuilt on every read from the product name, the selected culture name and the display
        /// version. A blank result keeps the View Release Info menu item out of the menu.
        /// </summary>
        private string ReleaseNotesFilePath
        {
            get
            {
                return this.ReleaseNotesProvider.GetReleaseNotesFilePath(this.product?.Name, Settings.SelectedCulture.Name, this.Version);
            }
        }

        /// <summary>
        /// Null when there is no package.
        /// </summary>
        private string ProductUpgradeCode
        {
            get
            {
                return this.Package?.GetProductUpgradeCode(this.PackageProvider);
            }
        }

        /// <summary>
        /// Matches installed products by upgrade code rather than by ProductId. That is why
        /// InstallUpgradeReminderAsync still compares the installed version with the package
        /// version after this returns true.
        /// </summary>
        public bool IsUpgradeCodeInstalled
        {
            get
            {
                return this.ProductManager.IsProductUpgradeCodeInstalled(this.ProductUpgradeCode);
            }
        }

        /// <summary>
        /// Checks the exact package id. Launch also requires IsCanLaunch.
        /// </summary>
        public bool IsProductInstalled
        {
            get
            {
                return this.ProductManager.IsProductInstalledExist(this.ProductId);
            }
        }

        public IProduct Product
        {
            get
            {
                return this.product;
            }
        }

        public IPackageManifest Manifest
        {
            get
            {
                return this.Package?.Manifest;
            }
        }

        public BitmapImage Icon
        {
            get;
            private set;
        }

        public string ProductId
        {
            get
            {
                return this.Package?.GetPackageId();
            }
        }

        public string Name
        {
            get
            {
                return this.Manifest?.Metadata?.GetNameByCulture(Settings.SelectedCulture.Name);
            }
        }

        public string Description
        {
            get
            {
                return this.Manifest?.Metadata?.GetDescriptionByCulture(Settings.SelectedCulture.Name);
            }
        }

        /// <summary>
        /// The date string is parsed with the current culture and formatted with the "Y" year-month
        /// pattern. A null or unparseable value gives an empty string.
        /// </summary>
        public string ReleaseDate
        {
            get
            {
                if (DateTime.TryParse(this.product?.ReleaseDate, out DateTime result))
                {
                    return result.ToString("Y");
                }

                return string.Empty;
            }
        }

        public bool IsBeta
        {
            get
            {
                return this.product.VersionStatus == VersionStatus.Beta;
            }
        }

        public string Version
        {
            get
            {
                return this.Package?.GetDisplayVersion();
            }
        }

        /// <summary>
        /// The setter raises change notifications for the caption, the enabled state and
        /// IsEnableBtnMore as well, because all three depend on this flag. Nothing is raised when
        /// the value is unchanged.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return this.isDownloading;
            }
            set
            {
                if (this.isDownloading != value)
                {
                    this.isDownloading = value;
                    this.OnPropertyChanged(nameof(this.IsDownloading));
                    this.OnPropertyChanged(nameof(this.MainActionCaption));
                    this.OnPropertyChanged(nameof(this.IsMainActionEnabled));
                    this.OnPropertyChanged(nameof(this.IsEnableBtnMore));
                }
            }
        }

        /// <summary>
        /// Resolves the package once through PackageProvider, using the id from
        /// product.GetProductId, and returns the cached instance after that.
        /// </summary>
        public IPackage Package
        {
            get
            {
                if (this.package != null)
                {
                    return this.package;
                }

                if (this.product == null)
                {
                    return null;
                }

                string productId = this.product.GetProductId();
                this.package = this.PackageProvider.GetPackage(productId);
                return this.package;
            }
        }

        /// <summary>
        /// Looks for the execute file name directly under Settings.DownloadLocation. An empty or
        /// null name gives false without touching the disk.
        /// </summary>
        public bool IsFileExists
        {
            get
            {
                if (string.IsNullOrEmpty(this.Manifest.InstallInfo.InstallFile.ExecuteFileName))
                {
                    return false;
                }

                return File.Exists(Path.Combine(Settings.DownloadLocation, this.Manifest.InstallInfo.InstallFile.ExecuteFileName));
            }
        }

        /// <summary>
        /// False when there is no manifest.
        /// </summary>
        public bool IsUseShell
        {
            get
            {
                if (this.Manifest == null)
                {
                    return false;
                }

                return this.Manifest.Metadata.UseShell;
            }
        }

        /// <summary>
        /// False when there is no manifest. MainActionCaption, MainActionAsync and
        /// AppendDownloadMenuItem all gate downloading on this.
        /// </summary>
        public bool CanDownload
        {
            get
            {
                if (this.Manifest == null)
                {
                    return false;
                }

                return this.Manifest.Metadata.SupportDownload;
            }
        }

        /// <summary>
        /// A notification is raised only when the value actually changes.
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

        public string DownloadSpeed
        {
            get
            {
                return this.downloadSpeed;
            }
            set
            {
                // The comparison ignores case, so a new value that differs only in letter case is
                // neither stored nor announced.
                if (!string.Equals(this.downloadSpeed, value, StringComparison.OrdinalIgnoreCase))
                {
                    this.downloadSpeed = value;
                    this.OnPropertyChanged(nameof(this.DownloadSpeed));
                }
            }
        }

        public string EstimatedRemainingTime
        {
            get
            {
                return this.estimatedRemainingTime;
            }
            set
            {
                if (!string.Equals(this.estimatedRemainingTime, value, StringComparison.OrdinalIgnoreCase))
                {
                    this.estimatedRemainingTime = value;
                    this.OnPropertyChanged(nameof(this.EstimatedRemainingTime));
                }
            }
        }

        /// <summary>
        /// Re-raises the display properties so bindings read install and download state again.
        /// </summary>
        public override void Refresh()
        {
            this.RefreshUI();
        }

        /// <summary>
        /// Name, Description and ReleaseNotesFilePath depend on Settings.SelectedCulture, so they
        /// are re-raised after a language change.
        /// </summary>
        protected override void NotifyLocalizationUpdate()
        {
            base.NotifyLocalizationUpdate();

            this.RefreshUI();
        }

        /// <summary>
        /// The icon and the download task both depend on Package. Events are subscribed after the
        /// current download state has been copied in, and the executor flag is sampled last.
        /// </summary>
        private void Initialize()
        {
            this.LoadIcon();
            this.LoadDownloadTask();
            this.SubscribeEvents();

            this.isInstallExecutorRunning = this.InstallManager.IsExecutorRunning();
        }

        /// <summary>
        /// Icon stays null when no package resolves. The image name comes from the manifest
        /// metadata.
        /// </summary>
        private void LoadIcon()
        {
            if (this.Package == null)
            {
                return;
            }

            string iconFileName = this.Manifest.Metadata.ComponentImage;
            this.Icon = this.Package.GetImage(iconFileName);
        }

        /// <summary>
        /// Attaches to a download that DownloadManager already holds for this package id, for
        /// example one started before this item was created or one added later through
        /// DownloadingTasksChanged. Progress is copied only while the task is still downloading.
        /// </summary>
        private void LoadDownloadTask()
        {
            if (this.Package == null)
            {
                return;
            }

            var task = this.DownloadManager.GetDownloadTask(this.Package.GetPackageId());
            if (task == null)
            {
                return;
            }

            task.DownloadCompleted += this.OnDownloadTaskCompleted;
            task.DownloadProgressChanged += this.OnDownloadTaskProgressChanged;

            this.IsDownloading = task.IsDownloading;
            if (this.IsDownloading)
            {
                this.DownloadProgress = task.Progress;
            }
        }

        /// <summary>
        /// These handlers put this item into the shared managers' and Settings' event lists. Clear
        /// removes them again.
        /// </summary>
        private void SubscribeEvents()
        {
            this.InstallManager.BeforeInstall += this.OnInstallManagerBeforeExecution;
            this.InstallManager.AfterInstall += this.OnInstallManagerAfterExecution;
            this.InstallManager.BeforeUnInstall += this.OnInstallManagerBeforeExecution;
            this.InstallManager.AfterUnInstall += this.OnInstallManagerAfterExecution;
            Settings.DownloadLocationChanged += this.OnSettingsDownloadLocationChanged;
            this.DownloadManager.DownloadingTasksChanged += this.DownloadManager_DownloadingTasksChanged;
            this.DownloadManager.InstallationFileDeleted += this.DownloadManagerInstallationFileDeleted;
        }

        /// <summary>
        /// Raises change notifications for every computed property a binding can show, because none
        /// of them store their own value.
        /// </summary>
        private void RefreshUI()
        {
            this.OnPropertyChanged(nameof(this.IsUpgradeCodeInstalled));
            this.OnPropertyChanged(nameof(this.MainActionCaption));
            this.OnPropertyChanged(nameof(this.IsMainActionEnabled));
            this.OnPropertyChanged(nameof(this.Icon));
            this.OnPropertyChanged(nameof(this.Name));
            this.OnPropertyChanged(nameof(this.Description));
            this.OnPropertyChanged(nameof(this.ReleaseDate));
            this.OnPropertyChanged(nameof(this.Version));
            this.OnPropertyChanged(nameof(this.IsEnableBtnMore));
            this.OnPropertyChanged(nameof(this.ReleaseNotesFilePath));
        }
        /// <summary>
        /// Each read builds a new RelayCommand, so a binding holds whichever instance it read.
        /// </summary>
        public RelayCommand MoreCommand
        {
            get
            {
                // The menu is rebuilt from the current state each time it opens.
                return new RelayCommand((o) => { this.PopupContextMenu(); });
            }
        }

        public RelayCommand MainActionCommand
        {
            get
            {
                return new RelayCommand(async (o) =>
                {
                    await this.MainActionAsync();
                });
            }
        }


        public RelayCommand InstallCommand
        {
            get
            {
                return new RelayCommand(async (o) =>
                {
                    await this.InstallAsync();
                });
            }
        }

        public RelayCommand LaunchAppCommand
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    this.LaunchApp();
                });
            }
        }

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

        public RelayCommand OpenCommand
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    this.OpenDownloadFolder();
                });
            }
        }

        public RelayCommand ViewReleaseInfoCommand
        {
            get
            {
                return new RelayCommand((o) =>
                {
                    this.ViewReleaseInfo();
                });
            }
        }

        public bool IsMenuOpen
        {
            get
            {
                return this.isMenuOpen;
            }
            set
            {
                if (this.isMenuOpen != value)
                {
                    this.isMenuOpen = value;
                    this.OnPropertyChanged(nameof(this.IsMenuOpen));
                }
            }
        }

        public bool IsEnableBtnMore
        {
            get
            {
                return this.IsNeedEnableBtnMore();
            }
        }

        private bool IsNeedEnableBtnMore()
        {
            if (!string.IsNullOrWhiteSpace(this.ReleaseNotesFilePath))
            {
                return true;
            }

            if (this.CanDownload && this.IsDownloadNeeded())
            {
                return true;
            }

            if (this.DownloadManager.IsProductDownloaded(this.Product))
            {
                return true;
            }

            return true;
        }

        /// <summary>
        /// The same collection instance is cleared and refilled by PopupContextMenu, so the binding
        /// to it stays attached.
        /// </summary>
        public ObservableCollection<ContextMenuItem> ContextMenus { get; }

        /// <summary>
        /// The order of the Append calls fixes the order of the menu. Each Append method decides
        /// for itself whether its item applies.
        /// </summary>
        private void PopupContextMenu()
        {
            this.ContextMenus.Clear();

            this.AppendInstallMenuItem();
            this.AppendLaunchMenuItem();
            this.AppendDownloadMenuItem();
            this.AppendCancelMenuItem();
            this.AppendOpenDownloadMenuItem();
            this.AppendViewReleaseInfoMenuItem();

            this.IsMenuOpen = true;
        }

        /// <summary>
        /// Branches in the same order as MainActionCaption. Example: upgrade code installed,
        /// CanDownload true, and the package neither downloaded nor downloading gives a foreground
        /// download. Once the files are downloaded, the same click opens the folder. Any state that
        /// matches no branch installs.
        /// </summary>
        public async Task MainActionAsync()
        {
            if (this.IsDownloading)
            {
                this.Cancel();
                return;
            }

            if (this.IsProductInstalled && this.IsCanLaunch())
            {
                this.LaunchApp();
                return;
            }

            if (this.IsUpgradeCodeInstalled && this.CanDownload && this.IsDownloadNeeded())
            {
                await this.DownloadAsync(false);
                return;
            }

            // The download branch above needs IsDownloadNeeded. A package that is already
            // downloaded fails that check and reaches this branch.
            if (this.IsUpgradeCodeInstalled && this.DownloadManager.IsProductDownloaded(this.Product))
            {
                this.OpenDownloadFolder();
                return;
            }

            await this.InstallAsync();
        }

        /// <summary>
        /// Without a network, installing goes ahead only when the downloaded files support an
        /// offline install. After a successful install, the action is recorded for a logged-in user
        /// and the card refreshes. Exceptions are logged and not rethrown.
        /// </summary>
        public async Task InstallAsync()
        {
            try
            {
                if (!HubEnv.IsNetworkConnected)
                {
                    if (!this.InstallManager.IsDownloadedFilesSupportInstall(this.product.GetProductId()))
                    {
                        ModernMessageBox.ShowWarning(Resource.InformationCaption,
                        Resource.NoInternetWarningMsg,
                        MessageBoxButton.OK, null);

                        return;
                    }
                }

                // This early return, like the others inside the try block, skips the IsMenuOpen
                // reset at the end, so the menu keeps its state.
                if (this.Manifest == null)
                {
                    return;
                }

                if (!CheckIsPackageDefRevCompatible())
                {
                    return;
                }

                string packageId = this.Package.GetPackageId();
                await this.InstallManager.InstallAsync(packageId);

                if (this.LogonService.LoginUser != null)
                {
                    await this.AddActionRecordIntoServerAsync(packageId, this.LogonService.LoginUser.UserId, RecordAction.Install);
                }

                this.Refresh();
            }
            catch (Exception ex)
            {
                LogService.Error("Hub.Install", ex.Message);
            }

            // Reached after a completed install or a logged failure, and closes the menu in both
            // cases.
            this.IsMenuOpen = false;
        }

        /// <summary>
        /// The executable path is the product's install location joined with the startup file name
        /// from the core component's manifest. A missing startup entry is only logged. A missing
        /// location or file warns the user and resynchronizes the installed products.
        /// </summary>
        public void LaunchApp()
        {
            IPackageInstallStartup startup = this.GetProductStartup();
            if (startup == null)
            {
                LogService.Error("Hub.LaunchApp", "Failed to launch, " + this.Name + " file name is NULL.");
                return;
            }

            string productInstallLocation = this.GetProductInstallLocation();
            if (string.IsNullOrWhiteSpace(productInstallLocation))
            {
                this.HandleLaunchAppError();
                return;
            }

            string execPath = Path.Combine(productInstallLocation, startup.FileName);
            if (!File.Exists(execPath))
            {
                this.HandleLaunchAppError();
                return;
            }

            // When the hub runs elevated, WindowsOperation.LaunchApplication is tried first. If it
            // returns false, the code falls through to a plain Process start.
            if (Utility.WindowsOperation.IsRunAsAdmin())
            {
                if (Utility.WindowsOperation.LaunchApplication(execPath, startup.Argument))
                {
                    return;
                }
            }

            // The working directory is the executable's own folder. Example: install location
            // C:\Apps\X with FileName bin\x.exe gives the working directory C:\Apps\X\bin.
            string executeLocation = new DirectoryInfo(execPath).Parent.FullName;
            // Disposing the Process object after Start releases only its handle. The launched
            // program keeps running.
            using (var launch = new Process())
            {
                launch.StartInfo.FileName = execPath;
                launch.StartInfo.Arguments = string.IsNullOrWhiteSpace(startup.Argument) ? string.Empty : startup.Argument;
                launch.StartInfo.WorkingDirectory = executeLocation;
                launch.Start();
            }
        }

        /// <summary>
        /// Checks the network, then package definition compatibility, then login, prompting for it
        /// when needed. A background download skips CheckBeforeDownloadStart. The method returns
        /// null when the download is blocked or fails to start, and the started task otherwise.
        /// </summary>
        public async Task<IDownloadTask> DownloadAsync(bool isBackground)
        {
            if (!HubEnv.IsNetworkConnected)
            {
                ModernMessageBox.ShowWarning(Resource.InformationCaption,
                    Resource.NoInternetWarningMsg,
                    MessageBoxButton.OK, null);

                return null;
            }

            if (!CheckIsPackageDefRevCompatible())
            {
                return null;
            }

            IDownloadTask downloadTask = null;
            if (!this.LogonService.IsLogin)
            {
                if (!await this.LogonService.Login())
                {
                    return downloadTask;
                }
            }

            if (isBackground || this.CheckBeforeDownloadStart())
            {
                // Handlers are attached before StartTask so the item receives every progress and
                // completion event. IsDownloading is set before the await so the card shows Cancel
                // while the task runs.
                downloadTask = DownloadTaskFactory.CreateDownloadTask(this.package, this.serviceProvider);
                downloadTask.IsBackground = isBackground;
                downloadTask.DownloadCompleted += this.OnDownloadTaskCompleted;
                downloadTask.DownloadProgressChanged += this.OnDownloadTaskProgressChanged;

                this.IsMenuOpen = false;
                this.IsDownloading = true;

                try
                {
                    // The code reads downloadTask.IsSuccess after this await.
                    await this.DownloadManager.StartTask(downloadTask);
                }
                catch (UnauthorizedAccessException ex)
                {
                    this.IsDownloading = false;
                    LogService.Error("DownloadAsync", ex.Message);
                    ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption,
                        ex.Message,
                        MessageBoxButton.OK, null);

                    return null;
                }
                catch (Exception ex)
                {
                    this.IsDownloading = false;
                    LogService.Error("DownloadAsync", ex.Message);
                    ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption,
                        Resource.DownloadFailedErrMsg,
                        MessageBoxButton.OK, null);

                    return null;
                }

                // The user id passed may be null. AddActionRecordIntoServerAsync logs failures
                // instead of throwing.
                await this.AddActionRecordIntoServerAsync(this.package.GetPackageId(), this.LogonService?.LoginUser?.UserId, RecordAction.Download);

                // The upgrade prompt is offered only after a successful download, when the
                // reminder setting is on and a product with this upgrade code is installed.
                if (downloadTask.IsSuccess && Settings.IsUpgradeReminder && this.IsUpgradeCodeInstalled)
                {
                    await this.InstallUpgradeReminderAsync();
                }
            }

            return downloadTask;
        }
        /// <summary>
        /// Prompts only when the package version is strictly newer than the version installed under
        /// the same upgrade code. Example: installed 2.1 and package 2.3 shows the dialog; package
        /// 2.1 returns silently. Accepting installs the upgrade and records it for a logged-in
        /// user.
        /// </summary>
        private async Task InstallUpgradeReminderAsync()
        {
            Version productUpgradeCodeInstalledVersion = this.GetUpgradeCodeInstalledVersion(this.ProductUpgradeCode);
            Version packageVersion = this.Manifest.Identity.Version;

            if (productUpgradeCodeInstalledVersion == null || packageVersion == null)
            {
                return;
            }

            if (packageVersion <= productUpgradeCodeInstalledVersion)
            {
                return;
            }

            // A static flag shared by all items, so when several downloads finish together only
            // one reminder dialog is open at a time.
            if (Library.ModernMessageBoxEx.IsOpen)
            {
                return;
            }

            string message = string.Format(Resource.ApplicationReminderUpgradeMsg, this.Name, this.Version);
            Library.ModernMessageBoxEx messageBox = new Library.ModernMessageBoxEx(Resource.InformationCaption, message);
            var result = messageBox.ShowDialog();
            var isNotReminderAgain = messageBox.IsNotReminderAgain;
            Library.ModernMessageBoxEx.IsOpen = false;
            // A ticked "do not remind again" turns the setting off and saves it, whether or not
            // the user accepted the upgrade.
            if (isNotReminderAgain != null && isNotReminderAgain.Value == true)
            {
                Settings.IsUpgradeReminder = false;
                Settings.SaveSettings();
            }
            if (result != null && result.Value == true)
            {
                // The upgrade is started with an empty first argument and this item's product id.
                await this.InstallManager.InstallUpgradeAsync(string.Empty, this.ProductId);

                if (this.LogonService.LoginUser != null)
                {
                    await this.AddActionRecordIntoServerAsync(this.ProductId, this.LogonService.LoginUser.UserId, RecordAction.Install);
                }
            }
        }

        /// <summary>
        /// Finds this package's task in DownloadManager.Tasks, comparing ids while ignoring case.
        /// Completed tasks are left alone. IsDownloading is not cleared here;
        /// OnDownloadTaskCompleted clears it when the task raises DownloadCompleted.
        /// </summary>
        public void Cancel()
        {
            if (!this.IsDownloading)
            {
                return;
            }

            var task = this.DownloadManager.Tasks.FirstOrDefault(i => string.Equals(i.Package.GetPackageId(), this.ProductId, StringComparison.OrdinalIgnoreCase));
            if (task == null || task.IsCompleted)
            {
                return;
            }

            // The cancel runs on the thread pool so the UI thread does not wait for it.
            Task.Run(task.Cancel);
            this.IsMenuOpen = false;
        }

        /// <summary>
        /// A network connection is required. If opening the file fails, the error is logged and the
        /// menu stays open.
        /// </summary>
        public void ViewReleaseInfo()
        {
            if (!HubEnv.IsNetworkConnected)
            {
                ModernMessageBox.ShowWarning(Resource.InformationCaption,
                    Resource.NoInternetWarningMsg,
                    MessageBoxButton.OK, null);

                return;
            }

            try
            {
                this.ReleaseNotesProvider.OpenReleaseNotesFile(this.ReleaseNotesFilePath);
                this.IsMenuOpen = false;
            }
            catch (Exception ex)
            {
                LogService.Error("ViewReleaseInfo", ex.Message);
            }
        }

        /// <summary>
        /// Opening the folder runs on the thread pool. When the directory does not exist nothing
        /// opens, but the menu still closes.
        /// </summary>
        public void OpenDownloadFolder()
        {
            string downloadDirectoryPath = this.DownloadManager.GetDownloadDirectoryPath(this.package);
            DirectoryInfo directory = new DirectoryInfo(downloadDirectoryPath);
            if (directory.Exists)
            {
                Task.Run(() =>
                {
                    Utility.WindowsOperation.OpenAndSelectFolder(directory.FullName);
                });
            }

            this.IsMenuOpen = false;
        }

        /// <summary>
        /// The Install item appears only when no product with this upgrade code is installed and
        /// nothing is downloading. Its enabled state follows the main action.
        /// </summary>
        private void AppendInstallMenuItem()
        {
            if (this.IsDownloading)
            {
                return;
            }

            if (!this.IsUpgradeCodeInstalled)
            {
                var installMenu = new ContextMenuItem()
                {
                    Name = ApplicationContextMenuNames.InstallMenu,
                    DisplayName = Resource.InstallButtonCaption,
                    Command = this.InstallCommand,
                    IsEnabled = this.IsMainActionEnabled,
                };

                this.ContextMenus.Add(installMenu);
            }
        }

        /// <summary>
        /// Uses the same launch condition as the main action and its caption.
        /// </summary>
        private void AppendLaunchMenuItem()
        {
            if (!this.IsProductInstalled || !this.IsCanLaunch())
            {
                return;
            }

            var launchMenu = new ContextMenuItem()
            {
                Name = ApplicationContextMenuNames.LaunchMenu,
                DisplayName = Resource.LaunchButtonCaption,
                Command = this.LaunchAppCommand,
                IsEnabled = this.IsMainActionEnabled,
            };

            this.ContextMenus.Add(launchMenu);
        }

        /// <summary>
        /// The item is hidden while downloading, when the package cannot be downloaded or needs no
        /// download, or while the install manager is executing this package.
        /// </summary>
        private void AppendDownloadMenuItem()
        {
            if (this.isDownloading)
            {
                return;
            }

            if (!this.CanDownload || !this.IsDownloadNeeded())
            {
                return;
            }

            if (string.Equals(this.InstallManager.ExecutingProductId, this.Package?.GetPackageId(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var downloadMenu = new ContextMenuItem()
            {
                Name = ApplicationContextMenuNames.DownloadMenu,
                DisplayName = Resource.DownloadMenuCaption,
                Command = this.DownloadCommand,
                IsEnabled = this.IsDownloadNeeded(),
            };

            this.ContextMenus.Add(downloadMenu);
        }

        /// <summary>
        /// The Cancel item is only present while a download runs.
        /// </summary>
        private void AppendCancelMenuItem()
        {
            if (!this.IsDownloading)
            {
                return;
            }

            var cancelMenu = new ContextMenuItem()
            {
                Name = ApplicationContextMenuNames.CancelMenu,
                DisplayName = Resource.CancelButtonCaption,
                Command = new RelayCommand((o) =>
                {
                    this.Cancel();
                }),
                IsEnabled = this.IsDownloading,
            };

            this.ContextMenus.Add(cancelMenu);
        }

        /// <summary>
        /// The Open Folder item appears whenever the product is downloaded, whatever its install
        /// state.
        /// </summary>
        private void AppendOpenDownloadMenuItem()
        {
            if (!this.DownloadManager.IsProductDownloaded(this.Product))
            {
                return;
            }

            var openFolderMenu = new ContextMenuItem()
            {
                Name = ApplicationContextMenuNames.OpenFolderMenu,
                DisplayName = Resource.OpenFolderButtonMenuCaption,
                Command = new RelayCommand((o) =>
                {
                    this.OpenDownloadFolder();
                }),
                IsEnabled = true,
            };

            this.ContextMenus.Add(openFolderMenu);
        }

        private void AppendViewReleaseInfoMenuItem()
        {
            if (string.IsNullOrWhiteSpace(this.ReleaseNotesFilePath))
            {
                return;
            }

            var viewReleaseInfoMenu = new ContextMenuItem()
            {
                Name = ApplicationContextMenuNames.ViewReleaseInfoMenu,
                DisplayName = Resource.ViewReleaseInfoMenuCaption,
                Command = new RelayCommand((o) =>
                {
                    this.ViewReleaseInfo();
                }),
                IsEnabled = true,
            };

            this.ContextMenus.Add(viewReleaseInfoMenu);
        }

        /// <summary>
        /// Compares the highest package definition version this hub supports with the package's own
        /// version, after Coerce on both. Either string must parse as a System.Version, because the
        /// Version constructor throws otherwise. An incompatible package shows a warning asking to
        /// update and returns false.
        /// </summary>
        private bool CheckIsPackageDefRevCompatible()
        {

            Version maxSupportVersion = new Version(PackageDefVerRequirement.MaxSupportPackageDefVer);
            Version productPdVersion = new Version(this.Package.GetPackageDefVer());
            bool isCompatible = maxSupportVersion.Coerce() >= productPdVersion.Coerce();

            if (!isCompatible)
            {
                ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption, Resource.NeedUpdateEvlaRiaMsg, MessageBoxButton.OK, null);
            }

            return isCompatible;
        }


        /// <summary>
        /// Returns false while the product is downloading or once it is downloaded, and true
        /// otherwise.
        /// </summary>
        private bool IsDownloadNeeded()
        {
            if (this.DownloadManager.IsProductDownloading(this.product))
            {
                return false;
            }

            if (this.DownloadManager.IsProductDownloaded(this.product))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Free space is in whole gigabytes and must be strictly greater than the requirement.
        /// Example: 10 free with a requirement of 10 counts as not enough.
        /// </summary>
        private bool IsEnoughDiskSpaceSize()
        {
            return Utility.WindowsOperation.GetDriveTotalFreeSpaceGBSize(Path.GetPathRoot(Settings.DownloadLocation)) > Settings.MinSpaceRequirement;
        }

        /// <summary>
        /// Launching needs both an installed version matching the package version and a startup
        /// entry in the core component's manifest.
        /// </summary>
        private bool IsCanLaunch()
        {
            if(!IsProductVersionMatch())
            {
                return false;
            }

            return this.GetProductStartup() != null;
        }

        /// <summary>
        /// Uses the first installed entry whose ProductId equals this one (a case-sensitive
        /// comparison). An IInstalledProduct2 entry must have its UnOfficialVersion equal to its
        /// Version under IsEqualProductVersion. Other entries always match. No entry gives false.
        /// </summary>
        private bool IsProductVersionMatch()
        {
            foreach (var item in this.ProductManager.InstalledProducts)
            {
                if (this.ProductId == item.ProductId)
                {
                    if (item is IInstalledProduct2)
                    {
                        var item2 = item as IInstalledProduct2;
                        var unOfficialVersion = item2.UnOfficialVersion;
                        var productVersion = item2.Version;

                        return unOfficialVersion.IsEqualProductVersion(productVersion);
                    }
                    
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads each installed product's package to read its upgrade code, compares codes while
        /// ignoring case, and returns the first match's version. Returns null when nothing matches.
        /// </summary>
        private Version GetUpgradeCodeInstalledVersion(string currentUpgradeCode)
        {
            foreach (IInstalledProduct installedProduct in this.ProductManager.InstalledProducts)
            {
                string productCode = this.PackageProvider.GetPackage(installedProduct.ProductId).GetProductUpgradeCode(this.PackageProvider);
                if (string.Equals(productCode, currentUpgradeCode, StringComparison.OrdinalIgnoreCase))
                {
                    return installedProduct.Version;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty string when no installed entry has this ProductId. An entry with an
        /// UnOfficialProductCode is resolved through Windows Installer; any other entry takes its
        /// location from the package.
        /// </summary>
        private string GetProductInstallLocation()
        {
            string productInstallLocation = string.Empty;
            foreach (var item in this.ProductManager.InstalledProducts)
            {
                if (this.ProductId == item.ProductId)
                {
                    var item2 = item as IInstalledProduct2;
                    if (item2 != null && !string.IsNullOrWhiteSpace(item2.UnOfficialProductCode))
                    {
                        // The code is wrapped in braces because Windows Installer expects product
                        // codes in the braced GUID form.
                        productInstallLocation = Utility.WindowsInstaller.GetProductInfo("{" + item2.UnOfficialProductCode + "}", "InstallLocation");
                        break;
                    }

                    productInstallLocation = Package.GetProductInstallLocation(this.PackageProvider);
                    break;
                }
            }

            return productInstallLocation;
        }

        /// <summary>
        /// Returns null when the core component, its manifest, its install info or its startup
        /// entry is missing.
        /// </summary>
        private IPackageInstallStartup GetProductStartup()
        {
            return this.Package.GetCoreComponent(this.PackageProvider)?.Manifest?.InstallInfo?.Startup;
        }

        /// <summary>
        /// Warns the user, logs the failure, and asks ProductManager to resynchronize so the stale
        /// installed state can be refreshed.
        /// </summary>
        private void HandleLaunchAppError()
        {
            ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption,
                string.Format(Resource.ApplicationFailedLaunch, this.Name),
                MessageBoxButton.OK, null);
            LogService.Error("Hub.LaunchApp", "Failed to launch, application file for " + this.Name + " has been changed or removed.");

            this.ProductManager.Synchronize();
        }

        /// <summary>
        /// The message shows the current free gigabytes next to the required amount.
        /// </summary>
        private string GetNotEnoughDiskSpaceMsg()
        {
            int size = Utility.WindowsOperation.GetDriveTotalFreeSpaceGBSize(Path.GetPathRoot(Settings.DownloadLocation));
            return string.Format(Resource.ApplicationMsgNotEnoughSpace, size, Settings.MinSpaceRequirement);
        }

        /// <summary>
        /// Refuses the download when none is needed. When the low-space alert is on and space is
        /// short, answering No stops the download and Yes goes ahead anyway.
        /// </summary>
        private bool CheckBeforeDownloadStart()
        {
            if (!this.IsDownloadNeeded())
            {
                return false;
            }

            if (Settings.IsAlertSpaceNotEnough && !this.IsEnoughDiskSpaceSize())
            {
                if (ModernMessageBox.ShowWarning(Resource.ApplicationLowDiskSpaceMsgCaption,
                    this.GetNotEnoughDiskSpaceMsg(),
                    MessageBoxButton.YesNo, null) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only senders of the concrete DownloadTask type are handled. On success, progress is
        /// first set to 100 and raised, and then every download field is reset so the card leaves
        /// its downloading state.
        /// </summary>
        private void OnDownloadTaskCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var task = sender as DownloadTask;
            if (task == null)
            {
                return;
            }

            if (task.IsSuccess)
            {
                this.DownloadProgress = this.PROGRESS_COMPLETED;
            }

            this.IsDownloading = false;
            this.DownloadSpeed = string.Empty;
            this.EstimatedRemainingTime = string.Empty;
            this.DownloadProgress = 0;
        }

        /// <summary>
        /// Speed is shown as display text and the remaining time is formatted as hh:mm:ss. Example:
        /// 1 hour 5 minutes 9 seconds shows as 01:05:09.
        /// </summary>
        private void OnDownloadTaskProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var task = sender as IDownloadTask;
            if (task == null)
            {
                return;
            }

            this.DownloadProgress = task.Progress;
            this.DownloadSpeed = task.Speed.GetDisplaySpeedText();
            this.EstimatedRemainingTime = string.Format(Resource.DownloadEstimatedRemainingTimeCaption, task.EstimatedRemainingTime.ToString(@"hh\:mm\:ss"));
        }

        /// <summary>
        /// Install and uninstall share this handler. Only IsMainActionEnabled reads the flag, so it
        /// is the only property raised.
        /// </summary>
        private void OnInstallManagerBeforeExecution(object sender, EventArgs e)
        {
            this.isInstallExecutorRunning = true;
            this.OnPropertyChanged(nameof(this.IsMainActionEnabled));
        }

        private void OnInstallManagerAfterExecution(object sender, EventArgs e)
        {
            this.isInstallExecutorRunning = false;
            this.OnPropertyChanged(nameof(this.IsMainActionEnabled));
        }

        /// <summary>
        /// A new download location can change whether the product counts as downloaded, which
        /// decides between the Download and Open Folder captions.
        /// </summary>
        private void OnSettingsDownloadLocationChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(this.MainActionCaption));
        }

        /// <summary>
        /// A deleted installation file can turn Open Folder back into Download, so the caption is
        /// re-evaluated.
        /// </summary>
        private void DownloadManagerInstallationFileDeleted(object sender, FileSystemEventArgs e)
        {
            this.OnPropertyChanged(nameof(this.MainActionCaption));
        }

        /// <summary>
        /// On Added, LoadDownloadTask looks up this item's own package id, so a task started
        /// elsewhere for this package is picked up and others are ignored.
        /// </summary>
        private void DownloadManager_DownloadingTasksChanged(object sender, DownloadTaskCollectionChangedEventArgs e)
        {
            if (e.Action == DownloadTaskChangedAction.Added)
            {
                this.LoadDownloadTask();
            }

            this.OnPropertyChanged(nameof(this.MainActionCaption));
            this.OnPropertyChanged(nameof(this.IsMainActionEnabled));
        }

        /// <summary>
        /// Failures are logged and not rethrown, so the install and download flows continue even
        /// when the server call fails.
        /// </summary>
        private async Task AddActionRecordIntoServerAsync(string productId, Guid? userId, RecordAction action)
        {
            try
            {
                await WebService.AddRecordAsync(productId, userId, action);
            }
            catch (Exception ex)
            {
                LogService.Error("ApplicationItem.AddActionRecordIntoServerAsync", ex.Message ?? "");
            }        
        }

        /// <summary>
        /// Detaches from the shared managers and Settings so they stop calling into this item after
        /// the card is discarded.
        /// </summary>
        public void Clear()
        {
            this.UnSubscribeEvents();
        }

        private void UnSubscribeEvents()
        {
            this.InstallManager.BeforeInstall -= this.OnInstallManagerBeforeExecution;
            this.InstallManager.AfterInstall -= this.OnInstallManagerAfterExecution;
            this.InstallManager.BeforeUnInstall -= this.OnInstallManagerBeforeExecution;
            this.InstallManager.AfterUnInstall -= this.OnInstallManagerAfterExecution;
            Settings.DownloadLocationChanged -= this.OnSettingsDownloadLocationChanged;
            this.DownloadManager.InstallationFileDeleted -= this.DownloadManagerInstallationFileDeleted;
            this.DownloadManager.DownloadingTasksChanged -= this.DownloadManager_DownloadingTasksChanged;
        }
    }
}
