/*
 * Adds a ProductInfo set, whose table is created after the base context has set up its own three
 * tables.
 */
namespace PelreLin.EvlaRia.Storage
{
    public class InstallationContext2 : InstallationContext
    {
        public InstallationContext2(SqliteService service) : base(service)
        {
            Initialize(service);
        }

        private void Initialize(SqliteService service)
        {
            var productInfoSet = new ProductInfoSet(service);
            DataSets.Add(productInfoSet);
            productInfoSet.InitializeTable();
        }
    }
}
