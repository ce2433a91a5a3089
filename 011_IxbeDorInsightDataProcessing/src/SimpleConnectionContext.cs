using System;
using System.Data;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Basic database connection context.
    /// </summary>
    public sealed class SimpleConnectionContext
        : ITransactionContext
    {
        /// <summary>
        /// Creates a <see cref="SimpleConnectionContext"/> instance from the specified connection information object and
        /// short-lived database connection.
        /// </summary>
        /// <param name="value">
        /// Database connection information object.
        /// </param>
        /// <param name="connection">
        /// Database connection.
        /// </param>
        /// <param name="transaction">
        /// Optional database transaction.
        /// </param>
        /// <param name="log">
        /// Optional log writer.
        /// </param>
        public SimpleConnectionContext(
            [NotNull] ConnectionInformation value,
            [NotNull] IDbConnection connection,
            IDbTransaction transaction = null,
            LogWriter log = null)
        {
            // The connection information and the connection are required and checked before
            // anything is stored; the transaction and the log writer may stay null.
            Value = value ?? throw new ArgumentNullException(nameof(value));
            DbConnection = connection ?? throw new ArgumentNullException(nameof(connection));
            // A null transaction is kept as null, which per the property's contract means no
            // commit follows command execution.
            DbTransaction = transaction;
            Log = log;
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current object.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Formats the connection through SecureConnectionString rather than printing the raw
            // value, so ToString can be used in logs.
            return Value.SecureConnectionString();
        }

        /// <summary>
        /// Gets a database transaction; if not set, commit will not be performed after the composition and execution of
        /// SqlCommands.
        /// </summary>
        public IDbTransaction DbTransaction { get; }

        /// <summary>
        /// Gets a database connection information.
        /// </summary>
        public ConnectionInformation Value { get; }

        /// <summary>
        /// Gets a database connection.
        /// </summary>
        public IDbConnection DbConnection { get; }

        /// <summary>
        /// Gets a log writer.
        /// </summary>
        public LogWriter Log { get; }
    }
}
