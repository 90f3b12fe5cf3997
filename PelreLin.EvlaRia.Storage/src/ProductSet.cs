/*
 * Binds ProductEntity to the table named Product, the only table migrated for new columns.
 */
using System.Data;

namespace PelreLin.EvlaRia.Storage
{
    public class ProductSet : DataSet<ProductEntity>
    {
        public ProductSet(SqliteService sqliteService) : base(sqliteService)
        {
            Name = "Product";
        }
    }
}
