/*
 * Base for all install executors. It resolves the package, the configuration and the install path
 * from the service provider when it is built, and it raises the state, progress and completed
 * events that subclasses fire through the On... methods. It also holds the steps shared by
 * subclasses. These steps fill the language placeholder into command lines, run package
 * detections, and compare against a higher installed version by upgrade code. They also resolve
 * where the installer file is, decide which exit codes mean success, and build the log folder
 * name. The InstallContext and InstallEnvironment services are looked up again on every access
 * rather than cached.
 */
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Detector;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Storage;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PelreLin.EvlaRia.Shell
{
    public abstract class InstallExecutor : IInstallExecutor
    {
        protected readonly IInstallPackage installPackage;
        protected readonly IPackage package;
        protected readonly IServiceProvider serviceProvider;
        protected readonly IInstallConfiguration configuration;
        protected string productInstallPath;
        protected string executeFilePath;
        /// <summary>
        /// LCID derived from the configuration's culture name; command lines instead use the shell
        /// settings' selected culture.
        /// </summary>
        protected int CultureID = 0;

        protected InstallExecutor(IInstallPackage installPackage, IServiceProvider serviceProvider)
        {
            // With a null argument the constructor returns early and leaves every field at its
            // default, so later members that read package or configuration will fail.
            if (installPackage == null || serviceProvider == null)
            {
                return;
            }

            this.installPackage = installPackage;
            this.package = installPackage.Package;
            this.serviceProvider = serviceProvider;
            // serviceProvider must already be assigned here, because InstallContext resolves
            // through it.
            this.configuration = this.InstallContext.Configuration;
            this.productInstallPath = configuration.InstallPath;
            this.CultureID = GetExecutorCultureId(configuration.CultureName);
        }

        public abstract IResult Configure(string arguments);

        public abstract IResult Install(string arguments);

        public abstract IResult Uninstall(string arguments);

        public virtual bool IsSupportUninstall
        {
            get
            {
                // Uninstall is offered only when the package yields a non-empty product code.
                return !string.IsNullOrEmpty(ProductCode);
            }
        }

        public string ProductCode => package.GetPackageProductCode();

        /// <summary>
        /// Each access asks the service provider again; the result is null when the service is
        /// missing or of another type.
        /// </summary>
        protected IInstallContext InstallContext => this.GetService<IInstallContext>();
        protected IInstallEnvironment InstallEnvironment => this.GetService<IInstallEnvironment>();

        public event EventHandler<InstallStateChangeEventArgs> ProgressStateChanged;

        public event EventHandler<ProgressEventArgs<int>> ProgressChanged;

        public event EventHandler<InstallStateChangeEventArgs> Completed;

        protected string CommandLine
        {
            get
            {
                var commandLine = package.Manifest.InstallInfo.InstallFile.CommandLine;
                return GetReplacedCommandLine(commandLine);
            }
        }

        protected string SilentCommandLine
        {
            get
            {
                var commandLine = package.Manifest.InstallInfo.InstallFile.SilentCommandLine;
                return GetReplacedCommandLine(commandLine);
            }
        }

        private string GetReplacedCommandLine(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
            {
                return string.Empty;
            }
            else if (commandLine.Contains(ShellConsts.LanguagePlaceholder))
            {
                // The LCID comes from the shell's selected culture, not from CultureID, so a
                // language change in the shell is seen the next time the command line is read.
                var shellSettings = this.GetService<IShellSettings>();
                int cultureID = GetExecutorCultureId(shellSettings.SelectedCulture.Name);
                // Every occurrence of the placeholder is replaced; a culture resolving to en-US,
                // for example, gives "1033".
                return commandLine.Replace(ShellConsts.LanguagePlaceholder, cultureID.ToString());
            }
            else
            {
                return commandLine;
            }
        }

        protected virtual void OnStateChanged(string message)
        {
            ProgressStateChanged?.Invoke(this, new InstallStateChangeEventArgs(message));
        }

        protected virtual void OnProgressChanged(int progress)
        {
            ProgressChanged?.Invoke(this, new ProgressEventArgs<int>(progress));
        }

        protected virtual void OnCompleted(string message)
        {
            Completed?.Invoke(this, new InstallStateChangeEventArgs(message));
        }

        private T GetService<T>()
            where T : class
        {
            return serviceProvider.GetService(typeof(T)) as T;
        }

        private int GetExecutorCultureId(string cultureName)
        {
            // The neutral name is matched against the cultures the package supports; when none
            // fits, the manifest's default language supplies the LCID.
            var culture = CultureConvertor.NeutralToSpecific(cultureName, package.Manifest.PackageStrings.SupportCultureNames());

            if (culture == null)
            {
                return CultureInfo.GetCultureInfo(package.Manifest.Metadata.DefaultLang).LCID;
            }
            else
                return culture.LCID;
        }

        public virtual IResult Install(string filePath, string arguments)
        {
            // The path stays on the instance, so later installs through Install(arguments) also
            // run this file.
            executeFilePath = filePath;
            return Install(arguments);
        }

        public virtual void Cancel()
        {
        }

        protected bool IsInstalled()
        {
            var detections = package.Manifest.InstallInfo.Detections;
            if (detections == null || !detections.Any())
            {
                return false;
            }

            // Only PackageDetection entries are evaluated and detections of other types are
            // ignored; one positive detection is enough.
            return detections.OfType<PackageDetection>()
                .Any(i => i.Detect());
        }

        protected virtual bool IsHigherVersionInstalled()
        {
            string upgradeCode = package.Manifest?.InstallInfo?.UpgradeCode;
            // Without an upgrade code no related product can be looked up, so the answer is false.
            if (!string.IsNullOrEmpty(upgradeCode))
            {
                var currentVersion = package.Manifest.Identity.Version;
                var relatedProducts = WindowsInstaller.GetRelatedProducts(upgradeCode);
                // Only the first related product is compared, even if Windows Installer reports
                // several.
                var relatedProductCode = relatedProducts.FirstOrDefault();
                if (string.IsNullOrEmpty(relatedProductCode))
                {
                    return false;
                }
                else
                {
                    // Braces are stripped for the registry lookup, while the Windows Installer
                    // fallback below receives the code with braces.
                    string productCode = relatedProductCode.TrimStart('{').TrimEnd('}');

                    string installedVersionString = Utility.Win32.RegistryHelper.GetProductDisplayVersionByRegistry(productCode);
                    if (string.IsNullOrEmpty(installedVersionString))
                    {
                        // The registry display version wins; the Windows Installer VersionString
                        // is used only when the registry has none.
                        installedVersionString = WindowsInstaller.GetProductInfo(relatedProductCode, "VersionString");
                    }

                    if (Version.TryParse(installedVersionString, out Version installedVersion)) 
                    { 
                        // Strictly greater: installed 2.1.0 against a current 2.0.5 is true, and
                        // an equal version is false, so a reinstall of the same version still
                        // runs; an unparsable version also ends as false.
                        return installedVersion > currentVersion;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Order: an explicit path from Install(filePath, ...), then the redist folder when
        /// offline, then the download location. Uses ExecuteFileName, or FileName (the file that was
        /// downloaded) when the manifest names none.
        /// </summary>
        protected virtual string GetExecuteFileFullName()
        {
            if (!string.IsNullOrWhiteSpace(executeFilePath))
            {
                return executeFilePath;
            }

            var fileName = package.Manifest.InstallInfo.InstallFile.ExecuteFileName ?? package.Manifest.InstallInfo.InstallFile.FileName;
            if (InstallContext.IsOfflineInstall)
            {
                return Path.Combine(InstallPathHelper.GetRedistDir(), fileName);
            }
            else
            {
                return GetDownloadFilePath(fileName);
            }
        }

        public virtual string GetExecuteArguments()
        {
            return string.Empty;
        }

        protected string GetDownloadFilePath(string fileName)
        {
            if (!InstallContext.UseShell)
            {
                //基于之前下载的安装文件
                var oldInstallFile = Path.Combine(configuration.SavingDownloadsDirectory, (
                    package.GetPackageInstallationName()), fileName);
                // A file saved by an earlier download under this package's installation name is
                // reused before the temp download folder is tried.
                if (File.Exists(oldInstallFile))
                {
                    return oldInstallFile;
                }
                return Path.Combine(InstallEnvironment.GetTempDownloadDirectory().FullName, fileName);
            }
            else
            {
                if (InstallContext.Configuration.IsSavingDownloads)
                {
                    // Inside the shell the path uses the product package's installation name plus
                    // the redist folder, and it is returned without checking that the file exists.
                    return Path.Combine(configuration.SavingDownloadsDirectory, (
                        InstallContext.ProductPackage.GetPackageInstallationName()), ShellConsts.RedistDir, fileName);
                }
                else
                {
                    return Path.Combine(InstallEnvironment.GetTempDownloadDirectory().FullName, fileName);
                }
            }
        }

        protected bool IsSuccess(int exitCode)
        {
            // 0: success; 1641 & 3010: success with reboot needed.
            if (exitCode == (int)InstallExitCode.ERROR_SUCCESS
                || exitCode == (int)InstallExitCode.ERROR_SUCCESS_REBOOT_INITIATED
                || exitCode == (int)InstallExitCode.ERROR_SUCCESS_REBOOT_REQUIRED)
            {
                return true;
            }
            else
            {
                // Exit code 1638 is accepted only for the one package id named in
                // VC_Redist_14_28_PackageId.
                if (exitCode == 1638)
                {
                    //VC_Redist_14_28_x64.exe fixed in 14.28.29334.24, we can ignore this error code.
                    if (string.Equals(package.GetPackageId(), VC_Redist_14_28_PackageId, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                //自定义的返回值为成功的情况处理
                if (package.Manifest.InstallInfo.InstallFile is IPackageInstallFile2 installFile2
                    && installFile2.IgnoredReturnCodes.Any(i => i == exitCode))
                {
                    // Reached only when the install file implements IPackageInstallFile2 and its
                    // IgnoredReturnCodes contains this exit code.
                    return true;
                }

                return false;
            }
        }

        protected string GetDefaultLogsPath()
        {
            var name = InstallContext.ProductPackage.Manifest.Metadata.Name;
            var version = InstallContext.ProductPackage.Manifest.Identity.Version;
            var dateTime = InstallationUtility.InstallLogsDateTimeName;
            // The folder name joins the product name, its version and the install timestamp, for
            // example Product_1.2.3_<stamp>, under the shared install logs folder.
            return Path.Combine(InstallationUtility.InstallLogsFolder, $"{name}_{version}_{dateTime}");
        }

        /// <summary>
        /// Compared with the package id case-insensitively in IsSuccess.
        /// </summary>
        protected static readonly string VC_Redist_14_28_PackageId = "ef9b3bb5bd38bc9969382220467f30cb";
    }
}
