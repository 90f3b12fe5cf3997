namespace PelreLin.EvlaRia.Hub
{
    using PelreLin.EvlaRia.Hub.Interface;
    using PelreLin.EvlaRia.Package.Model;
    using PelreLin.EvlaRia.Storage;
    using PelreLin.EvlaRia.Utility;
    using System;

    public static class ProductDtoExtensions
    {
        /// <summary>
        /// Gets the id of the product.
        /// </summary>
        /// <param name="product">The specified product.</param>
        /// <returns>Generated id of the product.</returns>
        /// <exception cref="T:System.ArgumentException">product or its identity is null.</exception>
        public static string GetProductId(this IProduct product)
        {
            IProductIdentity identity = product?.Identity;
            if (identity == null)
            {
                throw new ArgumentException(nameof(product));
            }

            return PackageIdGenerator.Generate(identity.CategoryId, identity.Platform, identity.Arch, new Version(identity.Version));
        }

        public static bool AreSame(this IProduct product, ProductEntity entity)
        {
            try
            {
                IProductIdentity identity = product?.Identity;
                if (identity == null || entity == null)
                {
                    return false;
                }

                var categoryId = identity.CategoryId.ToString();
                var platform = identity.Platform;
                var arch = identity.Arch;
                var version = new Version(identity.Version);

                return string.Equals(categoryId, entity.CategoryId, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(arch, entity.Arch, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(platform, entity.Platform, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(version.ToString(VersionExtension.VERSION_FIELDCOUNT), entity.Version.ToString(VersionExtension.VERSION_FIELDCOUNT), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether if the specified IInstalledProduct is EvlaRia
        /// </summary>
        /// <param name="product">The product wish to check.</param>
        /// <returns>
        ///   true if the specified IInstalledProduct is EvlaRia ; otherwise, false.
        /// </returns>
        /// <exception cref="ArgumentNullException">product</exception>
        public static bool IsEvlaRia(this IInstalledProduct product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            return string.Equals(product.CategoryId, EvlaRiaConsts.EvlaRiaCategoryId, StringComparison.OrdinalIgnoreCase);
        }
    }
}
