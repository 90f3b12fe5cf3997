using System;
using System.IO;

namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// Folders of the shell's own package: the ShellConsts subfolders beside Setup.exe, where the
    /// Hub (or an offline image) puts the install files, manifests and release notes.
    /// </summary>
    public static class InstallPathHelper
    {
        public static string GetAppBaseDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string GetRedistDir()
        {
            return Path.Combine(GetAppBaseDirectory(), ShellConsts.RedistDir);
        }

        public static string GetReleaseNotesDir()
        {
            return Path.Combine(GetAppBaseDirectory(), ShellConsts.ReleaseNotesDir);
        }

        public static string GetPackageDataDir()
        {
            return Path.Combine(GetAppBaseDirectory(), ShellConsts.DataDir);
        }

        /// <summary>
        /// The folder for installer logs: the given default, or the Logs folder beside Setup.exe
        /// when no default is given.
        /// </summary>
        public static string GetInstallLogsPath(string defaultPath)
        {
            return string.IsNullOrWhiteSpace(defaultPath)
                ? Path.Combine(GetAppBaseDirectory(), ShellConsts.LogsDir)
                : defaultPath;
        }
    }
}
