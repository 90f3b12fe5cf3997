using System;
using System.Globalization;

namespace PelreLin.EvlaRia.Utility
{
    public static class SizeDisplayExtensions
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>
        /// A byte count in the largest unit (1024 steps) that keeps the value at or above 1, with
        /// at most two decimals in the current culture, e.g. 1536 gives "1.5 KB" and 0 gives "0 B".
        /// </summary>
        public static string GetSizeDisplayText(this long size)
        {
            double value = size;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < Units.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            return value.ToString("0.##", CultureInfo.CurrentCulture) + " " + Units[unit];
        }
    }
}
