/*
 * Binds DownloadEntity to the table named Download.
 */
using System.Data;

namespace PelreLin.EvlaRia.Storage
{
    public class DownloadSet : DataSet<DownloadEntity>
    {
        public DownloadSet(SqliteService sqliteService) : base(sqliteService)
        {
            Name = "Download";
        }
    }
}
