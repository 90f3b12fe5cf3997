/*
 * Shared install flow for executable installers; subclasses only choose how the process is
 * started. Install records the caller's arguments, then skips the run when detection finds the
 * product or a higher version, otherwise brackets InstallInternal with progress 0 and 100 and maps
 * the exit code to a result. Any exception becomes a failed result carrying the exception message.
 * Configure and Uninstall are not supported.
 */
using System;
using System.Diagnostics;
using System.IO;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.EvlaRia.Shell
{
    public abstract class ExeInstallExecutor : InstallExecutor
    {
        protected abstract ProcessStartInfo GetStartInfo();

        /// <summary>
        /// The arguments Install was given (a BeforeInstall plug-in may have set them); they follow
        /// the manifest's command line.
        /// </summary>
        protected string InstallArguments { get; private set; } = string.Empty;

        protected bool IsEnableLog
        {
            get
            {
                // This is the same builder test ExecutorFactory uses to choose
                // ExeComponentInstallExecutor; only a builder equal to "Delta", ignoring case,
                // enables the log option.
                var installerBuilder = package.Manifest.InstallInfo?.InstallFile.Builder;
                if (string.Equals(installerBuilder, "Delta", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            }
        }

        protected ExeInstallExecutor(
            IInstallPackage package,
            IServiceProvider serviceProvider) : base(package, serviceProvider)
        {
        }

        protected string GetLogArguments()
        {
            if (!IsEnableLog)
            {
                return string.Empty;
            }

            // The folder is created here before the installer starts, so the installer can write
            // its log into a directory that exists.
            var logsPath = InstallPathHelper.GetInstallLogsPath(GetDefaultLogsPath());
            if (!Directory.Exists(logsPath))
            {
                Directory.CreateDirectory(logsPath);
            }

            // For an install file named setup.exe this gives -log '<logs folder>\setup.exe.log'
            // inside single quotes.
            return $"-log '{Path.Combine(logsPath, package.Manifest.InstallInfo.InstallFile.FileName + ".log")}'";
        }

        public override IResult Install(string arguments)
        {
            // Stored before anything else runs, so InstallInternal sees the arguments even when
            // the detection checks come first; null becomes empty.
            InstallArguments = arguments ?? string.Empty;
            try
            {
                // This skip path reports 100 and success but raises no Completed event and starts
                // no process.
                if (IsInstalled() || IsHigherVersionInstalled())
                {
                    OnProgressChanged(100);
                    return new InstallResult() { Success = true };
                }

                OnProgressChanged(0);

                var exitCode = InstallInternal();
                OnProgressChanged(100);
                // Completed is raised with an empty message whatever the exit code was, before
                // GetResult decides success.
                OnCompleted(string.Empty);
                return GetResult(exitCode);
            }
            catch (Exception ex)
            {
                LogService.Error("ExeInstallExecutor.Install", ex.ToString());
                return new InstallResult() { Success = false, Message = ex.Message };
            }
        }

        public override IResult Configure(string arguments)
        {
            // Executable packages have no configure or uninstall path through this class; callers
            // must not route them here.
            throw new NotSupportedException();
        }

        public override IResult Uninstall(string arguments)
        {
            throw new NotSupportedException();
        }

        protected virtual int InstallInternal()
        {
            // Nothing is redirected, so the process output is not read; the call blocks until the
            // installer exits.
            var startInfo = GetStartInfo();
            startInfo.Arguments += " " + InstallArguments;
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Success follows IsSuccess, so reboot codes and ignored return codes also count as
        /// success.
        /// </summary>
        protected virtual IResult GetResult(int exitCode)
        {
            return new InstallResult()
            {
                ExitCode = exitCode,
                Success = IsSuccess(exitCode),
            };
        }
    }
}
