/*
 * Runs product install, upgrade, patch, modify and uninstall operations through one executor
 * object held in a field. Most public operations first call CheckPrecondition, then set
 * isExecuting and create an executor. The executor is native or shell, chosen from the package
 * metadata and the downloaded files, or an online shell run after sign-in. They then run the
 * executor's action on a thread-pool task, and afterwards restore the window, synchronize the
 * product list unless the user cancelled, and raise the matching After event. The executor is
 * disposed and cleared when it raises Exited, and also by Clear and Dispose. The result of install
 * and uninstall runs is re-checked against the product manager's installed state.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using WPF.Extension.Library;
using WPF.Extension.Library.Controls;

namespace PelreLin.EvlaRia.Hub
{
    /// <summary>
    /// This class includes the main business logic(Install,Uninstall,Update etc.)
    /// </summary>
    public class InstallManager : IInstallManager, IDisposable, ICleanup
    {
        #region Variable Define
        /// <summary>
        /// Name of the named mutex checked by IsShellRunning; if it exists, another installation
        /// counts as in progress.
        /// </summary>
        private const string ShellMutexId = "4887CF2C-E4F5-4034-9900-94258BBB7270";

        /// <summary>
        /// Exit code treated as a user cancel: the after-run handlers skip
        /// ProductManager.Synchronize for it but still raise the After events with this code.
        /// </summary>
        private const int CancelClickedExitCode = 15608;

        /// <summary>
        /// Executor of the current or last run, replaced by each operation. IsInstalling,
        /// ExecutingProductId and IsExecutorRunning read it, and Clear disposes and nulls it.
        /// </summary>
        private IInstallExecutor executor;

        /// <summary>
        /// True from a passed precondition until that run returns, so a second request meanwhile
        /// (while the first waits for the sign-in or the event report, or prepares its process)
        /// is refused instead of replacing the executor.
        /// </summary>
        private bool isExecuting;

        #endregion

        #region Constructors
        /// <summary>
        /// Service lookup used by every property below and passed to each executor; set to null on
        /// Dispose(true).
        /// </summary>
        private ServiceProvider sp;

        public InstallManager(ServiceProvider sp)
        {
            this.sp = sp;
        }
        #endregion

        #region Properties

        /// <summary>
        /// These properties resolve the service on every access rather than caching it.
        /// </summary>
        private IProductManager ProductManager => sp.GetService<IProductManager>(); 

        private ILogonService LogonService => sp.GetService<ILogonService>();

        /// <summary>
        /// Looked up under IDownloadManager2 and used through IDownloadManager.
        /// </summary>
        private IDownloadManager DownloadManager => sp.GetService<IDownloadManager2>();

        private IPackageProvider PackageProvider => sp.GetService<IPackageProvider>();

        private IDranoVelWebService StudioService => sp.GetService<IDranoVelWebService>();

        #endregion

        /// <summary>
        /// Checks run in order and short-circuit, so with both a pending restart and a running
        /// install the restart message is returned.
        /// </summary>
        public ActionResult CheckPrecondition()
        {
            if (IsPendingRestart())
            {
                return ActionResult.FromError(Resource.PendingRestartMsg);
            }

            if (IsExecutorRunning() || IsShellRunning() || IsMsiRunning())
            {
                return ActionResult.FromError(Resource.AnotherInstallationRunningMsg);
            }
            return ActionResult.SuccessResult;
        }

        public event EventHandler<EventArgs> BeforeInstall;

        public event EventHandler<EventArgs> BeforeUnInstall;

        public event EventHandler<InstallEventArgs> AfterInstall;

        public event EventHandler<InstallEventArgs> AfterUnInstall;

        /// <summary>
        /// Compares ignoring case and returns false once Exited has cleared the executor.
        /// </summary>
        public bool IsInstalling(string productId)
        {
            if (executor == null)
            {
                return false;
            }

            return string.Equals(executor.ProductId, productId, StringComparison.OrdinalIgnoreCase);
        }

        #region Install & Uninstall

        public async Task<ActionResult> InstallAsync(string productId)
        {
            var check = CheckPrecondition();
            if (!check.Success)
            {
                // Install paths show the failure to the user; the uninstall and modify paths only
                // return it.
                ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption, check.Message);
                return check;
            }

            InstallActionResult installResult;
            // Set before the first await so a second call made during sign-in or the event report
            // sees IsExecutorRunning as true.
            isExecuting = true;
            try
            {
                // Null means the package needs an online run and sign-in failed.
                executor = await CreateInstallExecutorAsync(productId);
                if (executor == null)
                {
                    // Returns a result with no message; OnBeforeInstall has not run yet, so the
                    // window was never minimized and no After event is raised.
                    return new ActionResult() { Success = false};
                }

                OnBeforeInstall();

                // The install event is reported before the executor starts.
                await RecordInstallAsync(executor);

                installResult = await Task.Run(() =>
                {
                    // Subscribed before Install so that an exit during the run clears the field
                    // through Clear.
                    executor.Exited += Executor_Exited;
                    return executor.Install("");
                });
            }
            finally
            {
                // Reset even on an exception; from here IsExecutorRunning relies on
                // executor.IsRunning.
                isExecuting = false;
            }

            // Runs for failed runs too, passing the exit code to AfterInstall subscribers.
            await OnAfterInstallAsync(installResult.ExitCode, productId);

            // Success is trusted only if the product is now installed; for example, an executor
            // that reports success while the product is absent gives Success false.
            if (installResult.Success && !ProductManager.IsProductInstalledExist(productId))
            {
                installResult.Success = false;
                return installResult;
            }

            return installResult;
        }

        /// <summary>
        /// Same flow as InstallAsync for the target product, passing the source product as an
        /// upgrade argument.
        /// </summary>
        private async Task<ActionResult> InstallUpgradeForDiffProductAsync(string fromProductId, string toProductId)
        {
            var check = CheckPrecondition();
            if (!check.Success)
            {
                ModernMessageBox.ShowWarning(Resource.ModernMessageBoxWarningCaption, check.Message);
                return check;
            }

            InstallActionResult installResult;
            isExecuting = true;
            try
            {
                executor = await CreateInstallExecutorAsync(toProductId);
                if (executor == null)
                {
                    return new ActionResult() { Success = false };
                }

                OnBeforeInstall();

                await RecordInstallAsync(executor);

                installResult = await Task.Run(() =>
                {
                    executor.Exited += Executor_Exited;
                    // For fromProductId "A" this gives " -UpgradeFrom=A", with a leading space.
                    var command = $" -UpgradeFrom={fromProductId}";
                    return executor.InstallUpgrade(command);
                });
            }
            finally
            {
                isExecuting = false;
            }

            await OnAfterInstallAsync(installResult.ExitCode, toProductId);

            if (installResult.Success && !ProductManager.IsProductInstalledExist(toProductId))
            {
                installResult.Success = false;
                return installResult;
            }

            return installResult;
        }

        /// <summary>
        /// Uninstalls by product code without minimizing or restoring the main window.
        /// </summary>
        public async Task<ActionResult> UninstallNativeAsync(string productCode, string productId)
        {
            var check = CheckPrecondition();
            if (!check.Success)
            {
                return check;
            }

            // Raised before isExecuting is set, after the precondition passed.
            OnBeforeUnInstallNative();

            InstallActionResult uninstallResult;
            isExecuting = true;
            try
            {
                executor = new InstallNativeExecutor(productId, sp);
                uninstallResult = await Task.Run(() =>
                {
                    executor.Exited += Executor_Exited;
                    return executor.Uninstall($"-ProductCode={productCode}");
                });
            }
            finally
            {
                isExecuting = false;
            }

            await OnAfterUnInstallNativeAsync(uninstallResult.ExitCode);

            // For an uninstall the check is inverted: success requires the product to be gone.
            if (uninstallResult.Success && ProductManager.IsProductInstalledExist(productId))
            {
                uninstallResult.Success = false;
                return uninstallResult;
            }

            return uninstallResult;
        }

        public async Task<ActionResult> UninstallAsync(string productId)
        {
            // Defaults to an uninstall that is not online.
            return await UninstallAsync(productId, false);
        }

        public async Task<ActionResult> UninstallAsync(string productId, bool isOnline)
        {
            var check = CheckPrecondition();
            if (!check.Success)
            {
                return check;
            }

            OnBeforeUnInstall();

            InstallActionResult uninstallResult;
            isExecuting = true;
            try
            {
                // Uninstall always uses the shell executor, with no check of downloaded files or
                // sign-in.
                executor = new InstallShellExecutor(productId, sp);
                uninstallResult = await Task.Run(() =>
                {
                    executor.Exited += Executor_Exited;
                    return executor.Uninstall("", isOnline);
                });
            }
            finally
            {
                isExecuting = false;
            }

            await OnAfterUnInstallAsync(uninstallResult.ExitCode);

            if (uninstallResult.Success && ProductManager.IsProductInstalledExist(productId))
            {
                uninstallResult.Success = false;
                return uninstallResult;
            }

            return uninstallResult;
        }

        /// <summary>
        /// Chooses the executor as an install does, but reports through the uninstall events, sends
        /// no install event and does not re-check the installed state.
        /// </summary>
        public async Task<ActionResult> ModifyAsync(string productId)
        {
            var check = CheckPrecondition();
            if (!check.Success)
            {
                return check;
            }

            OnBeforeUnInstall();

            InstallActionResult modifyResult;
            isExecuting = true;
            try
            {
                executor = await CreateInstallExecutorAsync(productId);
                if (executor == null)
                {
                    // OnBeforeUnInstall already minimized the window and no After handler will
                    // run, so it is restored here.
                    System.Windows.Application.Current.Restore();
                    return new ActionResult() { Success = false };
                }

                modifyResult = await Task.Run(() =>
                {
                    executor.Exited += Executor_Exited;
                    return executor.Modify("");
                });
            }
            finally
            {
                isExecuting = false;
            }

            await OnAfterUnInstallAsync(modifyResult.ExitCode);

            return modifyResult;
        }

        /// <summary>
        /// A blank or whitespace source id means a plain install of the target product.
        /// </summary>
        public async Task<ActionResult> InstallUpgradeAsync(string fromProductId,string toProductId)
        {
            if (string.IsNullOrWhiteSpace(fromProductId))
            {
                return await InstallAsync(toProductId);
            }

            return await InstallUpgradeForDiffProductAsync(fromProductId, toProductId);
        }

        /// <summary>
        /// A patch id goes through the normal install path as a package id.
        /// </summary>
        public async Task<ActionResult> InstallPatchAsync(string patchId)
        {
            return await InstallAsync(patchId);
        }

        /// <summary>
        /// Always uses the shell executor, without the local-file choice or sign-in made by
        /// CreateInstallExecutorAsync.
        /// </summary>
        public async Task<ActionResult> SelfUpgradeAsync(string fromProductId, string toProductId)
        {
            OnBeforeInstall();

            executor = new InstallShellExecutor(toProductId, sp);

            await RecordInstallAsync(executor);

            var selfUpgradeResult = await Task.Run(() =>
            {
                executor.Exited += Executor_Exited;
                string command = $"-UpgradeFrom={fromProductId}";
                return executor.SelfUpgrade(command);
            });

            await OnAfterInstallAsync(selfUpgradeResult.ExitCode, toProductId);
            return selfUpgradeResult;
        }

        /// <summary>
        /// The Hub offers no configure action.
        /// </summary>
        public Task<ActionResult> ConfigureAsync(string productId)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Called from Executor_Exited and from Dispose; the field ends null either way.
        /// </summary>
        public void Clear()
        {
            executor?.Dispose();
            executor = null;
        }

        /// <summary>
        /// Null when no executor is held.
        /// </summary>
        public string ExecutingProductId { get => executor?.ProductId; }

        /// <summary>
        /// Mirrors the local-file branches of CreateInstallExecutorAsync: true means an install can
        /// start from downloaded files without going online.
        /// </summary>
        public bool IsDownloadedFilesSupportInstall(string productId)
        {
            var package = PackageProvider.GetPackage(productId);

            if (package.Manifest.Metadata.UseShell)
            {
                var downloadedInstallation = DownloadManager.GetDownloadedInstallation(productId);
                return downloadedInstallation != null && File.Exists(downloadedInstallation.FullName);
            }
            else
            {
                return ValidateLegacyDownloadInstallFiles(productId);
            }
        }

        /// <summary>
        /// isExecuting covers the gap while the executor is being prepared; executor.IsRunning
        /// covers the run after that flag is reset.
        /// </summary>
        public bool IsExecutorRunning()
        {
            return isExecuting || (executor != null && executor.IsRunning);
        }

        private bool IsMsiRunning()
        {
            // True while msiexec is not free.
            return !WindowsOperation.IsMsiExecFree();
        }

        private bool IsShellRunning()
        {
            return WindowsOperation.IsMutexExisting(ShellMutexId);
        }
        
        private bool IsPendingRestart()
        {
            // A RunOnce record under the application's key means a restart is pending.
            return WindowsOperation.HasRunOnceRecord(EvlaRiaConsts.EvlaRiaRunOnceKey);
        }

        private void OnBeforeInstall()
        {
            MinimizeMainWindow();
            BeforeInstall?.Invoke(this, EventArgs.Empty);
        }

        private void OnBeforeUnInstall()
        {
            MinimizeMainWindow();
            BeforeUnInstall?.Invoke(this, EventArgs.Empty);
        }

        private void OnBeforeUnInstallNative()
        {
            BeforeUnInstall?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// ShowInTaskbar is set so the minimized window stays reachable until Restore is called.
        /// </summary>
        private void MinimizeMainWindow()
        {
            System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;
            System.Windows.Application.Current.MainWindow.ShowInTaskbar = true;
        }

        /// <summary>
        /// Restores the window, synchronizes unless the exit code is the cancel code, then raises
        /// AfterInstall with the code and product id.
        /// </summary>
        private async Task OnAfterInstallAsync(int exitCode, string productId)
        {
            System.Windows.Application.Current.Restore();

            if (exitCode != CancelClickedExitCode)
            {
                await ProductManager.Synchronize();
            }
            AfterInstall?.Invoke(this, new InstallEventArgs(exitCode, productId));
        }

        private async Task OnAfterUnInstallAsync(int exitCode)
        {
            System.Windows.Application.Current.Restore();

            if (exitCode != CancelClickedExitCode)
            {
                await ProductManager.Synchronize();
            }
            AfterUnInstall?.Invoke(this, new InstallEventArgs(exitCode));
        }

        /// <summary>
        /// No Restore here because the native uninstall never minimized the window.
        /// </summary>
        private async Task OnAfterUnInstallNativeAsync(int exitCode)
        {
           if (exitCode != CancelClickedExitCode)
            {
                await ProductManager.Synchronize();
            }
            AfterUnInstall?.Invoke(this, new InstallEventArgs(exitCode));
        }

        /// <summary>
        /// Raised by the executor when it ends; disposes it and nulls the field.
        /// </summary>
        private void Executor_Exited(object sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Selection order: a UseShell package with an existing downloaded file gets a native
        /// executor built from that file. A package without UseShell whose legacy files validate
        /// gets a shell executor. Anything else, such as a UseShell package whose download is
        /// missing, falls through to an online shell run that needs sign-in. It returns null when
        /// sign-in fails.
        /// </summary>
        private async Task<InstallExecutor> CreateInstallExecutorAsync(string productId)
        {
            var package = PackageProvider.GetPackage(productId);
            if (package.Manifest.Metadata.UseShell)
            {
                var downloadedInstallation = DownloadManager.GetDownloadedInstallation(productId);
                if (downloadedInstallation != null && File.Exists(downloadedInstallation.FullName))
                {
                    return new InstallNativeExecutor(productId, sp, downloadedInstallation);
                }
            }
            else
            {
                if (ValidateLegacyDownloadInstallFiles(productId))
                {
                    return new InstallShellExecutor(productId, sp);
                }
            }

            // Online installation.
            var isLoggedIn = LogonService.IsLogin
                || await LogonService.Login();
            
            if (!(isLoggedIn)) // login has wrong with username and password
            {
                return null;
            }

            return new InstallShellExecutor(productId, sp);
        }

        /// <summary>
        /// For a patch whose parent product is not installed, the parent's downloaded installation
        /// must also exist. For example, a patch of an uninstalled product with only the patch
        /// downloaded returns false. The package's own download must exist in every case.
        /// </summary>
        private bool ValidateLegacyDownloadInstallFiles(string productId)
        {
            var package = PackageProvider.GetPackage(productId);
            if (package.IsProductPatch(PackageProvider))
            {
                var parentPackage = package.GetPatchFor(PackageProvider);
                var isParentInstalled = parentPackage.IsProductInstalled(PackageProvider);

                // the parent product is not be installed.
                if (!isParentInstalled)
                {
                    var parentDownloadedInstallation = DownloadManager.GetDownloadedInstallation(parentPackage.GetPackageId());
                    if (parentDownloadedInstallation == null || !File.Exists(parentDownloadedInstallation.FullName))
                    {
                        return false;
                    }
                }
            }

            var downloadedInstallation = DownloadManager.GetDownloadedInstallation(productId);
            if (downloadedInstallation == null || !File.Exists(downloadedInstallation.FullName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns without sending anything when the executor or package is null.
        /// </summary>
        private async Task RecordInstallAsync(IInstallExecutor executor)
        {
            if (executor == null)
            {
                return;
            }
            
            var package = PackageProvider.GetPackage(executor.ProductId);
            if (package == null)
            {
                return;
            }

            // A shell run reports a plain install if the installation file is already downloaded,
            // otherwise a download-and-install event.
            if (executor is InstallShellExecutor)
            {
                var downloadedInstallation = DownloadManager.GetDownloadedInstallation(executor.ProductId);
                if (downloadedInstallation != null && File.Exists(downloadedInstallation.FullName))
                {
                    await StudioService.SendInstallEventAsync(package);
                }
                else
                {
                    await StudioService.SendDownloadAndInstallEventAsync(package);
                }
            }

            // A native run always reports a plain install; executors of other types send nothing.
            if (executor is InstallNativeExecutor)
            {
                await StudioService.SendInstallEventAsync(package);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Dispose pattern: only the disposing path drops sp, and Clear runs on both paths,
        /// including the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    sp = null;
                }

                // release the unmanaged objects
                Clear();

                // Later calls do nothing.
                disposedValue = true;
            }
        }

        ~InstallManager()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Disposal is complete, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
