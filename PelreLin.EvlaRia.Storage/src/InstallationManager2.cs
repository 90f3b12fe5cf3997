/*
 * Adds a ProductInfo repository. The default constructor uses InstallationContext2, so the
 * ProductInfo set that the repository finds by type is present.
 */
namespace PelreLin.EvlaRia.Storage
{
    public class InstallationManager2 : InstallationManager
    {
        public ProductInfoRepository ProductInfoRepo { get; protected set; }

        public InstallationManager2() : this(new InstallationContext2(new SqliteService(InstallationUtility.DataBaseFullName)))
        {

        }

        public InstallationManager2(InstallationContext context) : base(context)
        {
            ProductInfoRepo = new ProductInfoRepository(context);
        }
    }
}
