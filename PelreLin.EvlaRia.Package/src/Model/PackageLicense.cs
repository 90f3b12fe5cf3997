/*
 * Reads one license agreement: Name and Path from attributes, and the display name from the
 * element text. GetDisplayName and GetPath pass these raw values, with a culture name, to the
 * inherited GetString of LocalizationXmlElement, which is built over the strings table given to
 * the constructor.
 */
using System;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageLicense : LocalizationXmlElement, IPackageLicense
    {
        public PackageLicense(IPackageStrings strings) : base(strings)
        {
        }

        public string Name { get; private set; }
        public string PackageLicensePath { get; private set; }
        public string PackageLicenseDisplayName { get; private set; }

        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element))
            {
                return false;
            }

            Name = element.Attribute("Name")?.Value;
            PackageLicensePath = element.Attribute("Path")?.Value;
            // Value joins all descendant text, so any nested markup collapses into one string.
            PackageLicenseDisplayName = element.Value;

            return true;
        }

        public string GetDisplayName(string cultureName)
        {
            return GetString(PackageLicenseDisplayName, cultureName);
        }

        public string GetPath(string cultureName)
        {
            return GetString(PackageLicensePath, cultureName);
        }
    }
}
