using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

namespace PelreLin.EvlaRia.Storage
{
    /// <summary>
    /// Sqlite Database Engineer
    /// </summary>
    public class SqliteService
    {
        private readonly string DataBaseName;
        private readonly string ConnectionStr;

        /// <summary>
        /// Initialize with db name
        /// </summary>
        public SqliteService(string dbName)
        {
            DataBaseName = dbName;
            // The file path is inserted into the connection string as given; the same string is
            // reused for every connection.
            ConnectionStr = "Data Source=" + DataBaseName + @";Version=3;datetimeformat=CurrentCulture";
            InitDefaultDatabase();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example, it's
        /// becomes it''s. Null stays null.
        /// </summary>
        internal static string EscapeText(string value)
        {
            return value?.Replace("'", "''");
        }

        private void InitDefaultDatabase()
        {
            var file = new FileInfo(DataBaseName);
            // An existing file is left untouched; otherwise the folder is created if needed and an
            // empty database file is written.
            if (file.Exists == false)
            {
                DirectoryInfo directory = file.Directory;
                if (directory.Exists == false)
                {
                    directory.Create();
                }

                SQLiteConnection.CreateFile(DataBaseName);
            }
        }

        public DataTable ExecuteQuery(string sql)
        {
            using (var conn = new SQLiteConnection(ConnectionStr))
            {
                conn.Open();

                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        // The invariant locale fixes the DataTable's formatting rules, and Load
                        // reads every row before the reader and the connection are disposed.
                        var table = new DataTable() { Locale = CultureInfo.InvariantCulture };
                        table.Load(reader);
                        return table;
                    }
                }
            }
        }

        public int ExecuteNonQuery(string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionStr))
            {
                conn.Open();

                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        public T ExecuteScalar<T>(string sql)
        {
            using (var conn = new SQLiteConnection(ConnectionStr))
            {
                conn.Open();

                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    // Convert.ChangeType converts the raw scalar. For a reference type such as
                    // string, a null result stays null, and IsTableExisted relies on this.
                    return (T)Convert.ChangeType(cmd.ExecuteScalar(), typeof(T));
                }
            }
        }

        public bool IsTableExisted(string name)
        {
            var sql = $"select tbl_name from sqlite_master where type='table' and tbl_name='{name}'";
            // When no table has that name the scalar is null, so the string is null and the method
            // returns false.
            var tableName = ExecuteScalar<string>(sql);
            if (string.IsNullOrEmpty(tableName))
            {
                return false;
            }

            return true;
        }

        public bool CheckIfColumnExists(string tableName, string columnName)
        {
            if (IsTableExisted(tableName) == false)
            {
                return false;
            }

            using (var conn = new SQLiteConnection(ConnectionStr))
            {
                conn.Open();

                var sql = "PRAGMA table_info(" + tableName + ");";
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var columns = reader["name"].ToString();
                            if (columns.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                            {
                                // Returns on the first match; the using blocks still dispose the
                                // reader and the connection.
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
