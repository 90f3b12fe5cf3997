namespace PelreLin.EvlaRia.Storage
{
    /// <summary>
    /// Responsible for querying the database, change-tracking, writing back to the database.
    /// </summary>
    public class InstallationContext : DataContext
    {
        public InstallationContext(SqliteService service) : base(service)
        {
            DataSets.Add(new ProductSet(service));
            DataSets.Add(new ProductComponentSet(service));
            DataSets.Add(new DownloadSet(service));
            // Tables are initialized in list order right after registration, so repositories
            // receive a context whose tables were already set up.
            Initialize();
        }

        public void Initialize()
        {
            foreach (var set in DataSets)
            {
                set.InitializeTable();
            }
        }
    }
}
