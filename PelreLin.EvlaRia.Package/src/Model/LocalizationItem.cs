/*
 * Holds one culture's description text and release-note path, keyed by CultureId as text;
 * PackageLocalization creates these and searches them.
 */
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class LocalizationItem : ILocalizationItem
    {
        protected IPackageStrings strings;

        public LocalizationItem(IPackageStrings strings)
        {
            this.strings = strings;
        }

        public string CultureId { get; set; }
        public string Description { get; set; }
        public string ReleaseNote { get; set; }
    }
}
