/*
 * Fixed strings shared across the shell: view names, folder and file names, placeholder tokens,
 * and command-line switches with their values, plus an enumeration of run modes. The values are
 * static readonly fields rather than const, so they are read at run time instead of being copied
 * into callers. For the same reason they cannot be used as switch case labels or attribute
 * arguments.
 */
using System;

namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// Shell 常量
    /// </summary>
    public static class ShellConsts
    {
        /// <summary>
        /// The name includes the .exe extension, while Process.ProcessName reports names without
        /// one, so any comparison against it must account for that.
        /// </summary>
        public static readonly string JalteRioShellProcessName = "Setup.exe";

        /// <summary>
        /// View names are plain strings matched by value, the same kind that IShellViewManager.Goto
        /// takes and CurrentView returns.
        /// </summary>
        public static readonly string ShellCustomizeView = "CustomizeView";

        public static readonly string ShellLocationView = "LocationView";
        public static readonly string ShellLicenseView = "LicenseView";

        public static readonly string ShellInstallingView = "InstallingView";
        public static readonly string ShellUninstallingView = "UninstallingView";
        public static readonly string ShellModifyingView = "ModifyingView";
        public static readonly string ShellUpgradingView = "UpgradingView";

        public static readonly string ShellResultView = "ResultView";

        public static readonly string ShellAbortView = "AbortView";

        public static readonly string ShellPreviewView = "PreviewView";

        /// <summary>
        /// These are folder names only, with no separators or root, so callers combine them with a
        /// base directory.
        /// </summary>
        public static readonly string DataDir = "Data";
        public static readonly string RedistDir = "Redist";
        public static readonly string PluginDir = "Plugin";
        public static readonly string DllsDir = "Dlls";
        public static readonly string LogsDir = "Logs";
        public static readonly string LicenseDir = "License";
        public static readonly string DocsDir = "Docs";
        public static readonly string ReleaseNotesDir = "ReleaseNotes";
        public static readonly string ConfigDir = "Config";

        /// <summary>
        /// 空大小
        /// </summary>
        public static readonly string EmptySizeDisplay = "0 B";

        /// <summary>
        /// These are file names only, with no directory, for the saved install configuration and
        /// the install image.
        /// </summary>
        public static readonly string InstallSnapshotName = "InstallConfig.dcfg";
        public static readonly string InstallImageName = "InstallImage.dimg";

        public static readonly string InstallerExeName = "EvlaRia.exe";
        public static readonly string InstallerArchiveFileName = "Installer";

        /// <summary>
        /// This is token text to be replaced inside strings; it uses percent delimiters like
        /// environment variables, while the language placeholder below uses braces.
        /// </summary>
        public static readonly string SetupExeDirPlaceHolder = "%MsiLocation%";

        public static readonly string LanguagePlaceholder = "{lang}";
    }

    /// <summary>
    /// Shell 安装参数
    /// </summary>
    public static class ShellArguments
    {
        /// <summary>
        /// Keys carry a leading dash; the values beside them, such as Online and Offline, have
        /// none.
        /// </summary>
        public static readonly string OnlineModeKey = "-OnlineMode";
        public static readonly string OnlineModeOnline = "Online";
        public static readonly string OnlineModeOffline = "Offline";

        public static readonly string ActionKey = "-Action";
        public static readonly string ActionInstall = "Install";
        public static readonly string ActionUninstall = "Uninstall";

        public static readonly string UpgradeFromKey = "-UpgradeFrom";

        public static readonly string OwnerKey = "-Owner";
        public static readonly string OwnerEvlaRia = "EvlaRia";

        public static readonly string DefaultDownloadPathKey = "-DownloadPath";
        public static readonly string VersionStatus = "-VersionStatus";

        public static readonly string TokenKey = "-Token";
        public static readonly string CultureKey = "-Culture";
        public static readonly string RegionKey = "-Region";

        public static readonly string ServerUrlKey = "-ServerUrl"; // 安装服务器地址

        public static readonly string ReleaseNotes = "-ReleaseNotes";

        public static readonly string RegionAutoValue = "0";

        /// <summary>
        /// These switches use a slash prefix instead of a dash.
        /// </summary>
        public static readonly string SilentMode = "/quiet";

        public static readonly string HelpInfo = "/?";
        public static readonly string HelpInfoEx = "/help";

        public static readonly string RebootModeKey = "-Reboot";
        public static readonly string RebootModeForce = "Force";
        public static readonly string RebootModeSuppress = "Suppress";
        public static readonly string RebootModeReallySuppress = "ReallySuppress";
        /// <summary>
        /// Unlike the bare values above, this is a complete name=value pair.
        /// </summary>
        public static readonly string RebootModeReallySuppressRebootCommand = "Reboot=ReallySuppress"; // MSI 使用
        public static readonly string RequireRebootTimeKey = "-RequireReboot";
        /// <summary>
        /// This custom DateTime format gives 14 digits, year first with 24-hour HH, so formatted
        /// times sort in time order as text.
        /// </summary>
        public static readonly string RequireRebootTimeFormat = "yyyyMMddHHmmss";
    }

    /// <summary>
    /// 程序运行模式
    /// </summary>
    public enum ApplicationMode
    {
        /// <summary>
        /// NormalModel has the value 0, so it is the default of an uninitialised ApplicationMode.
        /// </summary>
        NormalModel,
        SilentModel,
        DownloadModel
    }
}
