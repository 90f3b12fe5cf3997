/*
 * Installs, removes or skips each chosen package in turn on a background task. RunInstallTask
 * walks Configuration.PackagesToInstall and calls ExecuteAsync for each package. For an install,
 * ExecuteAsync polls ReadyToInstall until its file name shows up there, then runs the package's
 * executor through Run, which records the package's state on the UI thread. When the loop ends,
 * the outcome is written to storage, InstallCompleted is raised, and the context event that
 * matches the install mode is fired. The flags IsDownloadFailed, IsInstallationCanceled and
 * isCompleted are shared between the download threads, the timer thread and the installing task.
 * Any of them stops a package that is still waiting for its file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Core;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Web;
using PelreLin.EvlaRia.Web.Model;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Runs the packages of Configuration.PackagesToInstall in order through the executors the
    /// ExecutorFactory picks. A package is installed once its file name is in ReadyToInstall (put
    /// there by the download or the local file check); it is removed instead when the run
    /// uninstalls it. The result goes to InstallContext.Result and the context's completion event
    /// ends the run.
    /// </summary>
    public abstract class BaseInstallingViewModel : ViewModelBase
    {
        protected const int PERCENT_100 = 100;
        /// <summary>
        /// This is the base unit in milliseconds: the stall timer fires every 60 * 1000 = 60000 ms,
        /// and the wait for a file polls every 1000 / 4 = 250 ms.
        /// </summary>
        protected const int SLEEP_1000 = 1000;
        protected const string TempFileExtension = ".download";

        /// <summary>
        /// It is cancelled together with the running executor when the context reports that the
        /// install was cancelled.
        /// </summary>
        protected readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private string downloadStatus;
        private int downloadProgress;
        private string installStatus;
        private int installProgress;
        /// <summary>
        /// It starts at -1 so the first tick can never match a real percentage. A download stuck at
        /// 0 % is stored as 0 on one tick and cancelled on the next, so a stall is caught 60 to 120
        /// s after it begins.
        /// </summary>
        private int detectedProgress = -1;
        /// <summary>
        /// It becomes true once the result has been delivered. The wait loop in ExecuteAsync then
        /// gives up, and RunInstallTask neither saves nor raises InstallCompleted a second time.
        /// </summary>
        private bool isCompleted;
        /// <summary>
        /// It holds a value only while Run is executing an action, so that a cancel can reach the
        /// installer that is running.
        /// </summary>
        private InstallExecutor currentExecutor;

        protected BaseInstallingViewModel()
        {
            // UiThread captures the synchronization context of the thread that builds the view
            // model, so the view model has to be constructed on the UI thread for its updates to
            // be marshalled there.
            Dispatcher = new UiThread();
            InstallContext.InstallCanceled += InstallContext_InstallCanceled;
            InstallCompleted += BaseInstallingViewModel_OnInstallCompleted;
        }

        /// <summary>
        /// Raised on the UI thread when the run has its result, before the context's completion.
        /// </summary>
        public event EventHandler<EventArgs> InstallCompleted;

        public virtual bool IsOnlineInstall => true;

        public string DownloadStatus
        {
            get => downloadStatus;
            set
            {
                downloadStatus = value;
                OnPropertyChanged(nameof(DownloadStatus));
            }
        }

        public int DownloadProgress
        {
            get => downloadProgress;
            set
            {
                downloadProgress = value;
                OnPropertyChanged(nameof(DownloadProgress));
            }
        }

        public string InstallStatus
        {
            get => installStatus;
            set
            {
                installStatus = value;
                OnPropertyChanged(nameof(InstallStatus));
            }
        }

        public int InstallProgress
        {
            get => installProgress;
            set
            {
                installProgress = value;
                OnPropertyChanged(nameof(InstallProgress));
            }
        }

        protected UiThread Dispatcher { get; }

        protected WebService WebService => serviceProvider.GetService(typeof(WebService)) as WebService;

        /// <summary>
        /// It starts out successful. Each failing package overwrites Success, Message and ExitCode,
        /// so the last failure is the one reported.
        /// </summary>
        protected InstallResult PackageInstallResult { get; set; } = new InstallResult { Success = true };

        /// <summary>
        /// A concurrent bag, because file names are added from the threads that download or check
        /// files while the installing task polls it. Only Contains is used on it, so duplicate
        /// names do no harm.
        /// </summary>
        protected ConcurrentBag<string> ReadyToInstall { get; } = new ConcurrentBag<string>();

        /// <summary>
        /// It is filled by CheckPendingUninstallPackages before the run, and ExecuteAsync reads it
        /// to remove these packages before installing them again.
        /// </summary>
        protected List<IInstallPackage> PendingUninstallPackages { get; } = new List<IInstallPackage>();

        protected int RetryCount { get; set; }

        protected bool IsInstallationCanceled { get; set; }

        protected bool IsDownloadFailed { get; set; }

        /// <summary>
        /// The timer sets it just before it cancels the client, and StartDownloadAsync clears it at
        /// the start of each download, so it only describes the current download.
        /// </summary>
        protected bool IsNeedRestartDownload { get; set; }

        protected DownloadClient CurrentDownloadClient { get; private set; }

        protected System.Timers.Timer DownloadDetectTimer { get; private set; }

        /// <summary>
        /// A reinstall removes the installed packages before it installs them again.
        /// </summary>
        protected void CheckPendingUninstallPackages()
        {
            if (InstallContext.InstallMode != InstallMode.Reinstall)
            {
                return;
            }

            // A package in this list is uninstalled and then installed again in ExecuteAsync.
            // Matching uses the list's own equality on IInstallPackage.
            PendingUninstallPackages.AddRange(InstallContext.Configuration.PackagesToInstall.Where(p => IsPackageInstalled(p.Package)));
        }

        /// <summary>
        /// Once a minute, a download whose progress has not moved is cancelled with a restart asked
        /// for, so the download is tried again.
        /// </summary>
        protected void SetDownloadProgressDetectTimer()
        {
            // System.Timers.Timer repeats by default and raises Elapsed on a pool thread. It is
            // not started here; StartDownloadAsync starts it.
            DownloadDetectTimer = new System.Timers.Timer(60 * SLEEP_1000);
            DownloadDetectTimer.Elapsed += (sender, e) =>
            {
                // The client is copied into a local first, because StartDownloadAsync can set
                // CurrentDownloadClient to null between the check and CancelAsync.
                DownloadClient client = CurrentDownloadClient;
                if (client != null && client.IsBusy && DownloadProgress == detectedProgress)
                {
                    IsNeedRestartDownload = true;
                    client.CancelAsync();
                }

                // The current value is stored on every tick, so a stall only counts when the
                // progress is the same on two ticks in a row.
                detectedProgress = DownloadProgress;
            };
        }

        protected async Task StartDownloadAsync(IPackage package, FilePropertiesDto properties, string fileName)
        {
            IsNeedRestartDownload = false;
            using (var client = new DownloadClient())
            {
                // Progress arrives on the download's thread and is passed to the UI thread, which
                // is where the timer's comparison value comes from.
                client.DownloadProgressChanged += (sender, e) => Dispatcher.Invoke(() => DownloadProgress = e.ProgressPercentage);
                CurrentDownloadClient = client;
                // Calling Start on a timer that is already running only keeps it enabled, so this
                // is harmless on the second and later downloads.
                DownloadDetectTimer?.Start();
                try
                {
                    await client.DownloadFileTaskAsync(new Uri(properties.Uri), fileName);
                }
                finally
                {
                    // The client is cleared inside the using block, before it is disposed, so the
                    // timer cannot cancel a disposed client.
                    CurrentDownloadClient = null;
                }
            }
        }

        /// <summary>
        /// The server gives the hash in Base64; it is compared ignoring case. A missing file does
        /// not match.
        /// </summary>
        protected bool ValidateChecksum(FilePropertiesDto properties, string filePath)
        {
            if (properties == null || !File.Exists(filePath))
            {
                return false;
            }

            // The algorithm is created from properties.HashArgorithm, and the file's Base64 digest
            // is compared to properties.Hash.
            using (HashAlgorithm algorithm = ChecksumAlgorithmFactory.CreateHashAlgorithm(properties.HashArgorithm))
            using (FileStream stream = File.OpenRead(filePath))
            {
                return string.Equals(Convert.ToBase64String(algorithm.ComputeHash(stream)), properties.Hash, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// A prerequisite of the product that is already installed needs no download.
        /// </summary>
        protected bool SkipPrerequisite(IPackage package)
        {
            // Both conditions have to hold: the package matches one of the product manifest's
            // prerequisites, and it is already installed.
            return InstallContext.ProductPackage.Manifest.Prerequisites.Any(package.IsCompatibleWith) && IsPackageInstalled(package);
        }

        /// <summary>
        /// Where saved downloads go: the download folder, and below it the product's folder when
        /// the shell is used (as the Hub's offline images are laid out).
        /// </summary>
        protected string GetInstallationDownloadFolder()
        {
            string folder = InstallContext.Configuration.SavingDownloadsDirectory;
            // For example, a saving folder D:\Saved combined with the product's installation name
            // gives D:\Saved\<installation name>.
            return InstallContext.UseShell ? Path.Combine(folder, InstallContext.ProductPackage.GetPackageInstallationName()) : folder;
        }

        protected void RunInstallTask()
        {
            // Each package is awaited before the next one starts, so installs never overlap and
            // the UI thread is never blocked.
            Task.Run(async () =>
            {
                foreach (IInstallPackage installPackage in InstallContext.Configuration.PackagesToInstall)
                {
                    // A cancel before a package is handled like an abandoned wait: null ends the
                    // loop.
                    IResult result = IsInstallationCanceled ? null : await ExecuteAsync(installPackage);
                    if (result == null)
                    {
                        break;
                    }

                    if (!result.Success)
                    {
                        PackageInstallResult.Success = false;
                        PackageInstallResult.Message = result.Message;
                        PackageInstallResult.ExitCode = (result as InstallActionResult)?.ExitCode ?? 0;
                        // A failing non-critical package lets the loop go on; a critical one stops
                        // it, so the packages after it are never run.
                        if (installPackage.IsCritical)
                        {
                            break;
                        }
                    }
                    else if (result is InstallActionResult done && (done.ExitCode == (int)InstallExitCode.ERROR_SUCCESS_REBOOT_REQUIRED || done.ExitCode == (int)InstallExitCode.ERROR_SUCCESS_REBOOT_INITIATED))
                    {
                        // On success, a reboot-required or reboot-initiated code becomes the run's
                        // exit code so that the caller can see it. A later failure overwrites it,
                        // but a later plain success does not.
                        PackageInstallResult.ExitCode = done.ExitCode;
                    }
                }

                if (!isCompleted)
                {
                    // The message then comes from the last download status shown. A cancel forces
                    // CancelExitCode; a download failure keeps any earlier exit code.
                    if (IsDownloadFailed || IsInstallationCanceled)
                    {
                        PackageInstallResult.Success = false;
                        PackageInstallResult.Message = DownloadStatus;
                        PackageInstallResult.ExitCode = IsInstallationCanceled ? ShellStartup.CancelExitCode : PackageInstallResult.ExitCode;
                    }

                    // The run is saved to storage before the completion event is raised.
                    SaveToDatabase();
                    await InvokeInstallCompletedEventAsync();
                }

                // One of these context events fires even when the result had already been
                // delivered. App.Finish only acts on the first completion it receives.
                switch (InstallContext.InstallMode)
                {
                    case InstallMode.Uninstall:
                        InstallContext.OnUninstallCompleted();
                        break;
                    case InstallMode.Modify:
                        InstallContext.OnModifyCompleted();
                        break;
                    default:
                        InstallContext.OnInstallCompleted();
                        break;
                }
            });
        }

        /// <summary>
        /// Sets the context's result and raises InstallCompleted on the UI thread.
        /// </summary>
        protected async Task InvokeInstallCompletedEventAsync()
        {
            // The result is stored before the event is raised so that its handlers can read it.
            // isCompleted is set before the await so that packages still waiting stop.
            InstallContext.Result = PackageInstallResult;
            isCompleted = true;
            await Dispatcher.InvokeAsync(() => InstallCompleted?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// The base does nothing. ExecuteAsync calls it after every install attempt, failed ones
        /// included, but not for skipped packages, for packages that were only removed, or for
        /// packages abandoned while waiting.
        /// </summary>
        protected virtual void DeleteTempFile(IPackage package)
        {
        }

        protected virtual void InstallContext_InstallCanceled(object sender, EventArgs e)
        {
            // The flag stops the loop before the next package and ends any wait for a file. The
            // executor's Cancel is what reaches the package being installed.
            IsInstallationCanceled = true;
            _tokenSource.Cancel();
            currentExecutor?.Cancel();
        }

        protected virtual void BaseInstallingViewModel_OnInstallCompleted(object sender, EventArgs e)
        {
            // Once the run has its result there is nothing left to watch, so stall detection
            // stops.
            DownloadDetectTimer?.Stop();
        }

        /// <summary>
        /// Removes the package when the run uninstalls it, else installs it once its file is ready;
        /// a package already installed is skipped. Null when the run stops before the package.
        /// </summary>
        private async Task<IResult> ExecuteAsync(IInstallPackage installPackage)
        {
            // item is null for packages that are not InstallPackage2; SetState ignores null, so
            // their state is simply not tracked.
            var item = installPackage as InstallPackage2;
            var factory = new ExecutorFactory(serviceProvider);
            // A package is removed when the whole run uninstalls or when that package's own action
            // is Uninstall.
            bool remove = InstallContext.InstallMode == InstallMode.Uninstall
                || (installPackage as IInstallPackage2)?.Action == InstallAction.Uninstall;
            if (remove || PendingUninstallPackages.Contains(installPackage))
            {
                IResult removed = Run(item, factory.CreateUninstallExecutor(installPackage), e => e.Uninstall(string.Empty));
                // For a reinstall, a successful removal falls through and the package is installed
                // again. A failed removal is returned, so no install is attempted.
                if (remove || !removed.Success)
                {
                    return removed;
                }
            }
            else if (IsPackageInstalled(installPackage.Package))
            {
                // It is recorded as Skip, which SaveToDatabase still counts as a component of the
                // product.
                SetState(item, PackageInstallState.Skip, 0, null);
                return new InstallResult { Success = true };
            }

            string fileName = installPackage.Package.Manifest.InstallInfo.InstallFile.FileName;
            // The match ignores case, so "Setup.msi" in the bag also releases a package whose file
            // is "SETUP.MSI".
            while (!ReadyToInstall.Contains(fileName, StringComparer.OrdinalIgnoreCase))
            {
                if (IsDownloadFailed || IsInstallationCanceled || isCompleted)
                {
                    // Returning null makes RunInstallTask stop the whole loop, not just this
                    // package.
                    return null;
                }

                await Task.Delay(SLEEP_1000 / 4);
            }

            var plugins = serviceProvider.GetService(typeof(IPluginManager)) as PluginManager;
            string packageId = installPackage.Package.GetPackageId();
            string arguments = string.Empty;
            // A plug-in can fill the install arguments through ref. Without a plug-in manager the
            // result is success and the arguments stay empty.
            IResult result = plugins?.BeforeInstall(packageId, InstallContext.Configuration, ref arguments) ?? ActionResult.SuccessResult;
            if (result.Success)
            {
                InstallExecutor executor = factory.CreateExecutor(installPackage);
                // When there is no executor, the result is an InstallResult whose message names
                // the file, and nothing is run.
                result = executor == null
                    ? new InstallResult { Message = string.Format(Resources.InstallingErrorMsgPackageInstallArg, fileName) }
                    : Run(item, executor, e => e.Install(arguments));
            }

            if (result.Success)
            {
                // AfterInstall is only called when the install succeeded.
                plugins?.AfterInstall(packageId, InstallContext.Configuration);
            }

            DeleteTempFile(installPackage.Package);
            return result;
        }

        /// <summary>
        /// Records the run in the storage the Hub reads: the components it installed (or found
        /// installed) and removed; after a successful run the product as installed, or as
        /// uninstalled by an uninstall, and the product an upgrade replaces as uninstalled.
        /// </summary>
        private void SaveToDatabase()
        {
            var installationManager = serviceProvider.GetService(typeof(InstallationManager)) as InstallationManager;
            IPackage product = InstallContext.ProductPackage;
            string productId = product.GetPackageId();
            bool isUninstall = InstallContext.InstallMode == InstallMode.Uninstall;
            // Only packages that succeeded or were skipped count; failed packages and packages
            // never reached are not recorded.
            var done = InstallContext.Configuration.PackagesToInstall.OfType<InstallPackage2>()
                .Where(p => p.State == PackageInstallState.ExecuteSuccess || p.State == PackageInstallState.Skip).ToList();
            installationManager.ProductComponentRepo.RemoveProductComponent(productId,
                done.Where(p => isUninstall || p.Action == InstallAction.Uninstall).Select(p => p.Package.GetPackageId()).ToList());
            installationManager.ProductComponentRepo.AddProductComponent(productId,
                done.Where(p => !isUninstall && p.Action != InstallAction.Uninstall).Select(p => p.Package.GetPackageId()).ToList());
            // Components are recorded even after a failure. The product entry itself changes only
            // after a successful install, uninstall or reinstall; a modify run never changes it.
            if (!PackageInstallResult.Success || InstallContext.InstallMode == InstallMode.Modify)
            {
                return;
            }

            if (isUninstall)
            {
                installationManager.ProductRepo.UpdateProductInstallStatus(productId, (int)ProductInstallState.Uninstalled);
                return;
            }

            installationManager.ProductRepo.AddProduct(new ProductEntity
            {
                ProductId = productId,
                ProductName = product.Manifest.Metadata.Name,
                CategoryId = product.Manifest.Identity.CategoryId.ToString(),
                Platform = product.Manifest.Identity.Platform,
                Arch = product.Manifest.Identity.Arch,
                Version = product.Manifest.Identity.Version,
                InstallStatus = (int)ProductInstallState.Installed,
                InstallPath = InstallContext.Configuration.InstallPath,
                InstallDate = DateTime.UtcNow,
                VersionStatus = (int)((InstallContext as IInstallContext4)?.VersionStatus ?? VersionStatus.Normal)
            });
            if (InstallContext.UpgradeFromProductPackage != null)
            {
                // After an upgrade, the product that was replaced is marked as uninstalled in
                // storage.
                installationManager.ProductRepo.UpdateProductInstallStatus(InstallContext.UpgradeFromProductPackage.GetPackageId(), (int)ProductInstallState.Uninstalled);
            }
        }

        private IResult Run(InstallPackage2 item, InstallExecutor executor, Func<InstallExecutor, IResult> action)
        {
            SetState(item, PackageInstallState.Executing, 0, null);
            // The handlers are attached to this executor only and forward each report to the UI
            // thread.
            executor.ProgressStateChanged += (sender, e) => Dispatcher.Invoke(() => InstallStatus = e.Message);
            executor.ProgressChanged += (sender, e) => Dispatcher.Invoke(() => InstallProgress = e.Value);
            currentExecutor = executor;
            // The action runs synchronously on the installing task's thread, and Run only returns
            // after the executor has finished.
            IResult result = action(executor);
            currentExecutor = null;
            // The exit code is taken from an InstallActionResult, and is 0 for any other result.
            SetState(item, result.Success ? PackageInstallState.ExecuteSuccess : PackageInstallState.ExecuteFailure, (result as InstallActionResult)?.ExitCode ?? 0, result.Message);
            return result;
        }

        private void SetState(InstallPackage2 item, PackageInstallState state, int exitCode, string message)
        {
            if (item == null)
            {
                return;
            }

            // Send blocks until the UI thread has applied the state, so the state is up to date by
            // the time Run continues.
            Dispatcher.Invoke(() =>
            {
                item.State = state;
                item.ExitCode = exitCode;
                item.ErrorMessage = message;
            });
        }

        /// <summary>
        /// Runs the view model's updates on the thread that created it, through that thread's
        /// synchronization context (the WPF dispatcher's on the UI thread); a thread without one, as
        /// in a run without a window, runs them in place.
        /// </summary>
        protected sealed class UiThread
        {
            /// <summary>
            /// The context is captured when the view model creates its UiThread, which ties all
            /// later updates to the constructing thread.
            /// </summary>
            private readonly SynchronizationContext context = SynchronizationContext.Current;

            public void Invoke(Action action)
            {
                if (context == null)
                {
                    action();
                }
                else
                {
                    // Send blocks the calling thread until the action has run on the context's
                    // thread.
                    context.Send(state => action(), null);
                }
            }

            public Task InvokeAsync(Action action)
            {
                // The blocking Invoke runs on a pool thread, so the caller can await it without
                // holding its own thread. The returned task completes after the action has run.
                return Task.Run(() => Invoke(action));
            }
        }
    }
}
