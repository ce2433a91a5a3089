/*
 * Holds a database connection and its current transaction for a DBRepository. Disposing it
 * disposes the connection and calls the repository's RemoveConnectionStorage, unless the
 * connection is flagged as external.
 */
using System;
using System.Data;

namespace IxbeDor.Insight.Storage.Repository
{
#pragma warning disable S3881
    internal class ConnectionStorage : IDisposable
    {
        private IDbConnection          _connection;
        private readonly DBRepository dbRepository;
        private IDbTransaction         _transaction;
        private bool                   externalConnection;

        public ConnectionStorage(DBRepository dbRepository)
        {
            this.dbRepository = dbRepository;
        }

        /// <summary>
        /// A connection passed in here is not marked external: ExternalConnection stays false until
        /// set, so Dispose will dispose it.
        /// </summary>
        public ConnectionStorage(IDbConnection connection, DBRepository dbRepository)
        {
            this._connection = connection;
            this.dbRepository = dbRepository;
        }

        public IDbConnection Connection
        {
            get => _connection;
            set => _connection = value;
        }

        public IDbTransaction Transaction
        {
            get => _transaction;
            set => _transaction = value;
        }

        public bool ExternalConnection
        {
            get => externalConnection;
            set => externalConnection = value;
        }

        public void Dispose()
        {
            // With ExternalConnection true, Dispose returns at once, so the connection stays open
            // and the repository is not called.
            if (externalConnection) return;

            if (_connection != null) _connection.Dispose();
            // This runs even when no connection was ever assigned.
            dbRepository.RemoveConnectionStorage();
        }
    }
}
