/*
 * Wraps a query text, with its optional connection, transaction and parameters, into a
 * SqlExecutionContext and passes it to the matching SqlQueryExecutor method. The overloads that
 * take a transaction use the transaction's own connection, so the command runs on the connection
 * the transaction belongs to; a null transaction gives a null connection. CreateContext is the
 * single place that rejects an empty query. ExecuteQuery builds on ExecuteReader and reads every
 * row into a list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// Runs query texts (rather than ISqlQuery objects) through SqlQueryExecutor, with the same
    /// connection handling, retries, logging and errors.
    /// </summary>
    public static class SqlDirectQueryExecutor
    {
        /// <summary>
        /// A call such as ExecuteNonQuery(info, sql, null) does not compile: a bare null fits both
        /// IDbTransaction and IDbConnection, so neither overload is chosen. Cast the null to pick
        /// one.
        /// </summary>
        public static int ExecuteNonQuery(ConnectionInformation connectionInformation, string query, IDbTransaction transaction, IEnumerable<SqlParam> parameters = null)
            => ExecuteNonQuery(connectionInformation, query, transaction?.Connection, transaction, parameters);

        public static int ExecuteNonQuery(ConnectionInformation connectionInformation, string query, IDbConnection connection = null, IDbTransaction transaction = null, IEnumerable<SqlParam> parameters = null)
            => SqlQueryExecutor.ExecuteNonQuery(CreateContext(connectionInformation, query, connection, transaction, parameters));

        public static object ExecuteScalar(ConnectionInformation connectionInformation, string query, IDbTransaction transaction, IEnumerable<SqlParam> parameters = null)
            => ExecuteScalar(connectionInformation, query, transaction?.Connection, transaction, parameters);

        public static object ExecuteScalar(ConnectionInformation connectionInformation, string query, IDbConnection connection = null, IDbTransaction transaction = null, IEnumerable<SqlParam> parameters = null)
            => SqlQueryExecutor.ExecuteScalar(CreateContext(connectionInformation, query, connection, transaction, parameters));

        public static ReaderWrapper ExecuteReader(ConnectionInformation connectionInformation, string query, IDbTransaction transaction, IEnumerable<SqlParam> parameters = null)
            => ExecuteReader(connectionInformation, query, transaction?.Connection, transaction, parameters);

        /// <summary>
        /// The rows are read into memory; a connection opened here is closed with the reader.
        /// </summary>
        public static ReaderWrapper ExecuteReader(ConnectionInformation connectionInformation, string query, IDbConnection connection = null, IDbTransaction transaction = null, IEnumerable<SqlParam> parameters = null)
            => SqlQueryExecutor.ExecuteReader(CreateContext(connectionInformation, query, connection, transaction, parameters));

        /// <summary>
        /// Every row as an array of its column values.
        /// </summary>
        public static List<object[]> ExecuteQuery(ConnectionInformation connectionInformation, string query)
        {
            var rows = new List<object[]>();
            // With only two arguments, just the connection overload of ExecuteReader applies, so
            // this runs with no connection, transaction or parameters of its own.
            using (ReaderWrapper reader = ExecuteReader(connectionInformation, query))
            {
                while (reader.Read())
                {
                    // A new array is made for every row because GetValues fills the array in
                    // place; reusing one array would make every list entry the same last row. NULL
                    // columns stay as DBNull.Value.
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
            }
            return rows;
        }

        private static SqlExecutionContext CreateContext(ConnectionInformation connectionInformation, string query, IDbConnection connection, IDbTransaction transaction, IEnumerable<SqlParam> parameters)
        {
            if (string.IsNullOrEmpty(query))
            {
                // An empty string is rejected as well as null, and both raise
                // ArgumentNullException.
                throw new ArgumentNullException(nameof(query));
            }
            return new SqlExecutionContext(connectionInformation, query, connection, transaction, parameters);
        }
    }
}
