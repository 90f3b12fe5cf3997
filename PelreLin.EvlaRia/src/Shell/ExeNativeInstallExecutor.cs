/*
 * Runs an executable with the manifest's normal, non-silent command line and checks the result
 * against detection. An exit code of 0 is trusted only when the package defines no detections;
 * otherwise the package must also be detected as installed.
 */
using PelreLin.EvlaRia.Package.Detector;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility.Interface;
using System;
using System.Diagnostics;
using System.Linq;

namespace PelreLin.EvlaRia.Shell
{
    public class ExeNativeInstallExecutor : ExeInstallExecutor
    {
        public ExeNativeInstallExecutor(IInstallPackage package, IServiceProvider serviceProvider)
            : base(package, serviceProvider)
        {
        }

        protected override ProcessStartInfo GetStartInfo()
        {
            return new ProcessStartInfo
            {
                FileName = GetExecuteFileFullName(),
                Arguments = CommandLine ?? ""
            };
        }

        protected bool IsInstalled(int exitCode)
        {
            var detections = package.Manifest.InstallInfo.Detections;
            // GetResult calls this only with exit code 0, so there the test comes down to whether
            // any detections exist.
            if (exitCode == 0
                && (detections == null || !detections.Any()))
            {
                // Not support detection, use return code only.
                return true;
            }

            return IsInstalled();
        }

        protected override IResult GetResult(int exitCode)
        {
            // A zero exit that detection cannot confirm is rewritten to ERROR_INSTALL_FAILURE
            // before the base result is built, so Success becomes false unless that code is listed
            // as ignored; non-zero codes pass through unchanged.
            if (exitCode == 0 && !IsInstalled(exitCode))
            {
                exitCode = (int)InstallExitCode.ERROR_INSTALL_FAILURE;
            }

            return base.GetResult(exitCode);
        }
    }
}
