/*
 * Gathers the LicenseAgreement children into a list of PackageLicense objects and makes the list
 * enumerable. Each license gets the strings table this collection was built with, so all their
 * culture lookups go through one shared source.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageLicenses : LocalizationXmlElement, IPackageLicenses
    {
        public PackageLicenses(IPackageStrings strings) : base(strings)
        {
            Licenses = new List<IPackageLicense>();
        }

        public IList<IPackageLicense> Licenses { get; }

        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element))
            {
                return false;
            }

            // The list is not cleared first, so a second TryParse appends to the licenses already
            // held.
            foreach (var item in element.Elements("LicenseAgreement"))
            {
                var license = new PackageLicense(strings);
                // A license whose parse fails is left out, and the remaining licenses are still
                // parsed.
                if (license.TryParse(item))
                {
                    Licenses.Add(license);
                }
            }

            return true;
        }

        public IEnumerator<IPackageLicense> GetEnumerator()
        {
            return Licenses.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
