/*
 * Binds ProductInfoEntity to the table named ProductInfo.
 */
using System.Data;

namespace PelreLin.EvlaRia.Storage
{
    public class ProductInfoSet : DataSet<ProductInfoEntity>
    {
        public ProductInfoSet(SqliteService sqliteService) : base(sqliteService)
        {
            Name = "ProductInfo";
        }
    }
}
