/*
 * Holds per-culture package texts parsed from Culture elements. Each element becomes a
 * LocalizationItem with an Id, a description and a release-note path. TryParse appends one item
 * per Culture child and logs and rethrows any error; IsEmpty is true when the base reports empty
 * or no item was added. The two lookup methods take a numeric culture id, compare it as invariant
 * text with each item's Id, and fall back to the last item when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Logger;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageLocalization : XmlElement, IPackageLocalization
    {
        protected IPackageStrings strings;

        public IList<ILocalizationItem> LocalizationItems { get; }

        public PackageLocalization(IPackageStrings strings)
        {
            this.strings = strings;

            LocalizationItems = new List<ILocalizationItem>();
        }

        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element))
            {
                return false;
            }

            try
            {
                foreach (var item in element.Elements("Culture"))
                {
                    LocalizationItem localizationItem = null;
                    if (item.Name.ToString() == "Culture")
                    {
                        localizationItem = ParseCultureElement(item);
                    }

                    if (localizationItem != null)
                    {
                        LocalizationItems.Add(localizationItem);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogService.Error("Package.Localization.TryPase", ex.Message);
                throw;
            }
        }

        public override bool IsEmpty()
        {
            if (base.IsEmpty())
            {
                return true;
            }

            return !LocalizationItems.Any();
        }

        protected LocalizationItem ParseCultureElement(XElement element)
        {
            if (element == null)
            {
                return null;
            }

            // Each item shares this object's strings table.
            LocalizationItem item = new LocalizationItem(strings);
            item.CultureId = element.Attribute("Id")?.Value;
            // Only the first String element whose Name is Description, compared ignoring case, is
            // used; later ones are ignored.
            foreach (var xElement in element.Elements("String"))
            {
                var name = xElement.Attribute("Name")?.Value;
                if (string.Equals(name, "Description", StringComparison.OrdinalIgnoreCase))
                {
                    item.Description = xElement.Value;
                    break;
                }
            }

            // Each File element overwrites the previous one, so the last Path wins; with no File
            // element, ReleaseNote stays null.
            foreach (var xElement in element.Elements("File"))
            {
                item.ReleaseNote = xElement.Attribute("Path")?.Value;
            }
            return item;
        }

        /// <summary>
        /// Example: with items whose Ids are "1033" and "2052", cultureId 2052 returns the second
        /// description. cultureId 1041 matches neither and returns the last item's description. An
        /// empty list returns string.Empty.
        /// </summary>
        public string GetLocalizedDescription(int cultureId)
        {
            string localizedDescription = string.Empty;
            foreach (var item in LocalizationItems)
            {
                localizedDescription = item.Description;
                // Invariant formatting keeps the number free of culture-specific signs, so the
                // text compares ordinally with a stored Id such as "1033".
                if (string.Equals(item.CultureId, cultureId.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal))
                {
                    localizedDescription = item.Description;
                    break;
                }
            }

            return localizedDescription;
        }

        public string GetLocalizedReleaseNoteFile(int cultureId)
        {
            string result = string.Empty;
            foreach (var item in LocalizationItems)
            {
                result = item.ReleaseNote;
                if (string.Equals(item.CultureId, cultureId.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal))
                {
                    result = item.ReleaseNote;
                    break;
                }
            }

            return result;
        }
    }
}
