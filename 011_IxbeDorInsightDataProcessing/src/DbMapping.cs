/*
 * Immutable, value-compared key naming one database column by table name, table alias and column
 * name; hashing and equality use the same three fields, and the text form comes from
 * DbMappings.ToString.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed class DbMapping : IEquatable<DbMapping>
    {
        public DbMapping(string tableName, string tableAlias, string columnName)
        {
            // An empty column name also throws ArgumentNullException, while a null table name or
            // alias becomes an empty string, so null and "" compare equal.
            if (string.IsNullOrEmpty(columnName)) {
                throw new ArgumentNullException(nameof(columnName));
            }
            TableName = tableName ?? string.Empty;
            TableAlias = tableAlias ?? string.Empty;
            ColumnName = columnName;
        }

        public string TableName { get; }

        public string TableAlias { get; }

        public string ColumnName { get; }

        public override int GetHashCode()
        {
            return HashCode.Combine(TableName, TableAlias, ColumnName);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DbMapping);
        }

        public override string ToString()
        {
            return DbMappings.ToString(TableName, TableAlias, ColumnName);
        }

        public bool Equals(DbMapping other)
        {
            // Compares all three parts case-sensitively and ordinally; a null argument gives
            // false.
            return other != null
                && other.TableName == TableName
                && other.TableAlias == TableAlias
                && other.ColumnName == ColumnName;
        }

        public static bool operator ==(DbMapping left, DbMapping right)
        {
            // object.Equals handles nulls and same references before calling Equals(object), so
            // this operator never calls itself.
            return Equals(left, right);
        }

        public static bool operator !=(DbMapping left, DbMapping right)
        {
            return !(left == right);
        }
    }
}
