/*
 * Parses a package identity (ComponentId, Platform, Arch, Version) and gives it value equality and
 * a cached package id. Two identities are equal when all four parts match. The hash combines the
 * same four parts, so equal identities hash alike. GetPackageId builds its string through
 * PackageIdGenerator.
 */
using System;
using System.Xml.Linq;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
    public class PackageIdentity : XmlElement, IPackageIdentity
    {
        public Guid CategoryId { get; private set; }
        public string Platform { get; private set; }
        public string Arch { get; private set; }
        public Version Version { get; private set; }

        public override bool TryParse(XElement element)
        {
            if (element == null || !base.TryParse(element))
            {
                return false;
            }

            var component = element.Element("ComponentId");
            // Guid.Parse and Version.Parse throw on a missing or malformed value, so an identity
            // without ComponentId or Version ends in an exception, not false.
            CategoryId = Guid.Parse(component?.Value);
            Platform = element.Element("Platform")?.Value;
            Arch = element.Element("Arch")?.Value;
            Version = Version.Parse(element.Element("Version")?.Value);

            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            var identity = obj as PackageIdentity;
            if (identity == null)
            {
                return false;
            }

            // Version is compared by value through its equality operator, and the strings are
            // compared ordinally.
            return identity.CategoryId == CategoryId && identity.Platform == Platform && identity.Arch == Arch && identity.Version == Version;
        }

        public override int GetHashCode()
        {
            // Platform, Arch or Version may be unset (null), as Equals allows.
            return CategoryId.GetHashCode() ^ (Platform?.GetHashCode() ?? 0)
                ^ (Arch?.GetHashCode() ?? 0)
                ^ (Version?.GetHashCode() ?? 0);
        }

        string packageId = null;

        public string GetPackageId()
        {
            // A blank generated id is not cached, so the generator runs again on the next call.
            if (string.IsNullOrWhiteSpace(packageId))
            {
                packageId = PackageIdGenerator.Generate(CategoryId, Platform, Arch, Version);
            }

            return packageId;
        }
    }
}
