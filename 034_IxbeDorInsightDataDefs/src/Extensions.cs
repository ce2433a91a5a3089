/*
 * Converts in both directions between this assembly's column and parameter types and the SqlLayer
 * types, one at a time or as lists. Every converter returns null for a null input. The list
 * versions send each element through the single converter, so a null element becomes a null entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataDefs
{
    public static class Extensions
    {
        public static SqlParam ToSqlParam(this ColumnValue value)
        {
            return value == null ? null : new SqlParam(value.Name, value.Value, value.Type);
        }

        public static ColumnValue ToColumnValue(this SqlParam value)
        {
            return value == null ? null : new ColumnValue(value.Type, value.Value, value.Name, false);
        }

        public static List<SqlParam> ToSqlParamList(this IEnumerable<ColumnValue> values)
        {
            return values?.Select(ToSqlParam).ToList();
        }

        public static List<ColumnValue> ToColumnValueList(this IEnumerable<SqlParam> values)
        {
            return values?.Select(ToColumnValue).ToList();
        }

        public static SqlColumn ToSqlColumn(this ColumnDescription value)
        {
            // An auto-increment description becomes a SqlAutoIncrementColumn, which is the type
            // ToColumnDescription checks to restore IsAutoIncrement. On both paths a missing
            // Length is replaced by StorageSchemaDefinition.MaxStringLength.
            if (value?.IsAutoIncrement == true)
            {
                return new SqlAutoIncrementColumn(null, value.Name, value.Type, value.IsNullable, value.DefaultValue) { Length = value.Length ?? StorageSchemaDefinition.MaxStringLength, UdtType = value.UdtType };
            }
            return value == null ? null : new SqlColumn(null, value.Name, value.Type, value.IsNullable, value.DefaultValue) { Length = value.Length ?? StorageSchemaDefinition.MaxStringLength, UdtType = value.UdtType };
        }

        public static ColumnDescription ToColumnDescription(this SqlColumn value)
        {
            // Length is copied as is, so a column that went through ToSqlColumn without a length
            // comes back with MaxStringLength rather than null.
            return value == null ? null : new ColumnDescription(value.Name, value.Type) { Length = value.Length, IsNullable = value.IsNullable, DefaultValue = value.DefaultValue, UdtType = value.UdtType, IsAutoIncrement = value is SqlAutoIncrementColumn };
        }

        public static List<SqlColumn> ToSqlColumnList(this IEnumerable<ColumnDescription> values)
        {
            return values?.Select(ToSqlColumn).ToList();
        }

        public static List<ColumnDescription> ToColumnDescriptionList(this IEnumerable<SqlColumn> values)
        {
            return values?.Select(ToColumnDescription).ToList();
        }
    }
}
