/*
 * Turns the rows of a DataTable into new instances of T. Each public property is matched to a
 * column of the same name, ignoring case, and the cell is converted to the property's type.
 * QueryDetailDescriptor calls it on the filled page table before serializing the result to JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kendo.Mvc;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using System.Reflection;

namespace DranoVel.Web.Common.Query.Descriptor
{
    // Class for the generic mapper
    public class ModelMapper
    {
        public IList<T> Map<T>(DataTable table) where T : class, new()
        {
            // Only properties whose runtime type name is in this list are filled. Boolean,
            // DateTime, Double, Decimal or Byte properties keep their defaults, but Nullable`1
            // admits every nullable type, so a DateTime? property is filled while a DateTime one
            // is not.
            var typeNamesToFill = new List<string>
            {
            "String",
            "Guid",
            "short",
            "Int16",
            "Int32",
            "Int64",
            "Nullable`1",
            "Single"
            };

        IList<T> models = new List<T>();
            // Column names are read once, up front, for the per-property lookup below.
            var columns = Enumerable.Range(0, table.Columns.Count).Select(i => table.Columns[i].ColumnName).ToArray();
            for (var i = 0; i < table.Rows.Count; i++)
            {
                // A fresh T is made for each row. Properties with no matching column, or whose
                // cell is DBNull, keep whatever value T's constructor gave them.
                var model = new T();
                Type type = model.GetType();

                foreach (PropertyInfo info in type.GetProperties())
                {
                    var modelPropertyName = info.Name;
                    var modelPropertyType = info.PropertyType;
                    if (!typeNamesToFill.Contains(modelPropertyType.Name)) continue;
                    try
                    {
                        if (!columns.Contains(modelPropertyName, StringComparer.InvariantCultureIgnoreCase))
                            continue;
                        if (!(table.Rows[i][modelPropertyName] == DBNull.Value))
                        {
                            // For a nullable property the conversion targets the underlying type,
                            // e.g. int? becomes Int32, because Convert.ChangeType cannot convert
                            // to Nullable<T> directly; the converted Int32 is then assigned to the
                            // int? property.
                            var targetType = IsNullableType(info.PropertyType) ? Nullable.GetUnderlyingType(info.PropertyType) : info.PropertyType;
                            // A cell already of the target type comes back unchanged; otherwise it
                            // is converted, e.g. a SQL int cell 7 for an Int64 property becomes
                            // 7L.
                            var safeValue = Convert.ChangeType(table.Rows[i][modelPropertyName], targetType);
                            info.SetValue(model, safeValue, null);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any conversion failure is passed on to the caller, not a partial list.
                        throw;
                    }
                }
                models.Add(model);
            }

            return models; 
        }

        // Utility function for nullable type
        static bool IsNullableType(Type type) =>
            type.IsGenericType && type.GetGenericTypeDefinition().Equals
            (typeof(Nullable<>));
    }
}
