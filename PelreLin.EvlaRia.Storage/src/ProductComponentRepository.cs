/*
 * Maintains product-to-component link rows in ProductComponents, finding the set by type in the
 * context on every access. Each add or remove first runs a count query for the pair, so an
 * existing pair is never inserted twice and a missing pair is skipped. Ids are escaped by doubling
 * quotes, and any exception becomes false.
 */
using System.Collections.Generic;
using System.Linq;

namespace PelreLin.EvlaRia.Storage
{
    public class ProductComponentRepository
    {
        private readonly InstallationContext context;

        public ProductComponentRepository(InstallationContext context)
        {
            this.context = context;
        }

        public bool AddProductComponent(string productId, IList<string> packageIdList)
        {
            // A blank product id or a null list returns false; an empty list returns true without
            // touching the table.
            if (string.IsNullOrWhiteSpace(productId) || packageIdList == null)
            {
                return false;
            }

            try
            {
                foreach (var packageId in packageIdList)
                {
                    if (IsProductComponentExist(productId, packageId))
                    {
                        continue;
                    }

                    // The boolean returned by Set.Add is not used, so true means the whole list
                    // was processed without an exception.
                    Set.Add(new ProductComponentEntity()
                    {
                        ProductId = productId,
                        ComponentId = packageId
                    });
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool RemoveProductComponent(string productId, IList<string> packageIdList)
        {
            if (string.IsNullOrWhiteSpace(productId) || packageIdList == null)
            {
                return false;
            }

            try
            {
                foreach (var packageId in packageIdList)
                {
                    if (!IsProductComponentExist(productId, packageId))
                    {
                        continue;
                    }

                    // Deletes every row for the pair; the existence check before it only avoids
                    // sending a delete that would match nothing.
                    Set.ExecuteNonQuery("DELETE FROM " + Set.Name +
                        " WHERE ProductId='" + SqliteService.EscapeText(productId) + "' AND ComponentId='" + SqliteService.EscapeText(packageId) + "'");
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when some other product also links this component. For example, if
        /// component C is linked to P1 and P2, calling with P1 counts one row and returns true.
        /// Blank input or a failure returns false.
        /// </summary>
        public bool CheckComponentOtherDependence(string productId, string componentId)
        {
            if (string.IsNullOrWhiteSpace(productId) || string.IsNullOrWhiteSpace(componentId))
            {
                return false;
            }

            try
            {
                var selectSql = "SELECT Count(*) FROM " + Set.Name +
                    " WHERE ProductId!='" + SqliteService.EscapeText(productId) + "' AND ComponentId='" + SqliteService.EscapeText(componentId) + "'";
                return Set.ExecuteScalar<int>(selectSql) > 0;
            }
            catch
            {
                return false;
            }
        }

        public ProductComponentSet Set => context.DataSets.OfType<ProductComponentSet>().FirstOrDefault();

        /// <summary>
        /// An exact match on both ids; the count is converted to int by the service.
        /// </summary>
        private bool IsProductComponentExist(string productId, string componentId)
        {
            var selectSql = "SELECT Count(*) FROM " + Set.Name +
                    " WHERE ProductId='" + SqliteService.EscapeText(productId) + "' AND ComponentId='" + SqliteService.EscapeText(componentId) + "'";
            return Set.ExecuteScalar<int>(selectSql) > 0;
        }
    }
}
