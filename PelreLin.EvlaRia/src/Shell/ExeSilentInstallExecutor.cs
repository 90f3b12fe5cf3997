/*
 * Starts the executable hidden, without the shell, using the manifest's silent command line; the
 * base InstallInternal appends the caller's arguments, waits for exit and reads no output.
 */
using PelreLin.EvlaRia.Shell.Interface;
using System;
using System.Diagnostics;

namespace PelreLin.EvlaRia.Shell
{
    public class ExeSilentInstallExecutor : ExeInstallExecutor
    {
        public ExeSilentInstallExecutor(IInstallPackage package, IServiceProvider serviceProvider)
            : base(package, serviceProvider)
        {
        }

        protected override ProcessStartInfo GetStartInfo()
        {
            return new ProcessStartInfo
            {
                FileName = GetExecuteFileFullName(),
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = SilentCommandLine ?? ""
            };
        }
    }
}
