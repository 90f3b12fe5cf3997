/*
 * Abstract base for one SQLite table. It holds the table name, the service that runs the SQL, and
 * the key name and column type names used when a table is created.
 */
using System.Data;

namespace PelreLin.EvlaRia.Storage
{
    public abstract class DataSet
    {
        protected const string IdentityName = "Id";
        protected const string IntegerDataType = "INT";
        protected const string TextDataType = "TEXT";
        protected const string DatetimeDataType = "DATETIME";

        protected SqliteService service;

        public string Name { get; protected set; }

        public abstract void InitializeTable();

        protected DataSet(SqliteService service)
        {
            this.service = service;
        }
    }
}
