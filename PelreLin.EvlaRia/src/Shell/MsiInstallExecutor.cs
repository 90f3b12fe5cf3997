/*
 * Drives msiexec for an MSI package. Install does nothing but report 100% success when the product
 * or a higher version already counts as installed; otherwise it passes the package file. Uninstall
 * and Configure address the product by its braced product code. All three go through RunMsiExec,
 * which refuses to start after Cancel, writes a verbose log named after the install file, blocks
 * until msiexec exits and keeps its exit code. Exceptions are logged and come back as a failed
 * result that carries the message.
 */
using System;
using System.Diagnostics;
using System.IO;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// Runs msiexec quietly with a verbose log: /i for the package's .msi, /x by product code to
    /// remove it, /i by product code with new properties to configure it. The -Reboot switch
    /// becomes the REBOOT property.
    /// </summary>
    public class MsiInstallExecutor : InstallExecutor
    {
        /// <summary>
        /// Set by Cancel; an executor that has not started msiexec yet does not start it.
        /// </summary>
        protected bool isCancelInstall;

        public MsiInstallExecutor(IInstallPackage package, IServiceProvider serviceProvider) : base(package, serviceProvider)
        {
        }

        /// <summary>
        /// The msiexec option that takes the package file.
        /// </summary>
        protected virtual string InstallOption => "/i";

        /// <summary>
        /// Any braces are stripped and then added once, so "ABC" and "{ABC}" both give "{ABC}"; a
        /// null ProductCode gives "{}".
        /// </summary>
        private string BracedProductCode => "{" + ProductCode?.Trim('{', '}') + "}";

        public override IResult Install(string arguments)
        {
            // When this check succeeds, msiexec is not started and no log is written.
            if (IsInstalled() || IsHigherVersionInstalled())
            {
                OnProgressChanged(100);
                return new InstallResult { Success = true };
            }

            return RunMsiExec($"{InstallOption} \"{GetExecuteFileFullName()}\" {arguments}");
        }

        public override IResult Uninstall(string arguments)
        {
            return RunMsiExec($"/x {BracedProductCode} {arguments}");
        }

        public override IResult Configure(string arguments)
        {
            return RunMsiExec($"/i {BracedProductCode} {arguments}");
        }

        public override void Cancel()
        {
            isCancelInstall = true;
        }

        private IResult RunMsiExec(string command)
        {
            // The flag is read only here, before the process starts, so a Cancel that arrives
            // while msiexec runs does not stop it.
            if (isCancelInstall)
            {
                return new InstallResult { Success = false, ExitCode = 1602 };
            }

            try
            {
                OnStateChanged(string.Format(Resources.MsiInstallExecutorStatus, package.GetPackageNameWithVersion()));
                OnProgressChanged(0);

                string logsPath = InstallPathHelper.GetInstallLogsPath(GetDefaultLogsPath());
                Directory.CreateDirectory(logsPath);
                string log = Path.Combine(logsPath, package.Manifest.InstallInfo.InstallFile.FileName + ".log");
                // The argument order is the caller's command, /qn (no UI), the REBOOT property if
                // any, the execute arguments, and then the quoted verbose log path.
                var startInfo = new ProcessStartInfo("msiexec", $"{command} /qn {GetRebootProperty()} {GetExecuteArguments()} /l*v \"{log}\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                int exitCode;
                using (Process process = Process.Start(startInfo))
                {
                    // This blocks the calling thread until msiexec ends. Progress stays at 0 until
                    // then.
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }

                OnProgressChanged(100);
                OnCompleted(string.Empty);
                return new InstallResult { ExitCode = exitCode, Success = IsSuccess(exitCode) };
            }
            catch (Exception ex)
            {
                LogService.Error("MsiInstallExecutor.RunMsiExec", ex.ToString());
                return new InstallResult { Success = false, Message = ex.Message };
            }
        }

        private string GetRebootProperty()
        {
            // A configuration that is not an IInstallConfiguration2 is treated as None, which adds
            // no property. Any other mode appends its enum member name as the value.
            InstallRebootMode mode = (configuration as IInstallConfiguration2)?.RebootMode ?? InstallRebootMode.None;
            return mode == InstallRebootMode.None ? string.Empty : "REBOOT=" + mode;
        }
    }
}
