/*
 * Wraps an Oracle provider's command so that each reader it opens is a WrappedOracleDataReader
 * that sends decimal columns through the connection's OracleDBProvider.
 * WrappedOracleDBConnection.CreateCommand creates it and passes itself in, and ExecuteReader finds
 * the provider through that wrapper. Other members forward to the inner DbCommand; ExecuteScalar
 * and ExecuteNonQuery return the inner results unchanged, so a scalar NUMBER does not pass through
 * the provider.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.WrappersForOracle
{
    /// <summary>
    /// A command of a wrapped Oracle connection; its readers read NUMBER columns through the
    /// provider.
    /// </summary>
    public class WrappedOracleDbCommand : IDbCommand
    {
        private readonly WrappedOracleDBConnection _connection;

        public WrappedOracleDbCommand(IDbCommand command, WrappedOracleDBConnection connection)
        {
            // The inner command must be a DbCommand; anything else throws InvalidCastException
            // here.
            Command = (DbCommand)command;
            _connection = connection;
        }

        /// <summary>
        /// The provider's own command.
        /// </summary>
        public DbCommand Command { get; }

        /// <summary>
        /// The wrapped connection; setting a connection sets the provider's own one on the command.
        /// </summary>
        public IDbConnection Connection
        {
            // This always returns the wrapper given to the constructor; the setter changes only
            // the inner command's connection.
            get { return _connection; }
            set
            {
                var wrapped = value as WrappedOracleDBConnection;
                // A wrapped connection is unwrapped because the inner DbCommand needs the
                // provider's own connection; any other value must be a DbConnection or null.
                Command.Connection = (DbConnection)(wrapped != null ? wrapped.Connection : value);
            }
        }

        public IDbTransaction Transaction
        {
            get { return Command.Transaction; }
            // The value must be a DbTransaction or null, such as the one the wrapper's
            // BeginTransaction returns from the inner connection.
            set { Command.Transaction = (DbTransaction)value; }
        }

        public string CommandText
        {
            get { return Command.CommandText; }
            set { Command.CommandText = value; }
        }

        public int CommandTimeout
        {
            get { return Command.CommandTimeout; }
            set { Command.CommandTimeout = value; }
        }

        public CommandType CommandType
        {
            get { return Command.CommandType; }
            set { Command.CommandType = value; }
        }

        public IDataParameterCollection Parameters => Command.Parameters;

        public UpdateRowSource UpdatedRowSource
        {
            get { return Command.UpdatedRowSource; }
            set { Command.UpdatedRowSource = value; }
        }

        public void Cancel()
        {
            Command.Cancel();
        }

        public IDbDataParameter CreateParameter()
        {
            return Command.CreateParameter();
        }

        public int ExecuteNonQuery()
        {
            return Command.ExecuteNonQuery();
        }

        public IDataReader ExecuteReader()
        {
            // Passes CommandBehavior.Default so that both overloads wrap the reader.
            return ExecuteReader(CommandBehavior.Default);
        }

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            IDataReader reader = Command.ExecuteReader(behavior);
            // Number columns are read from the result's field types before any row and stay fixed
            // for this reader; a later NextResult does not recompute them.
            return new WrappedOracleDataReader(reader, _connection.Provider, GetNumberColumns(reader));
        }

        public object ExecuteScalar()
        {
            return Command.ExecuteScalar();
        }

        public void Prepare()
        {
            Command.Prepare();
        }

        public void Dispose()
        {
            Command.Dispose();
        }

        /// <summary>
        /// Ordinals of the decimal (Oracle NUMBER) columns.
        /// </summary>
        private static HashSet<int> GetNumberColumns(IDataReader reader)
        {
            var columns = new HashSet<int>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Example: columns NAME (string), AMOUNT (decimal) and QTY (decimal) give {1, 2}.
                // Only a field type of exactly decimal counts, and a result with no columns gives
                // an empty set.
                if (reader.GetFieldType(i) == typeof(decimal))
                {
                    columns.Add(i);
                }
            }
            return columns;
        }
    }
}
