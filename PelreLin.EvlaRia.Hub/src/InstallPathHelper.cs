/*
 * Resolves paths under the application's base directory; the installer shell is expected in
 * Redist\Installer beneath it.
 */
namespace PelreLin.EvlaRia.Hub
{
    using System;
    using System.IO;

    internal static class InstallPathHelper
    {
        public static string GetAppBaseDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string GetInstallShellPath()
        {
            return Path.Combine(GetAppBaseDirectory(), "Redist", "Installer");
        }
    }
}
