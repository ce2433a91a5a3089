/*
 * Opens the given connection through ConnectionManager and begins a transaction on it, optionally
 * at a chosen isolation level. Each context is numbered from a process-wide counter for its log
 * lines. Dispose logs and disposes the transaction; this class never commits it.
 */
using System;
using System.Data;
using System.Threading;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	///     Represents the context (settings) of a database transaction.
	/// </summary>
	public sealed class TransactionContext : ITransactionContext
	{
		private static           int counter;
		public TransactionContext(IConnectionContext connection, IsolationLevel? isolationLevel = null)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			var dbConnection = Connection.DbConnection;
			ConnectionManager.OpenConnection(dbConnection, Connection.Value);
			// A null isolation level calls the BeginTransaction overload without one, leaving the
			// level to the provider.
			DbTransaction = isolationLevel == null ? dbConnection.BeginTransaction() : dbConnection.BeginTransaction(isolationLevel.Value);
			Id            = GetId();

			if (Log.IsEnabled())
			{
				Log.Print($"/* {nameof(TransactionContext)} started {this} */");
			}
		}

		private int Id { get; }

		public IConnectionContext Connection { get; }

		private static int GetId()
		{
			// Interlocked.Increment gives concurrent constructors distinct ids starting at 1.
			// ToString shows them as, for example, "#1 => " followed by the connection text.
			return Interlocked.Increment(ref counter);
		}

		public override string ToString()
		{
			return $@"#{Id} => {Connection}";
		}

		/// <summary>
		///     Gets the associated <see cref="IDbTransaction" />.
		/// </summary>
		public IDbTransaction DbTransaction { get; }

		public ConnectionInformation Value => Connection.Value;

		public IDbConnection DbConnection => Connection.DbConnection;

		public LogWriter Log => Connection.Log;

		public void Dispose()
		{
			if (Log.IsEnabled())
			{
				Log.Print($"/* {nameof(TransactionContext)} disposing {this} */");
			}

			DbTransaction.Dispose();
		}
	}
}
