/*
 * Builds storage paths under the user's local application data folder, plus one timestamp name for
 * install logs. Each path property is recomputed on every access; only the timestamp is cached, in
 * a static field, for the life of the process.
 */
using System;
using System.Globalization;
using System.IO;

namespace PelreLin.EvlaRia.Storage
{
    public static class InstallationUtility
    {
        public static string DataBaseFullName => Path.Combine(ProgramDataFolder, "Installation.db");

        public static string PackageStorageFolder => Path.Combine(ProgramDataFolder, "Packages");

        public static string ProgramDataFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Northwind Controls", "DranoVel", "EvlaRia");

        /// <summary>
        /// Returns the folder for one package, placed directly inside the Packages folder.
        /// </summary>
        public static string GetPackagePath(string packageId)
        {
            return Path.Combine(PackageStorageFolder, packageId);
        }

        public static string ManifestDataPath => Path.Combine(PackageStorageFolder, "ManifestData");

        public static string InstallLogsFolder => Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData),
            "Northwind Controls", "DranoVel", "DIATool", "EvlaRia", "logs");

        /// <summary>
        ///     Get the same dateTime name of all logs created in this singleInstall.
        ///     Last during the runtime of executable, therefore avoid confusion of log names.
        /// </summary>
        public static string InstallLogsDateTimeName
        {
            get
            {
                // The first read fixes the value as a 12-digit yyyyMMddHHmm string of local time;
                // every later read returns that same string.
                if (string.IsNullOrWhiteSpace(dateTimeFolderName))
                {
                    dateTimeFolderName = DateTime.Now.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
                }

                return dateTimeFolderName;
            }
        }

        /// <summary>
        /// Starts empty, which tells the getter that no timestamp has been taken yet.
        /// </summary>
        private static string dateTimeFolderName = string.Empty;
    }
}
