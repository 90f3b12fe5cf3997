/*
 * Runs a product's installer executable to install, modify or upgrade it, and removes a product
 * through Windows Installer calls to uninstall it, turning each outcome into an
 * InstallActionResult. The executable paths build a space-prefixed argument string, start the
 * process through the base class Start, and call Clear in their finally blocks; only Install
 * records a successful result in the product repository. Uninstall swaps msi.dll's UI settings,
 * registers OnExternalUI, and asks Windows Installer to set the product absent, restoring the
 * previous UI settings afterwards. During that call, progress messages flow from OnExternalUI
 * through ParseProgressString and HandleProgressFields into OnProgressChanged, with the progress
 * properties carrying state from one message to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Hub.Interface;

namespace PelreLin.EvlaRia.Hub
{
    internal class InstallNativeExecutor : InstallExecutor
    {
        /// <summary>
        /// Windows dialog result codes returned from OnExternalUI: IDOK lets Windows Installer
        /// continue, and IDCANCEL asks it to cancel.
        /// </summary>
        protected const int IDOK = 1;
        protected const int IDCANCEL = 2;
        protected const int IDABORT = 3;

        private readonly string REBOOT_OPTION = "REBOOT=ReallySuppress";
        private readonly string LACK_INSTALLATION = "Lack of Installation";
        private readonly string ARG_PRODUCTCODE = "-ProductCode";

        /// <summary>
        /// FIELD_LENGTH caps how many progress fields ParseProgressString keeps, FIELD_DIRECTION is
        /// the index of the direction field in the parsed array, PROGRESS_COMPLETED scales tick
        /// counts to a percentage, and START_INDEX steps past the colon and the one whitespace
        /// after it.
        /// </summary>
        private readonly int FIELD_LENGTH = 4;
        private readonly int FIELD_DIRECTION = 2;
        private readonly int PROGRESS_COMPLETED = 100;
        private readonly int START_INDEX = 2;

        /// <summary>
        /// The installer executable stays null when the two-argument constructor is used, so
        /// Install, Modify and InstallUpgrade then fail inside their try blocks and return a
        /// failure result; Uninstall never reads it.
        /// </summary>
        private readonly FileInfo installation;
        /// <summary>
        /// OnExternalUI as handed to msi.dll, held here so the collector cannot take the delegate
        /// while the uninstall still calls it.
        /// </summary>
        private MsiInstallUIHandler externalUIHandler;
        /// <summary>
        /// Progress state is kept between OnExternalUI callbacks: a reset message sets the total
        /// and direction, and later increment messages move ProgressValue against them.
        /// TotalProgress starts at 100, so an increment that arrives before any reset still has a
        /// nonzero divisor.
        /// </summary>
        private protected bool IsForwardProgress { get; set; }
        private protected bool IsBackwardProgress { get; set; }
        /// <summary>
        /// Read by OnExternalUI after each progress message; when it is true, the callback returns
        /// IDCANCEL instead of IDOK.
        /// </summary>
        private protected bool IsCancelInstall { get; set; }
        private protected int TotalProgress { get; set; } = 100;
        private protected int ProgressValue { get; set; }

        public InstallNativeExecutor(string productId, IServiceProvider sp) : base(productId, sp)
        {
        }

        public InstallNativeExecutor(string productId, IServiceProvider sp, FileInfo installation) : base(productId, sp)
        {
            this.installation = installation;
        }

        public override InstallActionResult Install(string arguments)
        {
            try
            {
                // A missing installer file returns a failure without starting a process, and Clear
                // in the finally block still runs.
                if (!File.Exists(installation.FullName))
                {
                    return new InstallActionResult()
                    {
                        Success = false,
                        Message = LACK_INSTALLATION,
                        ExitCode = (int)MsiError.E_RETURN_FILENOTFOUND
                    };
                }

                // Each built fragment starts with its own space, but the caller's arguments are
                // appended as given, so they need a leading space to stay a separate token. The
                // order is Culture, Owner, VersionStatus, the optional patch arguments, then the
                // caller's arguments.
                System.Text.StringBuilder argumentsSb = new System.Text.StringBuilder();
                argumentsSb.Append(string.Format(" -Culture={0}", Settings.SelectedCulture));
                argumentsSb.Append(" -Owner=EvlaRia");
                argumentsSb.Append(string.Format(" -VersionStatus={0}", GetProductVersionStatus(productId)));
                AppendArgumentForPatchInstall(argumentsSb);
                argumentsSb.Append(arguments);

                System.Diagnostics.ProcessStartInfo procStart = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = installation.FullName,
                    Arguments = argumentsSb.ToString(),
                };
                InstallActionResult result = Start(procStart);
                // Only a successful result reaches the repository, because SaveToDatabase returns
                // early on failure.
                SaveToDatabase(result);
                return result;
            }
            catch (Exception ex)
            {
                LogService.Error("InstallNativeExecutor.Install()", "Install error: " + ex.Message);
                // Every failure, whether thrown or returned, uses the E_RETURN_FILENOTFOUND exit
                // code; the exception message carries the detail.
                return new InstallActionResult()
                {
                    Success = false,
                    Message = ex.Message,
                    ExitCode = (int)MsiError.E_RETURN_FILENOTFOUND
                };
            }
            finally
            {
                Clear();
            }
        }

        /// <summary>
        /// Adds the online mode, server URL and download location only when the package is a
        /// product patch, GetPatchFor returned a package whose product is not installed, and the
        /// manifest sets UseShell. A null package throws here, and Install's catch block handles
        /// it.
        /// </summary>
        private void AppendArgumentForPatchInstall(System.Text.StringBuilder argsSb)
        {
            IPackage package = PackageProvider.GetPackage(productId);
            var patch = package.GetPatchFor(PackageProvider);
            if (package.IsProductPatch(PackageProvider) && patch != null && !patch.IsProductInstalled(PackageProvider) && package.Manifest.Metadata.UseShell)
            {
                var hubEnv = sp.GetService(typeof(IHubEnvironment)) as IHubEnvironment;
                // Offline is chosen both when the network is down and when no IHubEnvironment
                // service is registered.
                var isOnlineMode = (hubEnv != null && hubEnv.IsNetworkConnected) ? "Online" : "Offline";
                argsSb.Append(" -OnlineMode=" + isOnlineMode);
                argsSb.Append(" -ServerUrl=" + WebService.BaseUrl);
                AppendDownloadLocationArgument(argsSb);
            }
        }

        public override InstallActionResult Uninstall(string arguments)
        {
            return Uninstall(arguments, false);
        }

        public override InstallActionResult Uninstall(string arguments, bool isOnline)
        {
            // previousUI is passed by ref to both MsiSetInternalUI calls, so the window handle
            // saved here is the one restored in finally.
            MsiInstallUIHandler previousUIHandler = null;
            System.IntPtr previousUI = System.IntPtr.Zero;
            MsiInstallUILevel previousUILevel = MsiInterop.MsiSetInternalUI(MsiInstallUILevel.Default, ref previousUI);

            try
            {
                // The product code is resolved before the handler is registered, so a lookup
                // failure jumps to catch before this call sets externalUIHandler.
                string productCode = GetProductCode(arguments);
                externalUIHandler = OnExternalUI;
                // The return value is the handler that was installed before, kept so that finally
                // can put it back.
                previousUIHandler = MsiInterop.MsiSetExternalUI(externalUIHandler,
                    MsiInstallLogModes.FatalExit | MsiInstallLogModes.Error | MsiInstallLogModes.Warning | MsiInstallLogModes.User |
                    MsiInstallLogModes.ActionStart | MsiInstallLogModes.ActionData | MsiInstallLogModes.Progress | MsiInstallLogModes.CommonData,
                    System.IntPtr.Zero);
                // The product code is wrapped in braces, so it must be supplied without them; for
                // example "-ProductCode=ABC" becomes "{ABC}", and an empty code from
                // GetProductCodeById is sent as "{}". Setting the state to Absent removes the
                // product, and REBOOT=ReallySuppress keeps Windows Installer from restarting the
                // machine.
                MsiError result = MsiInterop.MsiConfigureProductEx($"{{{productCode}}}", MsiInstallLevel.Default, MsiInstallState.Absent, REBOOT_OPTION);
                if (result == MsiError.SUCCESS)
                {
                    return new InstallActionResult()
                    {
                        Success = true,
                        ExitCode = (int)result
                    };
                }
                else
                {
                    // The Windows Installer error appears only in Message, as its enum name or as
                    // its number if the enum has no such member; ExitCode is fixed.
                    return new InstallActionResult()
                    {
                        Success = false,
                        ExitCode = (int)MsiError.E_RETURN_FILENOTFOUND,
                        Message = result.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                LogService.Error("InstallNativeExecutor.Uninstall()", "Uninstall error: " + ex.Message);
                return new InstallActionResult()
                {
                    Success = false,
                    Message = ex.Message,
                    ExitCode = (int)MsiError.E_RETURN_FILENOTFOUND
                };
            }
            finally
            {
                // Reinstalling the previous handler (none, usually) with no log modes detaches
                // OnExternalUI before the internal UI level is restored.
                if (externalUIHandler != null)
                {
                    MsiInterop.MsiSetExternalUI(previousUIHandler, MsiInstallLogModes.None, System.IntPtr.Zero);
                }
                MsiInterop.MsiSetInternalUI(previousUILevel, ref previousUI);
                // ExecutorExit runs after the UI settings are restored, whether the uninstall
                // succeeded, failed or threw.
                ExecutorExit();
            }
        }

        public override InstallActionResult Modify(string arguments)
        {
            try
            {
                if (!File.Exists(installation.FullName))
                {
                    return new InstallActionResult()
                    {
                        Success = false,
                        Message = LACK_INSTALLATION,
                        ExitCode = (int)MsiError.E_RETURN_FILENOTFOUND
                    };
                }

                System.Text.StringBuilder argumentsSb = new System.Text.StringBuilder();
                // Modify puts -Action=Modify first and, unlike Install, adds no patch arguments
                // and writes nothing to the repository.
                argumentsSb.Append(" -Action=Modify");
                argumentsSb.Append(string.Format(" -Culture={0}", Settings.SelectedCulture));
                argumentsSb.Append(" -Owner=EvlaRia");
                argumentsSb.Append(string.Format(" -VersionStatus={0}", GetProductVersionStatus(productId)));
                argumentsSb.Append(arguments);

                System.Diagnostics.ProcessStartInfo procStart = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = installation.FullName,
                    Arguments = argumentsSb.ToString(),
                };
                return Start(procStart);
            }
            catch (Exception ex)
            {
                LogService.Error("InstallNativeExecutor.Modify()", "Modify error: " + ex.Message);
                return new InstallActionResult()
                {
                    Success = false,
                    Message = ex.Message,
                    ExitCode = (int)MsiError.E_RETURN_FILENOTFOUND
                };
            }
            finally
            {
                Clear();
            }
        }

        public override InstallActionResult InstallUpgrade(string arguments)
        {
            System.Text.StringBuilder argumentsSb = new System.Text.StringBuilder();
            // RunInstallUpgrade places this VersionStatus fragment after -Action, Culture and
            // Owner, and the caller's arguments follow it.
            argumentsSb.Append(string.Format(" -VersionStatus={0}", GetProductVersionStatus(productId)));
            argumentsSb.Append(arguments);
            return RunInstallUpgrade(argumentsSb.ToString());
        }

        public override InstallActionResult SelfUpgrade(string arguments)
        {
            throw new NotSupportedException();
        }

        private InstallActionResult RunInstallUpgrade(string arguments)
        {
            try
            {
                if (!File.Exists(installation.FullName))
                {
                    return new InstallActionResult()
                    {
                        Success = false,
                        Message = LACK_INSTALLATION,
                        ExitCode = (int)MsiError.E_RETURN_FILENOTFOUND
                    };
                }

                System.Text.StringBuilder argumentsSb = new System.Text.StringBuilder();
                argumentsSb.Append(" -Action=Install");
                argumentsSb.Append(string.Format(" -Culture={0}", Settings.SelectedCulture));
                argumentsSb.Append(" -Owner=EvlaRia");
                argumentsSb.Append(arguments);

                System.Diagnostics.ProcessStartInfo procStart = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = installation.FullName,
                    Arguments = argumentsSb.ToString(),
                };
                return Start(procStart);
            }
            catch (Exception ex)
            {
                LogService.Error("InstallNativeExecutor.InstallUpgrade()", "InstallUpgrade error: " + ex.Message);
                return new InstallActionResult()
                {
                    Success = false,
                    Message = ex.Message,
                    ExitCode = (int)MsiError.E_RETURN_FILENOTFOUND
                };
            }
            finally
            {
                Clear();
            }
        }

        /// <summary>
        /// Looks for a space-separated token of the form -ProductCode=value, comparing the key
        /// without regard to case; for " -ProductCode=ABC -X=1" the leading empty token and -X are
        /// skipped and "ABC" is returned. A token with more than one '=' does not match. When no
        /// token is found or its value is blank, the code falls back to the package manifest.
        /// </summary>
        private String GetProductCode(string arguments)
        {
            string productCode = string.Empty;
            if (!string.IsNullOrWhiteSpace(arguments))
            {
                var args = arguments.Split(' ');
                foreach (var arg in args)
                {
                    var argFields = arg.Split('=');
                    if (argFields.Length == 2 && string.Equals(argFields[0], ARG_PRODUCTCODE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        productCode = argFields[1];
                        break;
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(productCode))
            {
                productCode = GetProductCodeById(ProductId);
            }

            return productCode;
        }

        /// <summary>
        /// A missing package throws FileNotFoundException, which Uninstall turns into a failure
        /// result, and a package without an MsiProductCode detection yields an empty string. Only
        /// the first matching detection is used.
        /// </summary>
        private String GetProductCodeById(string productId)
        {
            IPackage package = PackageProvider.GetPackage(productId);
            if (package == null)
            {
                throw new FileNotFoundException();
            }
            IPackageDetection detection = package.Manifest.InstallInfo.Detections.FirstOrDefault(i => i.Type == DetectionType.MsiProductCode);
            if (detection == null)
            {
                return string.Empty;
            }

            return detection.Value;
        }

        private void SaveToDatabase(InstallActionResult result)
        {
            if (!result.Success)
            {
                return;
            }
            var package = PackageProvider.GetPackage(productId);
            // InstallPath is left empty and the date is in UTC; VersionStatus is queried again
            // here, after the installer has run.
            InstallationManager.ProductRepo.AddProduct(new ProductEntity()
            {
                InstallPath = string.Empty,
                InstallDate = DateTime.UtcNow,
                ProductId = productId,
                ProductName = package.Manifest.Metadata.Name,
                CategoryId = package.Manifest.Identity.CategoryId.ToString(),
                Platform = package.Manifest.Identity.Platform,
                Arch = package.Manifest.Identity.Arch,
                Version = package.Manifest.Identity.Version,
                InstallStatus = (int)ProductInstallState.Installed,
                VersionStatus = (int)GetProductVersionStatus(productId)
            });
        }

        private int OnExternalUI(System.IntPtr context, uint messageType, string message)
        {
            // MessageTypeMask keeps only the message-type bits of messageType and drops the flag
            // bits packed alongside them.
            switch ((MsiInstallMessage)(MsiInterop.MessageTypeMask & messageType))
            {
                // Action data messages are accepted and ignored.
                case MsiInstallMessage.ACTIONDATA:
                    return IDOK;
                case MsiInstallMessage.PROGRESS:
                    var progressMessages = ParseProgressString(message);
                    // ParseProgressString returns an array, but its first slot is null when the
                    // message held no matching group, and such messages are acknowledged without
                    // touching the progress state.
                    if (progressMessages == null || progressMessages[0] == null)
                    {
                        return IDOK;
                    }

                    HandleProgressFields(progressMessages);
                    // IsCancelInstall is checked after each progress message, so a cancel request
                    // takes effect on the next progress tick.
                    if (!IsCancelInstall)
                    {
                        return IDOK;
                    }
                    return IDCANCEL;
            }
            // Returning 0 tells Windows Installer that the handler did not process the message;
            // this covers the error, warning, user and action-start messages registered in
            // Uninstall.
            return 0;
        }

        /// <summary>
        /// fields[0] is the progress type: "0" resets, "1" reports an increment, and other types
        /// are ignored. For a reset, fields[1] is the total tick count and fields[2] is the
        /// direction.
        /// </summary>
        private void HandleProgressFields(string[] fields)
        {
            switch (fields[0])
            {
                case "0":
                    TotalProgress = int.Parse(fields[1], CultureInfo.InvariantCulture);
                    IsForwardProgress = fields[FIELD_DIRECTION] == "0";
                    IsBackwardProgress = fields[FIELD_DIRECTION] == "1";
                    // For example, the reset fields "0", "2000", "0" give forward progress
                    // starting at 0 and report 0; with direction "1", progress starts at 2000 and
                    // reports 100, then counts down.
                    ProgressValue = IsForwardProgress ? 0 : TotalProgress;
                    if (TotalProgress != 0)
                    {
                        OnProgressChanged(ProgressValue * PROGRESS_COMPLETED / TotalProgress);
                    }
                    break;
                case "1":
                    // For example, with a total of 2000, forward direction and ProgressValue 500,
                    // an increment of "500" gives 1000 and reports 1000 * 100 / 2000 = 50; in
                    // backward mode the same increment subtracts. The zero check avoids dividing
                    // by a reset total of 0.
                    if (TotalProgress != 0)
                    {
                        int advancedValue = int.Parse(fields[1], CultureInfo.InvariantCulture);
                        int advancedValueDir = IsForwardProgress ? advancedValue : (-1) * advancedValue;
                        ProgressValue = ProgressValue + advancedValueDir;
                        OnProgressChanged(ProgressValue * PROGRESS_COMPLETED / TotalProgress);
                    }
                    break;
            }
        }

        /// <summary>
        /// Pulls the value of each "n: value " group from a progress message, in order, into an
        /// array of four slots; for "1: 1 2: 500 3: 0 " the result is "1", "500", "0" and null. The
        /// pattern needs one digit before the colon, one whitespace, digits and trailing
        /// whitespace, so a last group with nothing after it, or a negative value, is not captured.
        /// </summary>
        private String[] ParseProgressString(string s)
        {
            string[] results = new string[FIELD_LENGTH];

            System.Text.RegularExpressions.Regex rxProgress = new System.Text.RegularExpressions.Regex("\\d:\\s\\d+\\s");
            System.Text.RegularExpressions.MatchCollection mcProgress = rxProgress.Matches(s);

            int i = 0;
            foreach (System.Text.RegularExpressions.Match mProgress in mcProgress)
            {
                // Once four values are filled, the next match ends parsing with the first four
                // kept.
                if (i >= FIELD_LENGTH)
                {
                    return results;
                }
                // IndexOf finds the colon, START_INDEX steps past it and the single space, and
                // Trim drops the trailing whitespace that the pattern included.
                results[i++] = mProgress.Value
                    .Substring(mProgress.Value.IndexOf(":", StringComparison.OrdinalIgnoreCase) + START_INDEX)
                    .Trim();
            }

            return results;
        }

        /// <summary>
        /// Wraps a percentage in ProgressChangedEventArgs with no user state and passes it to
        /// OnUninstallProgressChanged. In this class it is called only from HandleProgressFields,
        /// during Uninstall.
        /// </summary>
        protected void OnProgressChanged(int progress)
        {
            OnUninstallProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(progress, null));
        }
    }
}
