using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PelreLin.EvlaRia.Utility
{
    public static class CultureConvertor
    {
        /// <summary>
        /// Maps a culture name, neutral or specific, to the closest supported culture: the same
        /// culture, else one under the same parent ("en" or "en-GB" gives "en-US"). Returns
        /// defaultCulture when the name is blank, unknown or matches no supported culture.
        /// </summary>
        public static CultureInfo NeutralToSpecific(string cultureName, IList<string> supportedCultureNames, CultureInfo defaultCulture = null)
        {
            var culture = GetCulture(cultureName);
            if (culture == null || supportedCultureNames == null) return defaultCulture;

            var supported = supportedCultureNames.Select(GetCulture).Where(c => c != null).ToList();
            for (var c = culture; !string.IsNullOrEmpty(c.Name); c = c.Parent)
            {
                var match = supported.FirstOrDefault(s => IsNamed(s, c.Name))
                    ?? supported.FirstOrDefault(s => IsSameOrChildOf(s, c.Name));
                if (match != null) return match;
            }

            return defaultCulture;
        }

        private static CultureInfo GetCulture(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            try
            {
                return CultureInfo.GetCultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        private static bool IsNamed(CultureInfo culture, string name)
        {
            return string.Equals(culture.Name, name, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSameOrChildOf(CultureInfo culture, string ancestorName)
        {
            for (var c = culture; !string.IsNullOrEmpty(c.Name); c = c.Parent)
            {
                if (IsNamed(c, ancestorName)) return true;
            }

            return false;
        }
    }
}
