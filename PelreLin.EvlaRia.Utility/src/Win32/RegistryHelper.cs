using System;
using Microsoft.Win32;

namespace PelreLin.EvlaRia.Utility.Win32
{
    public static class RegistryHelper
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// Maps a hive name such as "HKEY_LOCAL_MACHINE" to its hive; throws ArgumentException for
        /// any other name.
        /// </summary>
        public static RegistryHive GetRegistryHive(string hiveName)
        {
            switch (hiveName?.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": return RegistryHive.LocalMachine;
                case "HKEY_CURRENT_USER": return RegistryHive.CurrentUser;
                case "HKEY_CLASSES_ROOT": return RegistryHive.ClassesRoot;
                case "HKEY_USERS": return RegistryHive.Users;
                case "HKEY_CURRENT_CONFIG": return RegistryHive.CurrentConfig;
                default: throw new ArgumentException("Unknown registry hive: " + hiveName, nameof(hiveName));
            }
        }

        /// <summary>
        /// Reads a value through the 64-bit registry view; null when the key or value is absent.
        /// </summary>
        public static object GetRegistry64Value(string subKey, string valueName, RegistryHive hive)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (var key = baseKey.OpenSubKey(subKey))
            {
                return key?.GetValue(valueName);
            }
        }

        /// <summary>
        /// DisplayVersion of the product under the machine Uninstall key, the product code given
        /// without braces; null when absent from both registry views.
        /// </summary>
        public static string GetProductDisplayVersionByRegistry(string productCode)
        {
            string subKey = UninstallKey + "{" + productCode + "}";
            var value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + subKey, "DisplayVersion", null);
            if (value == null && Environment.Is64BitOperatingSystem)
            {
                value = GetRegistry64Value(subKey, "DisplayVersion", RegistryHive.LocalMachine);
            }

            return value?.ToString();
        }

        /// <summary>
        /// Deletes a key given by its full path ("HKEY_LOCAL_MACHINE\...") with all its subkeys,
        /// in the default view and, on a 64-bit OS, in the 64-bit view. A missing key is ignored;
        /// doubled separators count as one, as they do in RegistryKey on Windows.
        /// </summary>
        public static void DeleteKeyTree(string keyPath)
        {
            string[] parts = keyPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            var hive = GetRegistryHive(parts[0]);
            string subKey = string.Join("\\", parts, 1, parts.Length - 1);
            var views = Environment.Is64BitOperatingSystem
                ? new[] { RegistryView.Default, RegistryView.Registry64 }
                : new[] { RegistryView.Default };
            foreach (var view in views)
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                {
                    baseKey.DeleteSubKeyTree(subKey, false);
                }
            }
        }
    }
}
