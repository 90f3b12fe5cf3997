/*
 * Stores product catalog rows in ProductInfo, finding the set by type in the context on every
 * access. Inserts skip any product id already present, checked by one count query per entity, and
 * a list is written as a single multi-row insert. Exceptions become false.
 */
using System.Collections.Generic;
using System.Linq;

namespace PelreLin.EvlaRia.Storage
{
    public class ProductInfoRepository
    {
        private readonly InstallationContext context;

        public ProductInfoRepository(InstallationContext context)
        {
            this.context = context;
        }

        public bool AddProductInfo(ProductInfoEntity entity)
        {
            if (entity == null)
            {
                return false;
            }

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

        public bool AddProductInfos(List<ProductInfoEntity> entities)
        {
            // A null or empty list counts as success, because nothing needs to be written.
            if (entities == null || entities.Count == 0)
            {
                return true;
            }

            try
            {
                SaveToDatabase(entities);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public IList<ProductInfoEntity> LoadAllProductInfo()
        {
            return GetProductsInfo();
        }

        public void ClearAllProductInfo()
        {
            DeleteAllRecords();
        }

        private ProductInfoSet Set => context.DataSets.OfType<ProductInfoSet>().FirstOrDefault();

        private bool IsProductInfoExistInDB(string productId)
        {
            var selectSql = "SELECT Count(*) FROM " + Set.Name + " WHERE ProductId='" + SqliteService.EscapeText(productId) + "'";
            return Set.ExecuteScalar<int>(selectSql) > 0;
        }

        private void SaveToDatabase(ProductInfoEntity entity)
        {
            // An existing ProductId skips the insert, and the boolean returned by Set.Add is not
            // used.
            if (IsProductInfoExistInDB(entity.ProductId))
            {
                return;
            }

            Set.Add(entity);
        }

        private void SaveToDatabase(List<ProductInfoEntity> entities)
        {
            //the product info has not been written to database before.
            if (entities?.Where(i => IsProductInfoExistInDB(i.ProductId) == false).ToList() is List<ProductInfoEntity> sets)
            {
                // Returning here keeps GenerateInsertSqlText from being called with an empty list.
                if (sets.Count == 0)
                {
                    return;
                }

                var sql = Set.GenerateInsertSqlText(sets);
                Set.ExecuteNonQuery(sql);
            }
        }

        private void DeleteAllRecords()
        {
            // Removes every row but keeps the table.
            var deleteSql = "DELETE FROM " + Set.Name;
            Set.ExecuteNonQuery(deleteSql);
        }

        private IList<ProductInfoEntity> GetProductsInfo()
        {
            return Set.All;
        }
    }
}
