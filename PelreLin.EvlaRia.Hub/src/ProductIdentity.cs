/*
 * Identifies a package by category Guid, platform, architecture and version string, built from a
 * web DTO. Equality and hashing compare the three strings while ignoring case. Identities that
 * differ only in letter case therefore count as equal and hash alike in sets and dictionaries.
 */
using System;
using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Web.Model;

namespace PelreLin.EvlaRia.Hub
{
    public class ProductIdentity : IProductIdentity
    {
        /// <summary>
        /// A null dto throws. The fields are copied as they are, and Version is not parsed.
        /// </summary>
        public ProductIdentity(PackageIdentityDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            this.CategoryId = dto.CategoryId;
            this.Platform = dto.Platform;
            this.Arch = dto.Arch;
            this.Version = dto.Version;
        }

        public Guid CategoryId { get; set; }
        public string Platform { get; set; }
        public string Arch { get; set; }
        public string Version { get; set; }

        public override int GetHashCode()
        {
            // Ignores case as Equals does, so equal identities hash alike; a null field hashes as 0.
            return this.CategoryId.GetHashCode()
                ^ (this.Platform == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Platform))
                ^ (this.Arch == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Arch))
                ^ (this.Version == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Version));
        }

        /// <summary>
        /// obj must be a ProductIdentity or a type derived from it; any other IProductIdentity with
        /// the same values is unequal. Two null strings in the same field compare as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(object.ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as ProductIdentity;
            if (other == null)
            {
                return false;
            }

            return this.CategoryId == other.CategoryId
                && string.Equals(this.Platform, other.Platform, StringComparison.OrdinalIgnoreCase) 
                && string.Equals(this.Arch, other.Arch, StringComparison.OrdinalIgnoreCase) 
                && string.Equals(this.Version, other.Version, StringComparison.OrdinalIgnoreCase);
        }
    }
}
