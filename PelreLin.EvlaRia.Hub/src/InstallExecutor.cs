/*
 * Base for Hub executors that run an external installer process for one product, resolving its
 * collaborators from a service provider. Subclasses build a ProcessStartInfo, often adding the
 * download path through AppendDownloadLocationArgument, and pass it to Start. Start blocks until
 * the process ends, maps the exit code to an InstallActionResult, and then raises Exited and
 * releases the process whether the run succeeded or threw. Helpers look up package metadata,
 * version status and the main window state. IsRunning reflects the shared process field, which is
 * only non-null while Start is running.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using PelreLin.EvlaRia.Hub.Assets;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Web;
using WPF.Extension.Library.Controls;

namespace PelreLin.EvlaRia.Hub
{
    public abstract class InstallExecutor : IInstallExecutor, IDisposable, ICleanup
    {
        protected readonly IServiceProvider sp;

        protected string productId;

        /// <summary>
        /// Set by Start and cleared in its finally block through Clear, so it is non-null only
        /// while a run is under way.
        /// </summary>
        protected Process process;

        private bool _disposed;

        public event EventHandler<EventArgs> Exited;

        public event EventHandler<ProgressChangedEventArgs> UninstallProgressChanged;

        protected InstallExecutor(string productId, IServiceProvider sp)
        {
            this.productId = productId;
            this.sp = sp;
        }

        protected void AppendDownloadLocationArgument(StringBuilder argsSb)
        {
            if (argsSb == null) return;

            // A path with spaces must be quoted so the installer reads it as one argument; a path
            // without spaces is appended bare.
            if (Settings.DownloadLocation.Contains(" "))
            {
                string value = Settings.DownloadLocation;
                // Under Windows command-line parsing, a backslash right before the closing quote
                // would escape that quote. Every backslash is doubled, for example C:\My Files\
                // becomes "C:\\My Files\\".
                if (value.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
                    value = value.Replace("\\", "\\\\");
                argsSb.Append(" -DownloadPath=\"" + value + "\"");
                return;
            }
            argsSb.Append(" -DownloadPath=" + Settings.DownloadLocation);
        }

        public void OnUninstallProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.UninstallProgressChanged?.Invoke(sender, e);
        }

        public bool IsRunning
        {
            // False both before Start runs and after it finishes, because Start's finally block
            // nulls the field.
            get { return process != null && !process.HasExited; }
        }

        public string ProductId
        {
            get => productId;
        }

        /// <summary>
        /// Resolves on every call and yields null when the provider has no registration or the
        /// registered object is not a T, so each property below is looked up again on each access.
        /// </summary>
        protected T GetService<T>() where T : class
        {
            return sp.GetService(typeof(T)) as T;
        }

        protected IPackageProvider PackageProvider => this.GetService<IPackageProvider>();

        protected InstallationManager InstallationManager => this.GetService<InstallationManager>();

        protected WebService WebService => this.GetService<WebService>();

        protected IHubSettings Settings => this.GetService<IHubSettings>();

        protected ReleaseNotesProvider ReleaseNotesProvider => this.GetService<ReleaseNotesProvider>();

        protected bool IsRequireAdmin()
        {
            var package = this.PackageProvider.GetPackage(this.ProductId);
            var metadata = package?.Manifest?.Metadata;
            // A package, manifest or metadata that cannot be found counts as not needing
            // elevation.
            if (metadata == null)
                return false;
            return metadata.IsRequireAdmin;
        }

        protected InstallActionResult Start(ProcessStartInfo startInfo)
        {
            if (startInfo == null)
                throw new ArgumentNullException(nameof(startInfo));

            try
            {
                this.process = new Process();
                // Lets the Process object raise its Exited event when the installer process ends.
                this.process.EnableRaisingEvents = true;
                this.process.StartInfo = startInfo;

                this.process.Start();
                NativeMethods.SetForegroundWindow(process.MainWindowHandle);
                // Blocks the calling thread until the installer ends, so Start should not be
                // called from the UI thread, which the dispatcher calls below also rely on.
                this.process.WaitForExit();

                var result = new InstallActionResult
                {
                    Success = process.ExitCode == 0 || process.ExitCode == 1641 || process.ExitCode == 3010, //1641 [ERROR_SUCCESS_REBOOT_INITIATED] The requested operation completed successfully; the system will be restarted so the changes can take effect. 3010 [ERROR_SUCCESS_REBOOT_REQUIRED]  The requested operation completed successfully; the changes will not take effect until the system is restarted.
                    Message = string.Empty,
                    ExitCode = process.ExitCode
                };

                return result;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // The installer needs elevation the current process lacks; the user is warned,
                // then the exception is still rethrown to the caller.
                if (ex.NativeErrorCode == 740 /*ERROR_ELEVATION_REQUIRED*/)
                {
                    Application.Current.Dispatcher.Invoke(() => //This statement need to be invoked from UI thread
                    {
                        ModernMessageBox.ShowWarning(
                            Resource.ModernMessageBoxWarningCaption,
                            Resource.Win32ExceptionRequiresElevationMsg);
                    });
                }
                LogService.Error(nameof(InstallExecutor) + "." + nameof(Start), ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                LogService.Error(nameof(InstallExecutor) + "." + nameof(Start), ex.Message);
                throw;
            }
            finally
            {
                // Runs on success and on failure: Exited fires while the process object is still
                // held, and only afterwards does Clear dispose it.
                ExecutorExit();
                Clear();
            }
        }

        protected void SetHubState(WindowState state)
        {
            // When no Dispatcher is registered, the window state is left unchanged.
            var dispatcher = this.GetService<Dispatcher>();
            dispatcher?.Invoke(new Action(() => //This statement need to be synchronous with the invocation
            {
                var main = Application.Current.MainWindow;
                main.WindowState = state;
                main.Activate();
            }));
        }

        protected void ExecutorExit()
        {
            Exited?.Invoke(this, EventArgs.Empty);
        }

        protected VersionStatus GetProductVersionStatus(string productId)
        {
            try
            {
                // Only the InstallationManager2 implementation exposes repositories. Saved product
                // info is checked before the product entity, and the first match decides the
                // status.
                if (this.InstallationManager is InstallationManager2 im)
                {
                    var productInfo = im.ProductInfoRepo.LoadAllProductInfo().FirstOrDefault(i => i.ProductId == productId);
                    if (productInfo != null)
                        return (VersionStatus)productInfo.VersionStatus;

                    var productEntity = im.ProductRepo.GetProduct(productId);
                    if (productEntity != null)
                        return (VersionStatus)productEntity.VersionStatus;
                }
                // Unknown products, other manager types and lookup errors all count as Latest.
                return VersionStatus.Latest;
            }
            catch (Exception ex)
            {
                LogService.Error(ex);
                return VersionStatus.Latest;
            }
        }

        public abstract InstallActionResult Install(string arguments);

        public abstract InstallActionResult InstallUpgrade(string arguments);

        public abstract InstallActionResult Uninstall(string arguments);

        public abstract InstallActionResult Uninstall(string arguments, bool isOnline);

        public abstract InstallActionResult Modify(string arguments);

        public abstract InstallActionResult SelfUpgrade(string arguments);

        /// <summary>
        /// The Hub's executors have no configure action.
        /// </summary>
        public InstallActionResult Configure(string arguments)
        {
            throw new NotSupportedException();
        }

        public virtual void Clear()
        {
            // Also called at the end of each Start, so the executor can run another process
            // afterwards.
            process?.Dispose();
            process = null;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless.
            if(_disposed) return;

            if (disposing)
            {
                if (process != null)
                    process.Dispose();
                process = null;
            }

            // Note disposing has been done.
            _disposed = true;
        }
 
      
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
