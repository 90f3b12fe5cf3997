/*
 * Creates one repository per table set, all sharing one context. The parameterless constructor
 * opens the default database file from InstallationUtility; building the context creates the file,
 * its folder and any missing tables. All three repositories exist once a constructor returns.
 */
namespace PelreLin.EvlaRia.Storage
{
    /// <summary>
    /// Responsible for combing repositories and database contexts for the feature layer.
    /// </summary>
    public class InstallationManager
    {
        private readonly InstallationContext context;

        public InstallationManager() : this(new InstallationContext(new SqliteService(InstallationUtility.DataBaseFullName)))
        {
        }

        public InstallationManager(InstallationContext context)
        {
            this.context = context;
            InitializeRepos();
        }

        public ProductRepository ProductRepo { get; protected set; }

        public ProductComponentRepository ProductComponentRepo { get; protected set; }

        public DownloadRepository DownloadRepo { get; protected set; }

        private void InitializeRepos()
        {
            ProductRepo = new ProductRepository(context);
            ProductComponentRepo = new ProductComponentRepository(context);
            DownloadRepo = new DownloadRepository(context);
        }
    }
}
