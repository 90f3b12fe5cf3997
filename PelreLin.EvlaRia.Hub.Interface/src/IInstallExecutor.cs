/*
 * Contract for running one product's installer. Each action takes an argument string and returns
 * an InstallActionResult synchronously. Exited and UninstallProgressChanged report the end of the
 * run and uninstall progress, and the executor is disposable, so callers release it when done.
 */
using PelreLin.EvlaRia.Utility;
using System;
using System.ComponentModel;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IInstallExecutor : IDisposable
    {
        event EventHandler<EventArgs> Exited;
        event EventHandler<ProgressChangedEventArgs> UninstallProgressChanged;
        string ProductId { get; }
        bool IsRunning { get; }

        InstallActionResult Install(string arguments);
        InstallActionResult InstallUpgrade(string arguments);
        InstallActionResult Uninstall(string arguments);
        /// <summary>
        /// This overload adds an isOnline flag, which the one-argument Uninstall does not take.
        /// </summary>
        InstallActionResult Uninstall(string arguments, bool isOnline);
        InstallActionResult Modify(string arguments);
        InstallActionResult Configure(string arguments);
        InstallActionResult SelfUpgrade(string arguments);
    }
}
