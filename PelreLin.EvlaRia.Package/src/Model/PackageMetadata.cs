/*
 * Reads a package's descriptive metadata, from names and images to version info and several
 * boolean switches, and offers culture-aware getters for the text fields. TryParse reads the plain
 * elements first, then UseShell and MultiVersion, which overwrite the constructor defaults only
 * when present. The text getters pass the raw stored value and a culture name to the inherited
 * GetString; Name and Description pass null as the culture.
 */
using System;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageMetadata : LocalizationXmlElement, IPackageMetadata
    {
        public PackageMetadata(IPackageStrings strings) : base(strings)
        {
            // UseShell defaults to true and MultiVersion to false unless the manifest sets them.
            UseShell = true;
            MultiVersion = false;
        }
        
        public string PackageName { get; private set; }
        public string Vendor { get; private set; }
        public string ProductImage { get; private set; }
        public string ComponentImage { get; private set; }
        public string PackageDescription { get; private set; }
        public string Type { get; private set; }
        public string DefaultLang { get; private set; }
        public string PackageCopyright { get; private set; }
        public bool UseShell { get; private set; }
        public bool MultiVersion { get; private set; }
        public bool SupportDownload { get; private set; }
        public bool IsRequireAdmin { get; private set; }

        public string VersionInfo { get; private set; }
        public string DisplayVersion { get; private set; }
        public VersionStatus VersionStatus { get; private set; }

        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element))
            {
                return false;
            }

            ReadMetadataElements(element);
            ReadUseShellElement(element);
            ReadMultiVersionElement(element);
            return true;
        }

        private void ReadMetadataElements(XElement element)
        {
            PackageName = element.Element("Name")?.Value;
            Vendor = element.Element("Vendor")?.Value;
            ProductImage = element.Element("ProductImage")?.Value;
            ComponentImage = element.Element("ComponentImage")?.Value;
            PackageDescription = element.Element("Description")?.Value;
            // VersionInfo is stored raw and localized only through GetVersionInfoByCulture.
            VersionInfo = element.Element("VersionInfo")?.Value;
            DisplayVersion = element.Element("DisplayVersion")?.Value;
            Type = element.Element("Type")?.Value;
            // PackageManifest later copies DefaultLang into the shared strings table as the
            // default culture.
            DefaultLang = element.Element("DefaultLang")?.Value;
            PackageCopyright = element.Element("Copyright")?.Value;

            XElement xSupportDownload = element.Element("SupportDownload");
            // An absent SupportDownload counts as true. A present one must parse, so "yes" throws
            // FormatException.
            SupportDownload = xSupportDownload == null || bool.Parse(xSupportDownload.Value);

            XElement xRequireAdmin = element.Element("RequireAdmin");
            // RequireAdmin defaults the other way: absent means false.
            IsRequireAdmin = xRequireAdmin != null && bool.Parse(xRequireAdmin.Value);

            VersionStatus = ReadVersionStatusElement(element);
        }

        private VersionStatus ReadVersionStatusElement(XElement element)
        {
            XElement xVersionStatus = element.Element("VersionStatus");
            if (xVersionStatus != null)
            {
                // Case is ignored. Enum.TryParse also accepts numeric text such as "1", and
                // unrecognized text falls back to Normal instead of throwing.
                if (Enum.TryParse(xVersionStatus?.Value, true, out VersionStatus result))
                {
                    return result;
                }
            }

            return VersionStatus.Normal;
        }

        private void ReadUseShellElement(XElement element)
        {
            XElement xUseShell = element.Element("UseShell");
            if (xUseShell != null)
            {
                // Unlike VersionStatus, a non-boolean value here throws FormatException out of
                // TryParse.
                UseShell = bool.Parse(xUseShell.Value);
            }
        }

        private void ReadMultiVersionElement(XElement element)
        {
            XElement xMultiVersion = element.Element("MultiVersion");
            if (xMultiVersion != null)
            {
                MultiVersion = bool.Parse(xMultiVersion.Value);
            }
        }

        /// <summary>
        /// These are evaluated on every access, not stored.
        /// </summary>
        public string Name => GetNameByCulture(null);
        public string Description => GetDescriptionByCulture(null);

        public string GetNameByCulture(string cultureName)
        {
            return GetString(PackageName, cultureName);
        }

        public string GetDescriptionByCulture(string cultureName)
        {
            return GetString(PackageDescription, cultureName);
        }

        public string GetCopyrightByCulture(string cultureName)
        {
            return GetString(PackageCopyright, cultureName);
        }

        public string GetVersionInfoByCulture(string cultureName)
        {
            return GetString(VersionInfo, cultureName);
        }
    }
}
