/*
 * Runs a package's uninstaller as recorded under the Windows Uninstall registry key, in the subkey
 * named by the manifest's software-code detection value wrapped in braces. GetUninstallString
 * prefers SilentUninstallString over UninstallString and rereads the registry on every call.
 * GetExecuteFileEnd splits that string into the executable path and its arguments, and
 * GetStartInfo feeds both to a hidden process with redirected output. Uninstall checks that the
 * executable exists before running it and checks the install state after. When the uninstaller
 * file is gone, it deletes the registry entry and returns a warning instead of a failure.
 */
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using PelreLin.EvlaRia.Utility.Win32;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DetectionType = PelreLin.EvlaRia.Package.Interface.DetectionType;

namespace PelreLin.EvlaRia.Shell
{
    public class UninstallStringExecutor : ExeComponentInstallExecutor
    {
        #region Field
        /// <summary>
        /// With HKLM_UNINSTALL
        /// </summary>
        private readonly string HKLM_UNINSTALL = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// Silent silent param
        /// </summary>
        private readonly string SilentUninstallName = "SilentUninstallString";
        /// <summary>
        /// No silent param
        /// </summary>
        private readonly string UninstallName = "UninstallString";
        /// <summary>
        /// A bare file name, not a path, so validation accepts it by name, since File.Exists would
        /// look for it only relative to the working directory.
        /// </summary>
        private const string MsiExecName = "MsiExec.exe";
        #endregion

        #region Construct
        /// <summary>
        /// Initializes a new instance of the <see cref="UninstallStringExecutor" /> class.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="serviceProvider">The service provider.</param>
        public UninstallStringExecutor(IInstallPackage package, IServiceProvider serviceProvider) : base(package, serviceProvider) { }
        #endregion

        #region Property
        /// <summary>
        /// Value indicating whether this instance is support uninstall.
        /// </summary>
        /// <value><c>true</c> if this instance is support uninstall; otherwise, <c>false</c>.</value>
        public override bool IsSupportUninstall => !string.IsNullOrEmpty(GetUninstallString());
        #endregion

        #region Function
        /// <summary>
        /// Get process start info
        /// </summary>
        /// <returns></returns>
        protected override ProcessStartInfo GetStartInfo()
        {
            return new ProcessStartInfo
            {
                FileName = GetExecuteFileFullName(),
                Arguments = $"{GetArguments()} {GetLogArguments()}",
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
        }

        /// <summary>
        /// Returns an empty string when no uninstall string exists, so ValidateExecuteFileFullName
        /// then fails because File.Exists is false for an empty path.
        /// </summary>
        protected override string GetExecuteFileFullName()
        {
            string uninstallStr = GetUninstallString();

            if (!string.IsNullOrEmpty(uninstallStr))
            {
                return uninstallStr.Substring(0, GetExecuteFileEnd(uninstallStr)).Trim('"');
            }
            return string.Empty;
        }

        /// <summary>
        /// Where the uninstaller's path ends in the uninstall string: after its closing quote when
        /// quoted, else after ".exe" (an unquoted path may hold spaces, e.g. C:\Program Files\A\unins.exe /S),
        /// else at the first space or the end.
        /// </summary>
        private static int GetExecuteFileEnd(string uninstallStr)
        {
            if (uninstallStr.StartsWith("\""))
            {
                // If there is no closing quote, IndexOf gives -1 and this returns 0, so the path
                // is empty and the whole string becomes arguments.
                return uninstallStr.IndexOf('"', 1) + 1;
            }

            int exe = uninstallStr.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            int space = uninstallStr.IndexOf(' ');
            // The first ".exe" anywhere wins. For "MsiExec.exe /X{...}", exe is 4, so the end is 8
            // and the split is "MsiExec.exe" and " /X{...}". Without ".exe" or a space, the whole
            // string is the path.
            return exe >= 0 ? exe + 4 : space >= 0 ? space : uninstallStr.Length;
        }

        private bool ValidateExecuteFileFullName()
        {
            var execFile = GetExecuteFileFullName();
            LogService.Debug("GetExecuteFileFullName", "GetExecuteFileFullName : " + execFile);
            if (execFile.Equals(MsiExecName, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (File.Exists(execFile))
            {
                return true;
            }
            return false;
        }

        private string GetArguments()
        {
            string uninstallStr = GetUninstallString();

            if (!string.IsNullOrEmpty(uninstallStr))
            {
                // Everything after the uninstaller's path is the arguments, including the leading
                // space.
                return uninstallStr.Substring(GetExecuteFileEnd(uninstallStr));
            }
            return string.Empty;
        }
        /// <summary>
        /// Uninstall
        /// </summary>
        /// <param name="arguments">Uninstall arguments</param>
        /// <returns></returns>
        public override IResult Uninstall(string arguments)
        {
            try
            {
                this.OnProgressChanged(0);
                // A missing uninstaller means only a stale registry entry remains, so it is
                // removed and nothing is run.
                if (!ValidateExecuteFileFullName())
                {
                    RemoveUselessRegistry();
                    return WarningResult();
                }

                // Runs the process described by GetStartInfo through the base class and keeps its
                // exit code for the result.
                int exitCode = this.InstallInternal();
                this.OnProgressChanged(100);
                this.OnCompleted(string.Empty);

                // Success is judged by detection, not by exit code alone. A product still detected
                // is a failure unless its uninstaller has meanwhile disappeared, which again
                // counts as a stale entry.
                if (this.IsInstalled())
                {
                    if (!ValidateExecuteFileFullName())
                    {
                        RemoveUselessRegistry();
                        return WarningResult();
                    }
                    return new InstallResult
                    {
                        Success = false,
                        ExitCode = exitCode
                    };
                }
                // The product is no longer detected, so the base class maps the exit code to the
                // final result.
                return this.GetResult(exitCode);
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed result that carries only the message and no exit
                // code.
                LogService.Error("UninstallStringExecutor.Uninstall", ex.ToString());

                return new InstallResult
                {
                    Success = false,
                    Message = ex.Message
                };
            }
        }

        private IResult WarningResult()
        {
            var result = new InstallWarningResult
            {
                IsWarning = true,
                ExitCode = 1612,
            };
            result.Message = string.Format(Resources.UninstallWarningMessage, package.GetPackageNameWithVersion());
            return result;
        }

        private void RemoveUselessRegistry()
        {
            // Uses the same detection and key path as GetUninstallString(string). Without a
            // software-code detection, nothing is deleted.
            var detection = this.installPackage.Package.Manifest.InstallInfo.Detections.FirstOrDefault(i => i.Type == DetectionType.SoftwareCodeDetection);
            if (detection != null)
            {
                var prefix = detection.Value;
                // A detection value ABC gives ...\CurrentVersion\Uninstall\{ABC}.
                var regKeyPath = HKLM_UNINSTALL + "{" + prefix + "}";
                RegistryHelper.DeleteKeyTree(regKeyPath);
            }
        }

        private string GetUninstallString(string valueName)
        {
            var detection = this.installPackage.Package.Manifest.InstallInfo.Detections.FirstOrDefault(i => i.Type == DetectionType.SoftwareCodeDetection);
            if (detection != null)
            {
                var prefix = detection.Value;
                var regKeyPath = HKLM_UNINSTALL + "{" + prefix + "}";
                // Registry.GetValue returns null both for a missing key and, with this default,
                // for a missing value.
                var val = Registry.GetValue(regKeyPath, valueName, null);
                // On a 64-bit system, the default view may not show the entry, so a null result is
                // retried in the 64-bit registry view.
                if (val == null && Environment.Is64BitOperatingSystem)
                {
                    // Splits off the root name "HKEY_LOCAL_MACHINE" to pick the hive, and keeps
                    // the remainder as the subkey path.
                    var startKey = regKeyPath.Split('\\')[0];
                    var subKey = regKeyPath.Replace(startKey + "\\", "");
                    var hive = RegistryHelper.GetRegistryHive(startKey);
                    val = RegistryHelper.GetRegistry64Value(subKey, valueName, hive);
                }

                return val == null ? null : val.ToString();
            }
            return null;
        }

        /// <summary>
        /// An empty string counts as absent for both value names, and callers receive null rather
        /// than an empty string, which makes IsSupportUninstall false.
        /// </summary>
        private string GetUninstallString()
        {
            var silentUninstallString = GetUninstallString(SilentUninstallName);
            if (!string.IsNullOrEmpty(silentUninstallString))
            {
                return silentUninstallString;
            }
            var uninstallString = GetUninstallString(UninstallName);
            return string.IsNullOrEmpty(uninstallString) ? null : uninstallString;
        }
        #endregion
    }
}
