/*
 * Holds one SQLite service and a list of table sets, which starts empty and is filled by derived
 * contexts.
 */
using System.Collections.Generic;

namespace PelreLin.EvlaRia.Storage
{
    public class DataContext
    {
        protected SqliteService service;

        public DataContext(SqliteService service)
        {
            this.service = service;
            DataSets = new List<DataSet>();
        }

        public IList<DataSet> DataSets { get; }
    }
}
