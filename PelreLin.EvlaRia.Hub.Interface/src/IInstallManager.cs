/*
 * Coordinates installs, uninstalls, changes, upgrades, patches, self-upgrades and configuration by
 * product id, each returning an ActionResult asynchronously. CheckPrecondition and
 * IsDownloadedFilesSupportInstall let callers test readiness first. ExecutingProductId,
 * IsInstalling and IsExecutorRunning report what is running. Before and after events bracket
 * installs and uninstalls, and the after events carry an InstallEventArgs exit code.
 */
using PelreLin.EvlaRia.Utility;
using System;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub.Interface
{
    /// <summary>
    /// normally, install means [Download if not exists] -> [run as msi] -> [install]
    /// </summary>
    public interface IInstallManager : IDisposable
    {
        event EventHandler<EventArgs> BeforeInstall;
        event EventHandler<InstallEventArgs> AfterInstall;

        event EventHandler<EventArgs> BeforeUnInstall;
        event EventHandler<InstallEventArgs> AfterUnInstall;

        string ExecutingProductId { get; }

        ActionResult CheckPrecondition();

        bool IsInstalling(string productId);

        bool IsExecutorRunning();

        Task<ActionResult> InstallAsync(string productId);

        Task<ActionResult> UninstallAsync(string productId);

        /// <summary>
        /// This overload mirrors the two-argument IInstallExecutor.Uninstall by adding an isOnline
        /// flag.
        /// </summary>
        Task<ActionResult> UninstallAsync(string productId, bool isOnline);

        /// <summary>
        /// Takes a product code as well as a product id.
        /// </summary>
        Task<ActionResult> UninstallNativeAsync(string productCode, string productId);

        Task<ActionResult> ModifyAsync(string productId);

        /// <summary>
        /// Upgrade and self-upgrade both take the current product id and the target product id.
        /// </summary>
        Task<ActionResult> InstallUpgradeAsync(string fromProductId, string toProductId);

        Task<ActionResult> InstallPatchAsync(string patchId);

        bool IsDownloadedFilesSupportInstall(string productId);

        Task<ActionResult> SelfUpgradeAsync(string fromProductId, string toProductId);

        Task<ActionResult> ConfigureAsync(string productId);
    }
}
