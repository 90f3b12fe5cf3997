/*
 * Lists the programs registered under the machine-wide uninstall key as IAppRegInfo records.
 * GetInstalledPrograms reads the 32-bit registry view, then the 64-bit view, and joins the two
 * lists. Each subkey of the uninstall key becomes one AppRegInfo holding its key name and six
 * string values. Nothing is filtered or deduplicated here, so callers pick out the entries they
 * need.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace PelreLin.DranoVel.Web.Wrapper
{
    public interface IAppRegInfo
    {
        string RegisterProductName { get; set; }

        string DisplayName { get; set; }

        string UninstallString { get; set; }

        string DisplayVersion { get; set; }
        string Publisher { get; set; }

        string InstallDate { get; set; }

        string InstallLocation { get; set; }
    }

    public static class InstalledProgramCollector
    {
        /// <summary>
        /// Path relative to HKEY_LOCAL_MACHINE; both registry views are opened at this same path.
        /// </summary>
        public static readonly string UninstallRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Get installed programs
        /// Reference: https://stackoverflow.com/questions/5213693/catching-all-installed-programs-including-installed-for-all-users
        /// </summary>
        /// <returns></returns>
        public static List<IAppRegInfo> GetInstalledPrograms()
        {
            List<IAppRegInfo> programs = new List<IAppRegInfo>();

            // get x86 program
            var x86Apps = GetInstalledProgramsFromRegistry(RegistryView.Registry32);
            // 32-bit entries come first and 64-bit entries last, so callers that use LastOrDefault
            // prefer a 64-bit match. On a 32-bit OS the 64-bit view maps to the 32-bit view, so
            // every entry appears twice.
            programs.AddRange(x86Apps);

            // get x64 program
            var x64Apps = GetInstalledProgramsFromRegistry(RegistryView.Registry64);
            programs.AddRange(x64Apps);

            return programs;
        }

        private static List<IAppRegInfo> GetInstalledProgramsFromRegistry(RegistryView registryView)
        {
            List<IAppRegInfo> programs = new List<IAppRegInfo>();

            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView)
            .OpenSubKey(UninstallRegistryKey))
            {
                foreach (string subkeyName in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subkeyName))
                    {
                        // One record per subkey, added whether or not it has a display name.
                        programs.Add(GetProductInfo(subkeyName, subkey));
                    }
                }
            }

            return programs;
        }

        private static AppRegInfo GetProductInfo(string subkeyName, RegistryKey subkey)
        {
            // Convert.ToString turns an absent value into an empty string, so no property of the
            // record is null even when the subkey lacks that value.
            return new AppRegInfo
            {
                RegisterProductName = subkeyName,
                DisplayName = Convert.ToString(subkey.GetValue("DisplayName")),
                UninstallString = Convert.ToString(subkey.GetValue("UninstallString")),
                DisplayVersion = Convert.ToString(subkey.GetValue("DisplayVersion")),
                Publisher = Convert.ToString(subkey.GetValue("Publisher")),
                InstallDate = Convert.ToString(subkey.GetValue("InstallDate")),
                InstallLocation = Convert.ToString(subkey.GetValue("InstallLocation"))
            };
        }
    }

    public class AppRegInfo : IAppRegInfo
    {
        public string RegisterProductName { get; set; }

        public string DisplayName { get; set; }

        public string UninstallString { get; set; }

        public string DisplayVersion { get; set; }
        public string Publisher { get; set; }

        public string InstallDate { get; set; }

        public string InstallLocation { get; set; }
    }
}
