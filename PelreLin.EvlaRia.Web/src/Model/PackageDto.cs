/*
 * Holds one product package from the product query. Its identity of category, platform,
 * architecture and version compares by value, so equal identities match in hash-based collections.
 */
using PelreLin.EvlaRia.Package.Interface;
using System;

namespace PelreLin.EvlaRia.Web.Model
{
    [Serializable]
    public class PackageDto
    {
        public PackageIdentityDto Identity { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ReleaseDate { get; set; }
        public bool CanDownload { get; set; }
        public VersionStatus VersionStatus { get; set; }
    }

    [Serializable]
    public class PackageIdentityDto
    {
        public Guid CategoryId { get; set; }
        public string Platform { get; set; }
        public string Arch { get; set; }
        public string Version { get; set; }

        public override int GetHashCode()
        {
            // XOR of the four field hashes, so identities that are equal under Equals also hash
            // equally. A null Platform, Arch or Version throws here.
            return CategoryId.GetHashCode() ^ Platform.GetHashCode() ^ Arch.GetHashCode() ^ Version.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Reference equality, since == on object does not call Equals.
            if (this == obj)
            {
                return true;
            }

            var package = obj as PackageIdentityDto;
            if (package == null)
            {
                return false;
            }

            // Strings compare ordinally and case-sensitively, and two nulls count as equal.
            return CategoryId == package.CategoryId
                && string.Equals(Platform, package.Platform)
                && string.Equals(Arch, package.Arch)
                && string.Equals(Version, package.Version);
        }
    }
}
