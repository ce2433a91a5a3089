/*
 * Reads and writes the name/value rows of the DatabaseInformation table. Each call builds its own
 * SqlLayer query objects and runs them through SqlQueryExecutor with the caller's connection
 * information and optional transaction, so the class holds no state of its own. All lookups by
 * name share the NameEquals filter. Reads turn stored values into invariant-culture strings and
 * map a NULL value to null. SetProperty updates the row and inserts one only when the update
 * touched nothing. The date helpers store a DateTime as an "o" string and parse it back, so the
 * two must be used as a pair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// Name/value properties of a database, kept in its DatabaseInformation table (the table
    /// DBVersion reads DBVersion and DBType from).
    /// </summary>
    public static class PropertyManager
    {
        private const string TableName = "DatabaseInformation";
        private const string NameColumn = "Name";
        private const string ValueColumn = "Value";

        /// <summary>
        /// The value, or null when the property is not set.
        /// </summary>
        public static string GetProperty(string name, ConnectionInformation connectionInformation, IDbTransaction transaction = null)
        {
            var table = new SqlTable(TableName);
            // Selects only the Value column, filtered by the Name = name condition that NameEquals
            // builds.
            var select = new SqlSelect(table, new ISqlExpression[] { new SqlColumn(table, ValueColumn) }, null, null, NameEquals(table, name));
            object value = SqlQueryExecutor.ExecuteScalar(connectionInformation, select, transaction);
            // A scalar query gives null when no row matches and DBNull when the row holds NULL;
            // both come back as null, so callers cannot tell a missing property from a NULL one.
            // The invariant culture keeps a stored decimal such as 1.5 as "1.5" whatever the
            // current culture is.
            return value == null || value == DBNull.Value ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every property of the database by name.
        /// </summary>
        public static Dictionary<string, string> GetProperties(ConnectionInformation connectionInformation, IDbTransaction transaction = null)
        {
            var table = new SqlTable(TableName);
            var select = new SqlSelect(table, new ISqlExpression[] { new SqlColumn(table, NameColumn), new SqlColumn(table, ValueColumn) });
            var properties = new Dictionary<string, string>();
            using (IDataReader reader = SqlQueryExecutor.ExecuteReader(connectionInformation, select, transaction))
            {
                while (reader.Read())
                {
                    // The indexer is used instead of Add, so a name that appears twice keeps the
                    // value of the last row read and does not throw. A NULL name becomes the key
                    // "", because DBNull.ToString() returns an empty string.
                    properties[reader.GetValue(0).ToString()] = reader.IsDBNull(1) ? null : Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture);
                }
            }
            return properties;
        }

        /// <summary>
        /// Sets the value: the property's row is updated, or added when there is none.
        /// </summary>
        public static void SetProperty(string name, string value, ConnectionInformation connectionInformation, IDbTransaction transaction = null)
        {
            var table = new SqlTable(TableName);
            var update = new SqlUpdate(table, new[] { SqlUpdate.Row(new SqlColumn(table, ValueColumn), new SqlParam(DbType.String, value)) }, null, NameEquals(table, name));
            // A result of 0 affected rows is taken to mean that no row has this name yet. Passing
            // the same transaction keeps the update and the fallback insert in one unit of work.
            if (SqlQueryExecutor.ExecuteNonQuery(connectionInformation, update, transaction) == 0)
            {
                // Values are added in the same order as the columns named here: Name first, then
                // Value.
                var insert = new SqlInsert(TableName, NameColumn, ValueColumn);
                insert.AddValue(new SqlParam(DbType.String, name));
                insert.AddValue(new SqlParam(DbType.String, value));
                SqlQueryExecutor.ExecuteNonQuery(connectionInformation, insert, transaction);
            }
        }

        /// <summary>
        /// The date, or DateTime.MinValue when the property is not set or is not a date.
        /// </summary>
        public static DateTime GetDateTimeProperty(string name, ConnectionInformation connectionInformation, IDbTransaction transaction = null)
        {
            string value = GetProperty(name, connectionInformation, transaction);
            DateTime result;
            // With RoundtripKind, a value written with "o" gets its Kind back; for example, a
            // trailing "Z" parses as Utc. Text that is not a date, such as "abc", gives
            // DateTime.MinValue, just as a missing property does.
            return value != null && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result) ? result : DateTime.MinValue;
        }

        /// <summary>
        /// Stored in the round-trip ("o") format.
        /// </summary>
        public static void SetDateTimeProperty(string name, DateTime value, ConnectionInformation connectionInformation, IDbTransaction transaction = null)
        {
            // The "o" format keeps full precision and the Kind, which is what the RoundtripKind
            // parse in GetDateTimeProperty expects.
            SetProperty(name, value.ToString("o", CultureInfo.InvariantCulture), connectionInformation, transaction);
        }

        /// <summary>
        /// The transaction comes before names because a params array has to be the last parameter.
        /// A null array deletes nothing. Each name runs its own DELETE, and a name with no row
        /// affects nothing.
        /// </summary>
        public static void DeleteProperty(ConnectionInformation connectionInformation, IDbTransaction transaction, params string[] names)
        {
            var table = new SqlTable(TableName);
            foreach (string name in names ?? Enumerable.Empty<string>())
            {
                SqlQueryExecutor.ExecuteNonQuery(connectionInformation, new SqlDelete(table, NameEquals(table, name)), transaction);
            }
        }

        /// <summary>
        /// The operands are given in infix order (column, operator, value). The name travels as a
        /// string parameter and is not spliced into the SQL text.
        /// </summary>
        private static ISqlOperand[] NameEquals(SqlTable table, string name)
        {
            return new ISqlOperand[] { new SqlColumn(table, NameColumn), SqlOperator.Equal, new SqlParam(DbType.String, name) };
        }
    }
}
