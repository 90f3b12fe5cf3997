/*
 * Uninstalls through the MSI install executor, overriding only its arguments and cancellation.
 */
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using System;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Reuses MsiInstallExecutor for uninstall; ExecutorFactory picks it unless the first detection
    /// is SoftwareCodeDetection.
    /// </summary>
    public class MsiUninstallExecutor : MsiInstallExecutor
    {
        public MsiUninstallExecutor(IInstallPackage package, IServiceProvider serviceProvider) : base(package, serviceProvider)
        {
        }

        public override string GetExecuteArguments()
        {
            // The really-suppress-reboot command becomes the whole argument string, and a null
            // command gives an empty string.
            var arguments = ShellArguments.RebootModeReallySuppressRebootCommand;
            return arguments ?? "";
        }

        /// <summary>
        /// Only sets the inherited isCancelInstall flag; this class does not read it.
        /// </summary>
        public override void Cancel() => isCancelInstall = true;
    }
}
