using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// One query run by SqlQueryExecutor: an ISqlQuery or a query text, with its connection
    /// information and optional connection, transaction, parameters, timeout and cancellation.
    /// </summary>
    public class SqlExecutionContext : IConnectionProvider
    {
        public SqlExecutionContext(ConnectionInformation connectionInformation, ISqlQuery query)
            : this(connectionInformation, query, null, null, null)
        {
        }

        public SqlExecutionContext(ConnectionInformation connectionInformation, ISqlQuery query, IDbConnection connection, IDbTransaction transaction, IEnumerable<SqlParam> parameters)
            : this(connectionInformation, connection, transaction, parameters)
        {
            Query = query;
        }

        public SqlExecutionContext(ConnectionInformation connectionInformation, string queryString, IDbConnection connection = null, IDbTransaction transaction = null, IEnumerable<SqlParam> parameters = null)
            : this(connectionInformation, connection, transaction, parameters)
        {
            QueryString = queryString;
        }

        /// <summary>
        /// Schema use, retries and timeout start from the connection information; the parameter
        /// list is a copy, so the executor may add the query's own parameters to it.
        /// </summary>
        private SqlExecutionContext(ConnectionInformation connectionInformation, IDbConnection connection, IDbTransaction transaction, IEnumerable<SqlParam> parameters)
        {
            ConnectionInformation = connectionInformation ?? throw new ArgumentNullException(nameof(connectionInformation));
            Connection = connection;
            Transaction = transaction;
            Parameters = parameters?.ToList() ?? new List<SqlParam>();
            UseSchema = connectionInformation.UseSchema;
            TriesCount = connectionInformation.TriesCount;
            TimeBetweenTries = connectionInformation.TimeBetweenTries;
            if (connectionInformation is ExtendedConnectionInformation extended)
            {
                Timeout = extended.TimeOut;
            }
        }

        public ConnectionInformation ConnectionInformation { get; set; }

        public ISqlQuery Query { get; set; }

        /// <summary>
        /// Query text; when set it is run instead of Query.
        /// </summary>
        public string QueryString { get; set; }

        public IDbConnection Connection { get; set; }

        public IDbTransaction Transaction { get; set; }

        public List<SqlParam> Parameters { get; set; }

        /// <summary>
        /// Command timeout in seconds; null takes the connection's QueryTimeout.
        /// </summary>
        public int? Timeout { get; set; }

        public CancellationToken CancellationToken { get; set; }

        public bool UseSchema { get; set; }

        /// <summary>
        /// Whether a failure is logged as an error (true) or as a warning.
        /// </summary>
        public bool IsError { get; set; } = true;

        public int TriesCount { get; set; }

        public int TimeBetweenTries { get; set; }

        public int QueryTimeout => Timeout ?? ConnectionInformation.QueryTimeout;

        public string ProviderName => ConnectionInformation.ProviderName;

        public bool UseProxy => ConnectionInformation.UseProxy;

        public ConnectionInformation ConnectionInfo => ConnectionInformation;

        public string DatabaseTypeName => ConnectionInformation.DatabaseTypeName;
    }
}
