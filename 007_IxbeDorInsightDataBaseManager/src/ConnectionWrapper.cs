/*
 * Decorates an IDbConnection so each real open and every close or dispose is logged at error level
 * with a masked connection string and a per-open id. Calls that don't change connection state are
 * passed straight to the wrapped connection. Open takes the id from a shared static counter,
 * Dispose removes the wrapper from the shared static list under its lock, and LogOpenedConnections
 * walks that list to report only wrappers whose inner connection is still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using log4net;

namespace IxbeDor.Insight.DataBaseManager
{
    /// <summary>
    /// Wraps a connection so opens and closes are logged with the password masked, and keeps every
    /// undisposed wrapper in a static list for LogOpenedConnections.
    /// </summary>
    public class ConnectionWrapper : IDbConnection
    {
        /// <summary>
        /// Shared by all wrappers: each real Open increments it and copies the new value into that
        /// wrapper's _id, so the third open overall gets id 3.
        /// </summary>
        public static int AliveConnections;

        /// <summary>
        /// Every wrapper is added in the constructor and removed when disposed. List&lt;T&gt; is
        /// not thread-safe, so access is guarded by _connectionsLock.
        /// </summary>
        public static List<IDbConnection> _connections = new List<IDbConnection>();

        /// <summary>
        /// Guards every access to _connections made in this class.
        /// </summary>
        private static readonly object _connectionsLock = new object();

        private static readonly ILog _logger = LogManager.GetLogger(typeof (ConnectionWrapper));
        private readonly IDbConnection _connection;
        /// <summary>
        /// Stays 0 until the first Open that actually opens the connection, so anything logged
        /// before that shows id=0.
        /// </summary>
        private int _id;

        public ConnectionWrapper(IDbConnection connection)
        {
            _connection = connection;
            lock (_connectionsLock)
                _connections.Add(this);
        }

        public IDbConnection Connection
        {
            get { return _connection; }
        }

        /// <summary>
        /// The log line is written before the inner connection is disposed. The wrapper then leaves
        /// the shared list, so LogOpenedConnections no longer sees it.
        /// </summary>
        public void Dispose()
        {
            _logger.ErrorFormat("!!! close connection String={0} id={1}", SafeConnectionString, _id);
            _connection.Dispose();
            lock (_connectionsLock)
                _connections.Remove(this);
        }

        public IDbTransaction BeginTransaction()
        {
            return _connection.BeginTransaction();
        }

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            return _connection.BeginTransaction(il);
        }

        /// <summary>
        /// Close only logs and closes. The wrapper stays in the shared list until Dispose, and
        /// LogOpenedConnections skips it because its state is no longer Open.
        /// </summary>
        public void Close()
        {
            _logger.ErrorFormat("!!! close connection String={0} id={1}", SafeConnectionString, _id);
            _connection.Close();
        }

        public void ChangeDatabase(string databaseName)
        {
            _connection.ChangeDatabase(databaseName);
        }

        public IDbCommand CreateCommand()
        {
            return _connection.CreateCommand();
        }

        /// <summary>
        /// An already open connection returns early, so it keeps its id and is neither counted nor
        /// logged a second time.
        /// </summary>
        public void Open()
        {
            if (_connection.State == ConnectionState.Open)
                return;
            _connection.Open();
            _id = ++AliveConnections;
            _logger.ErrorFormat("!!! open connection String={0} id={1}", SafeConnectionString, _id);
        }

        public string ConnectionString
        {
            get { return _connection.ConnectionString; }
            set { _connection.ConnectionString = value; }
        }

        /// <summary>
        /// Parses the string with DbConnectionStringBuilder, whose key lookup ignores case, and
        /// replaces any Password or Pwd value with five asterisks. For example, a Pwd=secret entry
        /// comes out with the value *****.
        /// </summary>
        private string SafeConnectionString
        {
            get
            {
                try
                {
                    var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
                    foreach (var key in new[] { "Password", "Pwd" })
                    {
                        if (builder.ContainsKey(key))
                            builder[key] = "*****";
                    }
                    return builder.ConnectionString;
                }
                catch (ArgumentException)
                {
                    // A string the builder cannot parse is logged as empty, so logging never
                    // throws from here.
                    return string.Empty;
                }
            }
        }

        public int ConnectionTimeout
        {
            get { return _connection.ConnectionTimeout; }
        }

        public string Database
        {
            get { return _connection.Database; }
        }

        public ConnectionState State
        {
            get { return _connection.State; }
        }

        public override string ToString()
        {
            return string.Format("!!! connection String={0} id={1}", SafeConnectionString, _id);
        }

        /// <summary>
        /// Writes a separator line, then each listed wrapper whose state is Open, rendered through
        /// its ToString with the masked string and id. The list lock is held for the whole walk, so
        /// Dispose cannot change the list during iteration.
        /// </summary>
        public static void LogOpenedConnections()
        {
            _logger.Error("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            lock (_connectionsLock)
            {
                foreach (var connectionWrapper in _connections)
                {
                    if (connectionWrapper.State != ConnectionState.Open)
                        continue;
                    _logger.Error(connectionWrapper);
                }
            }
        }
    }
}
