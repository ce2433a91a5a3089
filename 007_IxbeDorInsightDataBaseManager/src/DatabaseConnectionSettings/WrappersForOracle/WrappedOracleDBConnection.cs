/*
 * Wraps an Oracle provider's connection so that each command it creates, and each reader those
 * commands open, can reach the OracleDBProvider that reads NUMBER columns. All other members
 * forward to the inner connection unchanged; opening, closing, transactions and disposal act on it
 * directly.
 */
using System.Data;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.WrappersForOracle
{
    /// <summary>
    /// An Oracle provider's connection; its commands read NUMBER columns through the provider.
    /// </summary>
    public class WrappedOracleDBConnection : IDbConnection
    {
        public WrappedOracleDBConnection(IDbConnection connection, OracleDBProvider provider)
        {
            Connection = connection;
            // The provider is stored so that commands created here can pass it on to their
            // readers.
            Provider = provider;
        }

        /// <summary>
        /// The provider's own connection.
        /// </summary>
        public IDbConnection Connection { get; }

        public OracleDBProvider Provider { get; }

        public string ConnectionString
        {
            get { return Connection.ConnectionString; }
            set { Connection.ConnectionString = value; }
        }

        public int ConnectionTimeout => Connection.ConnectionTimeout;

        public string Database => Connection.Database;

        public ConnectionState State => Connection.State;

        public IDbTransaction BeginTransaction()
        {
            return Connection.BeginTransaction();
        }

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            return Connection.BeginTransaction(il);
        }

        public void ChangeDatabase(string databaseName)
        {
            Connection.ChangeDatabase(databaseName);
        }

        public void Close()
        {
            Connection.Close();
        }

        public IDbCommand CreateCommand()
        {
            // The inner command is wrapped together with this wrapper rather than the inner
            // connection, so the command's readers can find Provider through it.
            return new WrappedOracleDbCommand(Connection.CreateCommand(), this);
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Dispose()
        {
            // Disposing the wrapper disposes the inner connection too, so the wrapper owns it.
            Connection.Dispose();
        }
    }
}
