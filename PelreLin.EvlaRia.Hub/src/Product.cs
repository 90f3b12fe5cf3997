/*
 * Product is a catalog entry, built from a web PackageDto or through setters, and GetProductId
 * derives a package id from its identity. UpdateProduct copies an IProduct's fields, sharing the
 * same Identity object. It also adds settable fields for the installed product id, the installed
 * version and a patch flag.
 */
using System;

using PelreLin.EvlaRia.Hub.Interface;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Web.Model;

namespace PelreLin.EvlaRia.Hub
{
    public class Product : IProduct
    {
        public Product()
        {
        }

        /// <summary>
        /// A null dto throws. Identity is wrapped in a new ProductIdentity, and the other fields
        /// are copied as they are.
        /// </summary>
        public Product(PackageDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            this.Identity = new ProductIdentity(dto.Identity);
            this.Name = dto.Name;
            this.Description = dto.Description;
            this.ReleaseDate = dto.ReleaseDate;
            this.CanDownload = dto.CanDownload;
            this.VersionStatus = dto.VersionStatus;
        }

        public IProductIdentity Identity { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ReleaseDate { get; set; }
        public bool CanDownload { get; set; }
        public VersionStatus VersionStatus { get; set; }

        /// <summary>
        /// Identity must be set. Identity.Version is parsed with new Version, so a null or
        /// malformed version string throws before PackageIdGenerator runs.
        /// </summary>
        public string GetProductId()
        {
            return PackageIdGenerator.Generate(Identity.CategoryId, Identity.Platform, Identity.Arch, new Version(Identity.Version));
        }
    }

    public class UpdateProduct : IUpdateProduct
    {
        public UpdateProduct(IProduct product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            // The Identity reference is shared rather than copied, so a change made through either
            // object shows in both.
            this.Identity = product.Identity;
            this.Name = product.Name;
            this.Description = product.Description;
            this.ReleaseDate = product.ReleaseDate;
            this.CanDownload = product.CanDownload;
            this.VersionStatus = product.VersionStatus;
        }

        public string InstalledProductId { get; set; }
        public Version InstalledVersion { get; set; }
        public IProductIdentity Identity { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ReleaseDate { get; set; }
        public bool CanDownload { get; set; }
        public VersionStatus VersionStatus { get; set; }
        public bool IsPatchType { get; set; }
    }
}
