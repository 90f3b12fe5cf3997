using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// Queries of installed products through Windows Installer (msi.dll).
    /// </summary>
    public static class WindowsInstaller
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// Reads a product property such as "VersionString", "InstallLocation" or
        /// "InstalledProductName"; the product code is given with braces. Empty when the product
        /// or the property is unknown.
        /// </summary>
        public static string GetProductInfo(string productCode, string property)
        {
            int length = 256;
            var buffer = new StringBuilder(length);
            int result = MsiInterop.MsiGetProductInfo(productCode, property, buffer, ref length);
            if (result == ERROR_MORE_DATA)
            {
                // length now holds the size without the terminating null.
                buffer = new StringBuilder(++length);
                result = MsiInterop.MsiGetProductInfo(productCode, property, buffer, ref length);
            }

            return result == ERROR_SUCCESS ? buffer.ToString() : string.Empty;
        }

        /// <summary>
        /// Product codes, with braces, of the installed products that share the upgrade code. The
        /// upgrade code may be given with or without braces.
        /// </summary>
        public static IEnumerable<string> GetRelatedProducts(string upgradeCode)
        {
            var products = new List<string>();
            if (string.IsNullOrWhiteSpace(upgradeCode)) return products;

            string code = "{" + upgradeCode.Trim().TrimStart('{').TrimEnd('}') + "}";
            var buffer = new StringBuilder(39);
            for (int index = 0; MsiInterop.MsiEnumRelatedProducts(code, 0, index, buffer) == ERROR_SUCCESS; index++)
            {
                products.Add(buffer.ToString());
            }

            return products;
        }

        /// <summary>
        /// The local install date of the product, or null when it is not known.
        /// </summary>
        public static DateTime? GetProductInstallDate(string productCode)
        {
            // Windows Installer gives InstallDate as yyyyMMdd.
            if (DateTime.TryParseExact(GetProductInfo(productCode, "InstallDate"), "yyyyMMdd",
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime date))
            {
                return date;
            }

            return null;
        }

        /// <summary>
        /// The version of the first installed product with the upgrade code, or null when none is
        /// installed.
        /// </summary>
        public static Version GetInstalledProductVersionByUpgradeCode(string upgradeCode)
        {
            foreach (var productCode in GetRelatedProducts(upgradeCode))
            {
                if (Version.TryParse(GetProductInfo(productCode, "VersionString"), out Version version))
                {
                    return version;
                }
            }

            return null;
        }
    }
}
