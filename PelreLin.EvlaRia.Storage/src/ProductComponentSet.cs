/*
 * Binds ProductComponentEntity to the table named ProductComponents.
 */
using System.Data;

namespace PelreLin.EvlaRia.Storage
{
    public class ProductComponentSet : DataSet<ProductComponentEntity>
    {
        public ProductComponentSet(SqliteService sqliteService) : base(sqliteService)
        {
            Name = "ProductComponents";
        }
    }
}
