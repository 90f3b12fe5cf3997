/*
 * Runs install, uninstall and configure actions asynchronously, by installer file or by product
 * id, and returns an ActionResult for each. Events fire around installs and uninstalls and report
 * uninstall progress, and IsProcessing lets callers ask whether an action is under way.
 */
using PelreLin.EvlaRia.Utility;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public interface IInstallAgent
    {
        event EventHandler<EventArgs> BeforeInstall;
        event EventHandler<EventArgs> AfterInstall;
        event EventHandler<EventArgs> AfterUnInstall;
        event EventHandler<ProgressChangedEventArgs> OnUninstallProgressChanged;

        Task<ActionResult> InstallAsync(FileInfo file);
        Task<ActionResult> InstallAsync(String productId);
        Task<ActionResult> UninstallAsync(string productId);
        Task<ActionResult> ConfigureAsync(string productId);
        bool IsProcessing();
    }
}
