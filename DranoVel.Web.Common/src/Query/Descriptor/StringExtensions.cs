/*
 * Text helpers for SQL building: ToSqlSafeLikeData brackets %, _ and [ (50% becomes 50[%]);
 * ToSqlSafeString quotes and doubles apostrophes (it's becomes 'it''s').
 */
using System.Data.SqlTypes;
using System.Text.RegularExpressions;

namespace DranoVel.Web.Common.Query.Descriptor
{
    public static class StringExtensions
    {
        public static string ToSqlSafeLikeData(this string val)
        {
            return Regex.Replace(val, @"([%_\[])", "[$1]");
        }

        public static string ToSqlSafeString(this string val)
        {
            return "'" + val.Replace("'", "''") + "'";
        }
    }
}
