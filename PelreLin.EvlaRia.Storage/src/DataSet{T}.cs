/*
 * Maps an entity type to one SQLite table by reflection over its public instance properties. Each
 * property becomes a column typed INT, DATETIME or TEXT, except two kinds: Id, which is the
 * autoincrement key, and properties marked with the ignore attribute. A derived set must assign
 * Name in its constructor, because every statement is built by concatenating it, and
 * InitializeTable must run before other calls so that the table exists. Writes build literal SQL
 * text with quoted values and pass it to the service. Reads load a DataTable, and Map copies each
 * matching column back into a new T.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;

namespace PelreLin.EvlaRia.Storage
{
    public class DataSet<T> : DataSet where T : Entity
    {
        public DataSet(SqliteService service) : base(service)
        {
        }

        /// <summary>
        /// Runs a new full-table query on every access; no results are cached between reads.
        /// </summary>
        public IList<T> All => ExecuteQuery("SELECT * FROM " + Name);

        public override void InitializeTable()
        {
            var tableExisted = service.IsTableExisted(Name);

            if (tableExisted)
            {
                // An existing table is left as it is; only the Product table is checked for
                // columns its entity has gained since the table was created.
                AddProductColIfNotExists(Name);
                return;
            }

            var sql = new StringBuilder();
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // The key column comes first and is always named Id, so an entity property with that
            // name is skipped in the loop below.
            sql.Append($"{IdentityName} INTEGER PRIMARY KEY  AUTOINCREMENT,");

            foreach (var p in properties)
            {
                // Upper-casing both sides makes the Id match case-insensitive, so a property named
                // ID or id is also skipped.
                if (string.Equals(p.Name.ToUpperInvariant(), IdentityName.ToUpperInvariant(), StringComparison.Ordinal))
                {
                    continue;
                }

                if (p.CustomAttributes.Any(x => x.AttributeType == typeof(IgnoreAttribute)))
                {
                    continue;
                }

                // Each fragment ends in a comma, for example "Name TEXT,", and the trailing comma
                // is trimmed when the statement is closed.
                sql.Append(GenerateColumnSql(p));
            }

            // For an entity with string properties ProductId and ComponentId this gives "CREATE
            // TABLE X(Id INTEGER PRIMARY KEY  AUTOINCREMENT,ProductId TEXT,ComponentId TEXT);"
            // plus the other columns, in reflection order.
            var sqlText = "CREATE TABLE " + Name + "(" + sql.ToString().TrimEnd(',') + ");";
            service.ExecuteNonQuery(sqlText);
        }

        private void AddProductColIfNotExists(string name)
        {
            // The comparison ignores case, so a set named "product" is also migrated.
            if (!name.Equals("Product", StringComparison.OrdinalIgnoreCase))
            {
                //no need to check.
                return;
            }

            var sql = new StringBuilder();

            // Unlike table creation, no property is filtered out here; any property that already
            // has a column is skipped.
            foreach (var prop in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (service.CheckIfColumnExists(name, prop.Name))
                {
                    continue;
                }

                // One ALTER statement per missing column, with a quoted default. For example, an
                // int property Count gives "ALTER TABLE Product ADD COLUMN Count INT DEFAULT
                // '0';".
                var sqlText = string.Format("ALTER TABLE {0} ADD COLUMN {1} {2} DEFAULT '{3}';", name, prop.Name,
                        GetColumnDataType(prop), GetDefaultValue(prop));
                sql.Append(sqlText);
            }

            // All the ALTER statements go to the service as one batch of text; when no column is
            // missing the text is empty.
            service.ExecuteNonQuery(sql.ToString());
        }

        /// <summary>
        /// Default for a column added later: 0 for int, the DateTime.MinValue text in 's' format
        /// for DateTime, and an empty string for every other type.
        /// </summary>
        private object GetDefaultValue(PropertyInfo property)
        {
            if (property.PropertyType == typeof(int))
            {
                return 0;
            }

            if (property.PropertyType == typeof(DateTime))
            {
                return "0001-01-01T00:00:00";
            }

            return string.Empty;
        }

        /// <summary>
        /// Get an item by its id
        /// </summary>
        public T Get(int id)
        {
            // The id is an int, so it is written unquoted; the result is the first mapped row, or
            // null when no row matches.
            string sql = string.Format("SELECT * FROM {0} WHERE {1} = {2}", Name, IdentityName, id);
            return ExecuteQuery(sql).FirstOrDefault();
        }

        /// <summary>
        /// Add an item to set then generate an create sql
        /// </summary>
        public bool Add(T item)
        {
            // Any exception while building or running the insert becomes false; true means SQLite
            // reported at least one affected row.
            try
            {
                string sql = GenerateInsertSqlText(item);
                return ExecuteNonQuery(sql) >= 1;
            }
            catch
            {
                return false;
            }
        }

        public bool Update(T item)
        {
            try
            {
                // The statement targets the row whose Id equals item.Id and rewrites every other
                // non-ignored column.
                string sql = GenerateUpdateSqlText(item);
                return ExecuteNonQuery(sql) >= 1;
            }
            catch
            {
                return false;
            }
        }

        public int QueryMaxId()
        {
            // Returns the highest Id in the table through the service's int conversion;
            // DownloadRepository reads it right after an insert.
            var sql = "select max(Id) from " + Name;
            return ExecuteScalar<int>(sql);
        }

        /// <summary>
        /// Builds "UPDATE table SET col = 'value',... WHERE Id = n;". Id goes only into the WHERE
        /// clause, never into SET.
        /// </summary>
        private string GenerateUpdateSqlText(T item)
        {
            try
            {
                var properties = GetProperties(typeof(T));
                GenerateColumnsSqlText(properties);

                // uid stays -1 unless the Id property's text parses as an int.
                int uid = -1;
                var parametersSql = new StringBuilder();

                foreach (var p in properties)
                {
                    if (string.Equals(p.Name.ToUpperInvariant(), IdentityName.ToUpperInvariant(), StringComparison.Ordinal))
                    {
                        int.TryParse(p.GetValue(item).ToString(), out uid);
                    }
                    else if (p.PropertyType == typeof(DateTime))
                    {
                        // The 's' format writes the DateTime as yyyy-MM-ddTHH:mm:ss text, matching
                        // the format used by inserts.
                        parametersSql.Append($"{p.Name} = '{p.GetValue(item):s}',");
                    }
                    else if (p.PropertyType == typeof(string))
                    {
                        // Single quotes are doubled. A null string becomes null here and
                        // concatenates as nothing, so it is stored as ''.
                        var s = SqliteService.EscapeText(p.GetValue(item)?.ToString());
                        parametersSql.Append(p.Name + " = '" + s + "',");
                    }
                    else
                    {
                        // Every other type is written with ToString inside quotes and without
                        // escaping; for example, a bool becomes 'True' and a Version becomes
                        // '1.2.3'.
                        parametersSql.Append($"{p.Name} = '{p.GetValue(item)}',");
                    }
                }

                // Removes the comma left by the last assignment.
                var sqlParametersPart = parametersSql.ToString().TrimEnd(',');

                return string.Format("UPDATE {0} SET {1} WHERE {2} = {3};", Name, sqlParametersPart, IdentityName, uid);
            }
            catch
            {
                // On any failure the empty string is returned, and Update then passes that text on
                // to be executed.
                return string.Empty;
            }
        }

        /// <summary>
        /// The column list and the value list are both built from the same property list, skipping
        /// Id, so their positions line up and SQLite assigns the key.
        /// </summary>
        private string GenerateInsertSqlText(T item)
        {
            try
            {
                var properties = GetProperties(typeof(T));
                string sqlColumnsPart = GenerateColumnsSqlText(properties);

                var parametersSql = new StringBuilder();

                foreach (var p in properties)
                {
                    if (string.Equals(p.Name.ToUpperInvariant(), IdentityName.ToUpperInvariant(), StringComparison.Ordinal))
                    {
                        continue;
                    }

                    if (p.PropertyType == typeof(DateTime))
                    {
                        parametersSql.Append($"'{p.GetValue(item):s}',");
                    }
                    else
                    {
                        // Every non-date value, ints included, is escaped and quoted; a null
                        // becomes ''.
                        parametersSql.Append($"'{SqliteService.EscapeText(p.GetValue(item)?.ToString())}',");
                    }
                }

                var sqlParametersPart = parametersSql.ToString().TrimEnd(',');
                // For example, ProductId "A" and ComponentId "B" give "INSERT INTO
                // ProductComponents(ProductId,ComponentId,...) VALUES ('A','B',...);".
                return "INSERT INTO " + Name + "(" + sqlColumnsPart + ") VALUES (" + sqlParametersPart + ");";
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds one multi-row INSERT, with one parenthesised value list per item in the shared
        /// column order. ProductInfoRepository calls it only with at least one item.
        /// </summary>
        public string GenerateInsertSqlText(List<T> items)
        {
            try
            {
                var properties = GetProperties(typeof(T));
                var sqlColumnsPart = GenerateColumnsSqlText(properties);

                var sqlSegmentSql = new StringBuilder();

                foreach (var item in items)
                {
                    var parameterSql = new StringBuilder();
                    foreach (var p in properties)
                    {
                        if (string.Equals(p.Name.ToUpperInvariant(), IdentityName.ToUpperInvariant(), StringComparison.Ordinal))
                        {
                            continue;
                        }

                        if (p.PropertyType == typeof(DateTime))
                        {
                            parameterSql.Append($"'{p.GetValue(item):s}',");
                        }
                        else
                        {
                            parameterSql.Append($"'{SqliteService.EscapeText(p.GetValue(item)?.ToString())}',");
                        }
                    }

                    // Each row ends with "),", and the final comma is trimmed when the statement
                    // is closed.
                    sqlSegmentSql.Append("(" + parameterSql.ToString().TrimEnd(',') + "),");
                }

                return "INSERT INTO " + Name + "(" + sqlColumnsPart + ") VALUES " + sqlSegmentSql.ToString().TrimEnd(',') + ";";
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Remove an item from set then generate a delete sql
        /// </summary>
        public bool Remove(int id)
        {
            try
            {
                string sql = string.Format("DELETE FROM {0} WHERE Id={1}", Name, id);
                return ExecuteNonQuery(sql) >= 1;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts any SELECT; result columns are matched to properties of T by name.
        /// </summary>
        public IList<T> ExecuteQuery(string sql)
        {
            var table = service.ExecuteQuery(sql);

            return Map(table);
        }

        public int ExecuteNonQuery(string sql)
        {
            return service.ExecuteNonQuery(sql);
        }

        public TResult ExecuteScalar<TResult>(string sql)
        {
            return service.ExecuteScalar<TResult>(sql);
        }

        /// <summary>
        /// A null or empty table gives an empty list. Each row creates a T through its
        /// parameterless constructor, so auditable entities first get fresh audit values, which
        /// matching columns then overwrite.
        /// </summary>
        protected IList<T> Map(DataTable table)
        {
            var list = new List<T>();

            if (table == null || table.Rows.Count == 0)
            {
                return list;
            }

            foreach (DataRow row in table.Rows)
            {
                var item = Activator.CreateInstance<T>();
                Type type = typeof(T);

                foreach (DataColumn col in table.Columns)
                {
                    // GetProperty matches the name case-sensitively; a column with no matching
                    // property is ignored.
                    PropertyInfo property = type.GetProperty(col.ColumnName, BindingFlags.Public | BindingFlags.Instance);
                    if (property == null)
                    {
                        continue;
                    }

                    object value;
                    // Version and Uri are not handled by Convert.ChangeType, so they are parsed
                    // from the cell text; for example, "1.2.3" becomes Version 1.2.3.
                    if (property.PropertyType == typeof(Version))
                    {
                        value = new Version(row[col.ColumnName].ToString());
                    }
                    else if (property.PropertyType == typeof(Uri))
                    {
                        value = new Uri(row[col.ColumnName].ToString());
                    }
                    else
                    {
                        value = GetCellValue(row, col, property);
                    }

                    property.SetValue(item, value);
                }

                list.Add(item);
            }

            return list;
        }

        private object GetCellValue(DataRow row, DataColumn column, PropertyInfo property)
        {
            if (row[column.ColumnName] == DBNull.Value)
            {
                // GetDefaultValue gives the column's SQL default (text for a date); a value-type
                // property takes its own type's default.
                return property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : GetDefaultValue(property);
            }

            // Converts the stored value to the property type; for example, the text 'True' stored
            // for a bool becomes true.
            return Convert.ChangeType(row[column.ColumnName], property.PropertyType);
        }

        private string GenerateColumnSql(PropertyInfo property)
        {
            return property.Name + " " + GetColumnDataType(property) + ",";
        }

        /// <summary>
        /// int maps to INT, DateTime to DATETIME, and every other type, bool and Version included,
        /// to TEXT.
        /// </summary>
        private string GetColumnDataType(PropertyInfo property)
        {
            if (property.PropertyType == typeof(int))
            {
                return IntegerDataType;
            }

            if (property.PropertyType == typeof(DateTime))
            {
                return DatetimeDataType;
            }

            return TextDataType;
        }

        /// <summary>
        /// Unlike the column list, this list keeps Id, because updates need it for their WHERE
        /// clause.
        /// </summary>
        private List<PropertyInfo> GetProperties(Type type)
        {
            var list = new List<PropertyInfo>();
            if (type == null)
            {
                return list;
            }

            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CustomAttributes.Any(x => x.AttributeType == typeof(IgnoreAttribute)) == false)
                .ToList();
        }

        /// <summary>
        /// Returns the property names joined by commas, with Id dropped case-insensitively;
        /// Aggregate without a seed needs at least one remaining name.
        /// </summary>
        private string GenerateColumnsSqlText(List<PropertyInfo> properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            var columnNames = properties
                .Where(p => string.Equals(p.Name, IdentityName, StringComparison.OrdinalIgnoreCase) == false)
                .Select(p => p.Name);

            return columnNames.Aggregate((a, b) => a + "," + b);
        }
    }
}
