/*
 * Stores product records in the ProductSet taken from the installation context, building SQL text
 * by hand with single quotes doubled in string values. AddProduct goes through SaveToDatabase.
 * That method skips products already marked Installed, rewrites the status and audit fields of
 * rows that exist, and inserts new ones otherwise. Queries filter by product or category id and
 * compare InstallStatus with the integer value of ProductInstallState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SQLite;

namespace PelreLin.EvlaRia.Storage
{
    /// <summary>
    /// Stored as an integer in InstallStatus with implicit values, so Installed is 2; reordering
    /// members would change what queries match.
    /// </summary>
    public enum ProductInstallState
    {
        None,
        InstallPendingRestart,
        Installed,
        Uninstalled,
        UninstallPendingRestart
    }

    public class ProductRepository
    {
        private readonly InstallationContext context;
        public ProductRepository(InstallationContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Returns false for a null entity or for any exception while saving; a save skipped
        /// because the product is already installed still returns true.
        /// </summary>
        public bool AddProduct(ProductEntity entity)
        {
            if (entity == null)
                return false;
            try
            {
                SaveToDatabase(entity);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public void RemoveProduct(string productId)
        {
            // A blank or whitespace id runs no delete at all.
            if (string.IsNullOrWhiteSpace(productId) == false)
                Set.ExecuteNonQuery("DELETE FROM " + Set.Name + " WHERE ProductId='" + EscapeSql(productId) + "'");
        }

        public void RemoveCategoryProduct(string categoryId)
        {
            if (string.IsNullOrWhiteSpace(categoryId) == false)
                Set.ExecuteNonQuery("DELETE FROM " + Set.Name + " WHERE CategoryId='" + EscapeSql(categoryId) + "'");
        }

        public ProductEntity GetProduct(string productId)
        {
            // Yields null when no row has this id.
            return Set.ExecuteQuery("SELECT * FROM " + Set.Name + " WHERE ProductId='" + EscapeSql(productId) + "'").FirstOrDefault();
        }

        public IList<ProductEntity> GetCategoryProductsInstalled(string categoryId)
        {
            string commandText = string.Format("SELECT * FROM {0} WHERE CategoryId='{1}' AND InstallStatus={2}", Set.Name, EscapeSql(categoryId), (int)ProductInstallState.Installed);
            return Set.ExecuteQuery(commandText);
        }

        public IList<ProductEntity> GetProducts()
        {
            return Set.All;
        }

        public bool IsProductInstalled(string productId)
        {
            string commandText = string.Format("SELECT Count(*) FROM {0} WHERE ProductId='{1}' AND InstallStatus={2}", Set.Name, EscapeSql(productId), (int)ProductInstallState.Installed);
            return Set.ExecuteScalar<int>(commandText) > 0;
        }

        public bool UpdateProductInstallStatus(string productId, int installStatus)
        {
            // True only when at least one row changed; the UTC time is written in the sortable
            // yyyy-MM-ddTHH:mm:ss form.
            return Set.ExecuteNonQuery(string.Format("UPDATE {0} SET InstallStatus = {1}, UpdatedDate = '{2:s}' WHERE ProductId = '{3}'", Set.Name, installStatus, DateTime.UtcNow, EscapeSql(productId))) > 0;
        }

        public ProductSet Set
        {
            get
            {
                // Looked up again on each access, so every query uses the first ProductSet in the
                // context at that moment, or null if there is none.
                return context.DataSets.OfType<ProductSet>().FirstOrDefault();
            }
        }

        private bool IsProductExistInDB(string productId)
        {
            return Set.ExecuteScalar<int>("SELECT Count(*) FROM " + Set.Name + " WHERE ProductId='" + EscapeSql(productId) + "'") > 0;
        }

        private bool UpdateProductInfo(ProductEntity entity)
        {
            if (entity == null)
                return false;

            return Set.ExecuteNonQuery(string.Format("UPDATE {0} SET InstallStatus = {1}, UpdatedBy = '{2}', UpdatedDate = '{3:s}' WHERE ProductId = '{4}'", Set.Name, entity.InstallStatus, EscapeSql(entity.UpdatedBy), entity.UpdatedDate, EscapeSql(entity.ProductId))) > 0;
        }

        private void SaveToDatabase(ProductEntity entity)
        {
            // An installed product is left as it is, so adding it again cannot overwrite its
            // state.
            if (IsProductInstalled(entity.ProductId))
                return;

            if (IsProductExistInDB(entity.ProductId))
            {
                // Only InstallStatus, UpdatedBy and UpdatedDate are rewritten; the entity's other
                // fields are not saved.
                UpdateProductInfo(entity);
                return;
            }
            Set.Add(entity);
        }

        private void CopyPackageData(DirectoryInfo from, DirectoryInfo to)
        {
            if (from == null || !from.Exists || to == null)
                return;

            //Create a brand new dir and do not use Clean()
            if (to.Exists)
                to.Delete(true);
            to.Create();

            foreach (var fileInfo in from.GetFiles())
            {
                // The comparison is ordinal and case-sensitive, so a file ending in ".ZIP" is not
                // copied.
                if (string.Equals(fileInfo.Extension, ".zip", StringComparison.Ordinal))
                    fileInfo.CopyTo(Path.Combine(to.FullName, fileInfo.Name));
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote, so a'b becomes a''b; null comes back as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
