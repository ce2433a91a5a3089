/*
 * Runs SQL through connection contexts with timing and logging, and uses that to turn query
 * results into temporary tables. The private Execute helpers print the query, build a
 * SqlExecutionContext that carries any ambient transaction, and time the call. The public
 * extensions layer transactions, context creation, retries and reader logging on top of them. The
 * ExecuteInsert family walks a result's dependent queries first. It then creates the table, builds
 * indexes and fills the table, either with one INSERT statement or by reading rows from an
 * external connection and bulk inserting them into the deploy connection. Each created table adds
 * its SqlDropTable to a caller-owned collection, which is also used to spot a result that is
 * materialized twice.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

#endregion

namespace IxbeDor.Insight.DataProcessing
{
	public static class QueryExecution
	{
		/// <summary>
		/// Cap on logged rows: WithDefaultLogging passes it as maxRows, and the external insert
		/// paths pass it to PrepareForLogging.
		/// </summary>
		public const int MaxLoggedResults = 100;

		/// <summary>
		/// Default prolog text for StartQueryExecution, so every timed statement gets the same
		/// label in the log.
		/// </summary>
		public const string QueryExecutionProlog = "Query Execution";

		/// <summary>
		/// Stopwatch name used for every execution scope started by StartQueryExecution.
		/// </summary>
		private const string QueryExecutionTimer = "QueryExecution::Execution";
		/// <summary>
		/// Stopwatch name that WithDefaultLogging gives to reader wrappers, so time spent reading
		/// rows is kept apart from execution time.
		/// </summary>
		private const string QueryReadingTimer = "QueryExecution::Reading";

		#region Private methods

		/// <summary>
		/// Shared synchronous path: it checks the arguments, prints the query to connection.Log,
		/// builds the execution context and runs the delegate inside a timing scope. The delegate's
		/// result is returned unchanged.
		/// </summary>
		private static T Execute<T>(Func<SqlExecutionContext, T> execute, ISqlQuery query, IConnectionContext connection, IEnumerable<SqlParam> parameters = null, ConnectionInformation external = null)
		{
			if(execute == null)
				throw new ArgumentNullException(nameof(execute));
			if(query == null)
				throw new ArgumentNullException(nameof(query));
			if(connection == null)
				throw new ArgumentNullException(nameof(connection));

			var log = connection.Log;
			log.PrintQuery(query, connection.Value);

			var context = CreateExecutionContext(connection, query, parameters, external);

			using(var execution = StartQueryExecution(log))
			{
				var result = execute(context);

				// For a scalar or non-query result the timer's epilogue records its text, for
				// example "Result: 5" after five affected rows, or "Result: <Null>" for a null
				// scalar.
				if(execution != null && !(result is IDataReader))     // DataReader is Enumerable, we can't dispose simple expression ({foreach, using} can)   
				{
					execution.Epilogue = $@"Result: {result?.ToString() ?? @"<Null>"}";
				}

				return result;
			}
		}

		/// <summary>
		/// Async version of Execute. It logs through the log argument rather than connection.Log,
		/// and it passes the cancellation token into the execution context.
		/// </summary>
		private static async Task<T> ExecuteAsync<T>(Func<SqlExecutionContext, Task<T>> execute, ISqlQuery query, IConnectionContext connection, IEnumerable<SqlParam> parameters = null,
													 ConnectionInformation external = null, LogWriter log = null, CancellationToken cancellationToken = default)
		{
			if(execute == null)
				throw new ArgumentNullException(nameof(execute));
			if(query == null)
				throw new ArgumentNullException(nameof(query));
			if(connection == null)
				throw new ArgumentNullException(nameof(connection));

			log.PrintQuery(query, connection.Value);

			var context = CreateExecutionContext(connection, query, parameters, external, cancellationToken);

			using(var logging = StartQueryExecution(log))
			{
				// ConfigureAwait(false) lets the rest of the method run without returning to the
				// caller's synchronization context.
				var result = await execute(context).ConfigureAwait(false);

				if(logging != null && !(result is IDataReader))     // DataReader is Enumerable, we can't dispose simple expression ({foreach, using} can)   
				{
					logging.Epilogue = $@"Result: {result?.ToString() ?? @"<Null>"}";
				}

				return result;
			}
		}

		/// <summary>
		/// Builds the SqlExecutionContext from the connection's info, its open DbConnection and,
		/// when there is one, its transaction. The cancellation token goes onto the context.
		/// </summary>
		private static SqlExecutionContext CreateExecutionContext(IConnectionContext connection, ISqlQuery query, IEnumerable<SqlParam> parameters = null,
																  ConnectionInformation external = null, CancellationToken cancellationToken = default)
		{
			if(connection == null)
				throw new ArgumentNullException(nameof(connection));

			// A context that also implements ITransactionContext (TransactionContext or
			// ExistingTransactionContext) makes the command enlist in its DbTransaction. A plain
			// connection context gives a null transaction.
			var transaction = connection as ITransactionContext;

			var context = new SqlExecutionContext(connection.Value, query, connection.DbConnection, transaction?.DbTransaction, parameters)
			{
				CancellationToken = cancellationToken
			};

			// UseSchema is overridden only when a target connection is supplied; otherwise the
			// context keeps its default.
			if(external is not null)
				context.UseSchema = external.UseSchema;

			return context;
		}

		#endregion
	
		/// <summary>
		/// Plain upcast that lets a transaction be passed where the IConnectionContext overloads
		/// are wanted, so queries run inside that transaction.
		/// </summary>
		public static IConnectionContext AsConnection(this ITransactionContext transaction)
		{
			return transaction;
		}

		#region Transaction support

		/// <summary>
		/// A null isolation level is passed on to TransactionContext unchanged, so the public
		/// overload without a level lets TransactionContext choose.
		/// </summary>
		private static TransactionContext BeginTransactionCore(this IConnectionContext connection, IsolationLevel? isolationLevel = null)
		{
			return new TransactionContext(connection, isolationLevel);
		}

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static TransactionContext BeginTransaction(this IConnectionContext connection)
		{
			return BeginTransactionCore(connection);
		}

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static TransactionContext BeginTransaction(this IConnectionContext connection, IsolationLevel isolationLevel)
		{
			return BeginTransactionCore(connection, isolationLevel);
		}

		/// <exception cref="ArgumentNullException">Connection or transaction is null.</exception>
		public static ITransactionContext SetTransaction(this IConnectionContext connection, IDbTransaction transaction)
		{
			// Wraps a transaction the caller already started. Nothing is begun here, and
			// committing or rolling back stays with whoever owns the transaction.
			return new ExistingTransactionContext(connection, transaction);
		}

		/// <summary>
		/// Pairs an existing IDbTransaction with a connection context. Value, DbConnection and Log
		/// all forward to the wrapped context, so only the transaction differs, and Execute picks
		/// it up through the ITransactionContext check.
		/// </summary>
		private sealed class ExistingTransactionContext : ITransactionContext, IConnectionContext
		{
			public ExistingTransactionContext(IConnectionContext connection, IDbTransaction transaction)
			{
				Connection = connection ?? throw new ArgumentNullException(nameof(connection));

				DbTransaction = transaction ?? throw new ArgumentNullException(nameof(transaction));
			}

			private IConnectionContext Connection { get; }

			public IDbTransaction DbTransaction { get; }


			public ConnectionInformation Value => Connection.Value;

			public IDbConnection DbConnection => Connection.DbConnection;

			public LogWriter Log => Connection.Log;
		}

		/// <exception cref="ArgumentNullException">Transaction is null.</exception>
		public static void Commit(this ITransactionContext transaction)
		{
			if(transaction is null)
				throw new ArgumentNullException(nameof(transaction));

			// The commit runs inside a timing scope whose prolog names the transaction, so its
			// duration is logged like any query.
			using(transaction.Log.StartQueryExecution(string.Format(@"Commit {0}", transaction)))
			{
				transaction.DbTransaction.Commit();
			}
		}

		/// <exception cref="ArgumentNullException">Transaction is null.</exception>
		public static void Rollback(this ITransactionContext transaction)
		{
			if(transaction is null)
				throw new ArgumentNullException(nameof(transaction));

			// Same timed scope as Commit, so rollbacks also show in the log with their duration.
			using(transaction.Log.StartQueryExecution(string.Format(@"Rollback {0}", transaction)))
			{
				transaction.DbTransaction.Rollback();
			}
		}
		#endregion

		#region Context creation extensions

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static ConnectionContext CreateContext(this ConnectionInformation connection, LogWriter log = null)
		{
			// Context with no file path settings. The optional log is passed straight to
			// ConnectionContext.
			return new ConnectionContext(connection, null, log);
		}

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static ConnectionContext CreateContext(this ConnectionInformation connection, IFilePathSettings filePathSettings, LogWriter log = null)
		{
			return new ConnectionContext(connection, filePathSettings, log);
		}

		/// <exception cref="ArgumentNullException">Project is null.</exception>
		public static ConnectionContext CreateConnectionContext(this Project project, LogWriter log = null)
		{
			if(project is null)
				throw new ArgumentNullException(nameof(project));

			// Uses the project's deploy connection together with the project's file path settings.
			return new ConnectionContext(project.DeployConnection, project.FilePathSettings, log);
		}

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static SimpleConnectionContext CreateSimpleContext(this ConnectionInformation value, IDbConnection connection, IDbTransaction transaction = null)
		{
			// Wraps a connection and optional transaction supplied by the caller. No log writer is
			// attached.
			return new SimpleConnectionContext(value, connection, transaction, null);
		}

		/// <exception cref="ArgumentNullException">Project is null.</exception>
		internal static DeployConnectionContext CreateDeployConnectionContext(this Project project, LogWriter log = null)
		{
			if(project is null)
				throw new ArgumentNullException(nameof(project));

			// Deploy context where the deploy connection is also the active connection value.
			return new DeployConnectionContext(project.DeployConnection, project.FilePathSettings, log);
		}

		/// <exception cref="ArgumentNullException">Project is null.</exception>
		internal static DeployConnectionContext CreateDeployConnectionContext(this Project project, ConnectionInformation value, LogWriter log = null)
		{
			if(project is null)
				throw new ArgumentNullException(nameof(project));

			// Keeps the project's deploy connection as Deploy while making another connection info
			// the active Value.
			return new DeployConnectionContext(project.DeployConnection, value, project.FilePathSettings, log);
		}

		#endregion

		#region Connection extensions

		/// <see cref="Open"/>
		public static bool IsOpened(this IConnectionContext connection)
		{
			// A null context and a context whose DbConnection is null both count as opened. Any
			// state other than Closed also counts, so Open is skipped for them, for example by the
			// retry helper's BeginTransaction.
			return connection is null || connection.DbConnection?.State != ConnectionState.Closed;
		}

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static void Open(this IConnectionContext connection)
		{
			if(connection is null)
				throw new ArgumentNullException(nameof(connection));

			// ConnectionManager opens the connection first. The log line follows only after a
			// successful open and names the concrete context type.
			ConnectionManager.OpenConnection(connection.DbConnection, connection.Value);

			connection.Log.Print($@"/* {connection.GetType().Name} opened {connection} */");
		}

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static Task OpenAsync(this IConnectionContext connection, CancellationToken cancellationToken = default)
		{
			if(connection is null)
				throw new ArgumentNullException(nameof(connection));

			// Unlike Open, the async version writes no log line after opening.
			return ConnectionManager.OpenConnectionAsync(connection.DbConnection, connection.Value, cancellationToken);
		}
		#endregion

		#region SQL execution extensions

		/// <summary>
		/// Returns whatever SqlQueryExecutor.ExecuteNonQuery reports, normally the affected row
		/// count.
		/// </summary>
		public static int ExecuteNonQuery(this IConnectionContext connection, ISqlQuery query, IEnumerable<SqlParam> parameters = null, ConnectionInformation external = null)
		{
			return Execute(SqlQueryExecutor.ExecuteNonQuery, query, connection, parameters, external);
		}

		public static object ExecuteScalar(this IConnectionContext connection, ISqlQuery query, IEnumerable<SqlParam> parameters = null, ConnectionInformation external = null)
		{
			return Execute(SqlQueryExecutor.ExecuteScalar, query, connection, parameters, external);
		}

		public static IDataReader ExecuteReader(this IConnectionContext connection, ISqlQuery query, IEnumerable<SqlParam> parameters = null, ConnectionInformation external = null)
		{
			// Returns the executor's ReaderWrapper as an IDataReader. Execute adds no result
			// epilogue for readers, and the caller must dispose the reader.
			return Execute<ReaderWrapper>(SqlQueryExecutor.ExecuteReader, query, connection, parameters, external);
		}

		public static IDataReader ExecuteReaderWithDefaultLogging(this IConnectionContext connection,
																  ISqlQuery query,
																  IEnumerable<SqlParam> parameters = null,
																  ConnectionInformation external = null)
		{
			// ExecuteReader runs first and throws on a null connection, so connection?.Log is only
			// a guard. The wrapper is added only when info logging is on.
			return connection.ExecuteReader(query, parameters, external)
							 .WithDefaultLogging(connection?.Log);
		}

		/// <summary>
		/// Bulk insert path that skips Execute and its execution context. It passes the transaction
		/// directly and returns the number of rows held by the query, not a count reported by the
		/// database.
		/// </summary>
		public static int ExecuteNonQuery(this IConnectionContext connection, SqlFastInsert query)
		{
			if(connection == null)
				throw new ArgumentNullException(nameof(connection));
			if(query == null)
				throw new ArgumentNullException(nameof(query));

			var log = connection.Log;
			log.PrintQuery(query, connection.Value);

			var numberOfRows = query.Rows.Count;
			// With zero rows no command is sent; the method logs a note and returns 0.
			if(numberOfRows > 0)
			{
				var transaction = connection as ITransactionContext;
				using(log.StartQueryExecution())
				{
					SqlQueryExecutor.ExecuteNonQuery(connection.Value, query, connection.DbConnection, transaction?.DbTransaction);
				}
			}
			else
				log.Print("There are no rows in {0}.", nameof(SqlFastInsert));

			return numberOfRows;
		}

		/// <summary>
		/// Combines the queries into one SqlQueryBatch and runs it as a single non-query. An empty
		/// sequence sends nothing and returns -1, which tells it apart from a batch that affected 0
		/// rows.
		/// </summary>
		public static int ExecuteBatch(this IConnectionContext connection, IEnumerable<ISqlQuery> queries)
		{
			if(connection == null)
				throw new ArgumentNullException(nameof(connection));

			var batch = new SqlQueryBatch(queries);
			if(batch.Any())
				return connection.ExecuteNonQuery(batch);

			return -1;
		}

		/// <summary>
		/// Full async overload: every option goes through ExecuteAsync, including the log that is
		/// printed to.
		/// </summary>
		public static Task<int> ExecuteNonQueryAsync(this IConnectionContext connection, ISqlQuery query, IEnumerable<SqlParam> parameters = null,
													 ConnectionInformation external = null, LogWriter log = null, CancellationToken cancellationToken = default)
		{
			return ExecuteAsync(SqlQueryExecutor.ExecuteNonQueryAsync, query, connection, parameters, external, log, cancellationToken);
		}

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static Task<int> ExecuteNonQueryAsync(this IConnectionContext connection, ISqlQuery query, LogWriter log, CancellationToken cancellationToken = default)
		{
			// Shorthand that supplies only a log and a token; parameters and the external
			// connection stay null.
			return connection.ExecuteNonQueryAsync(query, log: log, cancellationToken: cancellationToken);
		}

		public static Task<object> ExecuteScalarAsync(this IConnectionContext connection, ISqlQuery query, IEnumerable<SqlParam> parameters = null,
													  ConnectionInformation external = null, LogWriter log = null, CancellationToken cancellationToken = default)
		{
			return ExecuteAsync(SqlQueryExecutor.ExecuteScalarAsync, query, connection, parameters, external, log, cancellationToken);
		}

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static Task<object> ExecuteScalarAsync(this IConnectionContext connection, ISqlQuery query, LogWriter log, CancellationToken cancellationToken = default)
		{
			return connection.ExecuteScalarAsync(query, log: log, cancellationToken: cancellationToken);
		}

		/// <summary>
		/// Returns the executor's DbDataReader without a logging wrapper. The caller disposes it.
		/// </summary>
		public static Task<DbDataReader> ExecuteReaderAsync(this IConnectionContext connection, ISqlQuery query, IEnumerable<SqlParam> parameters = null,
															ConnectionInformation external = null, LogWriter log = null, CancellationToken cancellationToken = default)
		{
			return ExecuteAsync(SqlQueryExecutor.ExecuteReaderAsync, query, connection, parameters, external, log, cancellationToken);
		}

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static Task<DbDataReader> ExecuteReaderAsync(this IConnectionContext connection, ISqlQuery query, LogWriter log, CancellationToken cancellationToken = default)
		{
			return connection.ExecuteReaderAsync(query, log: log, cancellationToken: cancellationToken);
		}

		#endregion

		#region IQueryResult conversion to SQL queries

		/// <summary>
		/// Chooses the connection a result's query should run on, by its runtime type. Null, and
		/// any type not listed, give null, which callers read as "use the deploy connection".
		/// </summary>
		internal static ConnectionInformation GetExternalConnection(this DeployConnectionContext connection, IQueryResult<ISqlQuery> result)
		{
			if(connection is null)
				throw new ArgumentNullException(nameof(connection));

			switch(result)
			{
				case null:
					return null;
				case MetricResult mResult:
					return connection.GetExternalConnection(mResult);
				case OnDemandRecordQueryResult odResult:
					return connection.GetExternalConnection(odResult);
				case CustomRecordQueryResult crResult:
					return GetExternalConnection(crResult);
				default:
					return null;
			}
		}

		/// <summary>
		/// Custom record queries carry their own external connection, which may itself be null.
		/// </summary>
		private static ConnectionInformation GetExternalConnection(CustomRecordQueryResult result)
		{
			return result.Query.ExternalConnection;
		}
		
		/// <summary>
		/// For metrics, a non-null connection is returned only when the metric is on-demand and its
		/// select has no temporary table. Any temporary table in the select makes the method return
		/// null, so the query stays on the deploy connection.
		/// </summary>
		private static ConnectionInformation GetExternalConnection(this DeployConnectionContext connection, MetricResult result)
		{
			if(connection is null)
				throw new ArgumentNullException(nameof(connection));

			// Local function evaluated on demand, so the select's tables are scanned only in the
			// branches that need them.
			bool DoesNotHaveTemporaryTables() => !result.Query.Select.GetTables().Any(item => item.IsTemporary);

			if(result.Key.Kind == MetricKind.Derived && DoesNotHaveTemporaryTables())
			{
				var metric = (DerivedMetric)result.Key.Metric;

				// Depth-first flattening of derived metrics into their leaf operands. For D = A +
				// E with E = B * C it yields A, B, C, and only the first leaf, A, decides whether
				// an on-demand connection is used.
				IEnumerable<Metric> FlatMetrics(Metric item)
				{
					if(item.Kind() == MetricKind.Derived)
					{
						return AnotherKpiCollectorVisitor
							  .FindOperands(((DerivedMetric)item).Statement)
							  .SelectMany(v => FlatMetrics(v.Metric.Document));
					}

					return new[] { item };
				}

				var derivedMetric = FlatMetrics(metric).FirstOrDefault();

				if(derivedMetric.IsOnDemand())
					return ((IDBMappingDocument)derivedMetric).GetOnDemandConnection(connection.Deploy);

				return null;
			}
			
			// Non-derived metrics reach this point, and so do derived ones whose select has
			// temporary tables; for the latter the check below returns null.
			var onDemandMetric = (result.Key.Metric.IsOnDemand() ? result.Key.Metric as IDBMappingDocument : null);

			if(onDemandMetric == null)
				return null;

			if(!DoesNotHaveTemporaryTables())
				return null;

			return onDemandMetric.GetOnDemandConnection(connection.Deploy);
		}

		private static ConnectionInformation GetExternalConnection(this DeployConnectionContext connection, OnDemandRecordQueryResult result)
		{
			if(connection is null)
				throw new ArgumentNullException(nameof(connection));

			// A null result gives null. Otherwise the record query resolves its own connection
			// against the deploy connection.
			return result?.Query.Connection(connection.Deploy);
		}

		/// <exception cref="ArgumentNullException">Result is null.</exception>
		public static SqlCreateTable GetCreateTable(this IQueryResult<ISqlQuery> table)
		{
			if(table == null)
				throw new ArgumentNullException(nameof(table));

			// Always builds a new CREATE TABLE from the result's table and column list.
			return new SqlCreateTable(table.Table, false, table.Columns.ToArray());
		}

		/// <exception cref="ArgumentNullException">Result is null.</exception>
		public static IReadOnlyCollection<SqlCreateIndex> GetCreateIndexes(this IQueryResult<ISqlQuery> table)
		{
			if(table == null)
				throw new ArgumentNullException(nameof(table));

			// Only results that implement IIndexedQueryResult contribute indexes. Others, and a
			// null Indexes list, give an empty list, never null.
			return (table as IIndexedQueryResult<ISqlQuery>)?.Indexes ?? Sequence.EmptyReadOnlyList<SqlCreateIndex>();
		}

		/// <exception cref="ArgumentNullException">Result is null.</exception>
		private static SqlInsert GetInsert(this IQueryResult<ISqlQuery> table, ExternalQuery external = null)
		{
			if(table == null)
				throw new ArgumentNullException(nameof(table));

			// An external query, when given, replaces the result's own query source. The cast lets
			// ?? combine the two types.
			var source = (IQuerySource<ISqlQuery>)external ?? table.Query;

			// No source query means nothing to insert; callers skip the insert step on null.
			if(source.Query == null)
				return null;

			// A source that is already an INSERT is used as is instead of being wrapped again.
			if(source.Query is SqlInsert insert)
				return insert;

			// Otherwise builds an INSERT ... SELECT into the result's table with its columns, in
			// that order.
			return new SqlInsert(table.Table, source.Query, table.Columns.ToArray());
		}

		/// <exception cref="ArgumentNullException">Result is null.</exception>
		public static SqlSelect GetSelect(this IQueryResult<ISqlQuery> table, params ISqlExpression[] columns)
		{
			return table.GetSelect(columns.AsEnumerable());
		}

		/// <exception cref="ArgumentNullException">Result is null.</exception>
		public static SqlSelect GetSelect(this IQueryResult<ISqlQuery> table, IEnumerable<ISqlExpression> columns)
		{
			if(table == null)
				throw new ArgumentNullException(nameof(table));

			// A null column list selects every column of the result.
			var cols = columns?.Otherwise(table.Columns) ?? table.Columns;

			// Plain select of the given columns from the result's table; the clauses passed as
			// null are left out.
			return new SqlSelect(table.Table, cols, null, null, null, null, null);
		}

		/// <exception cref="ArgumentNullException">Result is null.</exception>
		public static SqlDropTable GetDropTable(this IQueryResult<ISqlQuery> table)
		{
			if(table == null)
				throw new ArgumentNullException(nameof(table));

			// Each call builds a new drop statement, so the duplicate check in ExecuteInsert
			// depends on how SqlDropTable compares for equality.
			return new SqlDropTable(table.Table);
		}

		#endregion

		#region Logging support

		/// <exception cref="ArgumentNullException">Log is null.</exception>
		public static TimerLogging StartQueryExecution(this LogWriter log)
		{
			// Starts a timing scope with the default prolog. Disposing the returned object ends
			// the scope.
			return log.StartQueryExecution(QueryExecutionProlog);
		}

		/// <exception cref="ArgumentNullException">Log is null.</exception>
		public static TimerLogging StartQueryExecution(this LogWriter log, string prolog)
		{
			// Both overloads share QueryExecutionTimer, so all execution timings gather under one
			// stopwatch name.
			return log.StartStopwatch(prolog, QueryExecutionTimer);
		}

		/// <exception cref="ArgumentNullException">Reader is null.</exception>
		public static IDataReader WithLogging(this IDataReader reader, LogWriter log, int? maxRows = null, string timerName = null)
		{
			// When info logging is off the original reader is returned, so the wrapper costs
			// nothing.
			if(!log.IsInfoEnabled())
				return reader;

			var loggedReader = new LoggingDataReader(reader, log, maxRows, timerName);

			return loggedReader;
		}

		/// <exception cref="ArgumentNullException">Reader is null.</exception>
		public static IDataReader WithDefaultLogging(this IDataReader reader, LogWriter log)
		{
			// Logs at most MaxLoggedResults rows and times reading under QueryReadingTimer.
			return reader.WithLogging(log, MaxLoggedResults, QueryReadingTimer);
		}
		#endregion

		#region Retry execution support

		/// <summary>
		/// Adapter that lets DbRetryExecution retry work on a connection context. The base class
		/// gets the context's connection info (used to classify exceptions), and this class opens
		/// connections, starts transactions and logs each failed attempt.
		/// </summary>
		private sealed class ContextRetryExecution : DbRetryExecution<IConnectionContext, ITransactionContext>
		{
			public ContextRetryExecution(IConnectionContext context, IsolationLevel isolationLevel = IsolationLevel.Unspecified)
				: base(context?.Value, isolationLevel)
			{
				Context = context ?? throw new ArgumentNullException(nameof(context));
			}

			private IConnectionContext Context { get; }

			public override string ToString()
			{
				return Context.ToString();
			}

			/// <summary>
			/// Opens a closed connection before starting a transaction at the configured isolation
			/// level, so a retry can begin from a connection that was closed.
			/// </summary>
			public override ITransactionContext BeginTransaction(IConnectionContext connection)
			{
				if(connection == null)
					throw new ArgumentNullException(nameof(connection));

				if(!connection.IsOpened())
					connection.Open();

				return connection.BeginTransaction(IsolationLevel);
			}

			/// <summary>
			/// Same as BeginTransaction, except that the connection is opened asynchronously with
			/// the caller's token.
			/// </summary>
			public override async Task<ITransactionContext> BeginTransactionAsync(IConnectionContext connection, CancellationToken cancellationToken = default)
			{
				if(connection == null)
					throw new ArgumentNullException(nameof(connection));

				if(!connection.IsOpened())
					await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

				return connection.BeginTransaction(IsolationLevel);
			}

			/// <summary>
			/// Only disposes the transaction. Committing is left to whoever drives the retry.
			/// </summary>
			public override void EndTransaction(ITransactionContext transaction)
			{
				(transaction as IDisposable)?.Dispose();
			}

			/// <summary>
			/// Logs each failure with its attempt number. With RetryCount 3, attempt 2 logs "[2 of
			/// 3], repeat execution." and attempt 3 logs "end execution.". Every exception that
			/// ConnectionManager does not class as transient is labelled "Deadlock".
			/// </summary>
			public override void HandleException(Exception exception, int tryIndex)
			{
				var repeat = tryIndex == RetryCount ? "end" : "repeat";
				var type = ConnectionManager.IsTransientException(exception, ConnectionInformation) ? "Transient" : "Deadlock";

				Context.Log?.PrintException(exception, $@"{type} exception occurred [{tryIndex} of {RetryCount}], {repeat} execution.");
			}
		}

		/// <exception cref="ArgumentNullException">Connection is null.</exception>
		public static IRetryExecution<IConnectionContext, ITransactionContext> CreateRetryExecution(this IConnectionContext connection, IsolationLevel isolationLevel = IsolationLevel.Unspecified)
		{
			// Each call builds a new retry driver for the connection.
			return new ContextRetryExecution(connection, isolationLevel);
		}

		/// <exception cref="ArgumentNullException">Connection or execute are null.</exception>
		public static void Retry(this IConnectionContext connection, Action execute)
		{
			Common.RetryExecution.Retry(connection.CreateRetryExecution(), execute);
		}

		/// <exception cref="ArgumentNullException">Connection or execute are null.</exception>
		public static void Retry(this IConnectionContext connection, Action<ITransactionContext> execute, bool useTransaction = false)
		{
			// With useTransaction false, null is passed in place of the connection, and
			// Common.RetryExecution decides what the delegate receives.
			Common.RetryExecution.Retry(connection.CreateRetryExecution(), execute, useTransaction ? connection : null);
		}

		/// <exception cref="ArgumentNullException">Connection or execute are null.</exception>
		public static T Retry<T>(this IConnectionContext connection, Func<T> execute)
		{
			return Common.RetryExecution.Retry(connection.CreateRetryExecution(), execute);
		}

		/// <exception cref="ArgumentNullException">Connection or execute are null.</exception>
		public static T Retry<T>(this IConnectionContext connection, Func<ITransactionContext, T> execute, bool useTransaction = false)
		{
			return Common.RetryExecution.Retry(connection.CreateRetryExecution(), execute, useTransaction ? connection : null);
		}

		/// <exception cref="ArgumentNullException">Connection or execute are null.</exception>
		public static Task RetryAsync(this IConnectionContext connection, Func<Task> execute, CancellationToken cancellationToken = default)
		{
			return Common.RetryExecution.RetryAsync(connection.CreateRetryExecution(), execute, cancellationToken);
		}

		/// <exception cref="ArgumentNullException">Connection or execute are null.</exception>
		public static Task RetryAsync(this IConnectionContext connection, Func<ITransactionContext, Task> execute, bool useTransaction = false, CancellationToken cancellationToken = default)
		{
			return Common.RetryExecution.RetryAsync(connection.CreateRetryExecution(), execute, useTransaction ? connection : null, cancellationToken);
		}

		/// <exception cref="ArgumentNullException">Connection or execute are null.</exception>
		public static Task<T> RetryAsync<T>(this IConnectionContext connection, Func<Task<T>> execute, CancellationToken cancellationToken = default)
		{
			return Common.RetryExecution.RetryAsync(connection.CreateRetryExecution(), execute, cancellationToken);
		}

		/// <exception cref="ArgumentNullException">Connection or execute are null.</exception>
		public static Task<T> RetryAsync<T>(this IConnectionContext connection, Func<ITransactionContext, Task<T>> execute, bool useTransaction = false, CancellationToken cancellationToken = default)
		{
			return Common.RetryExecution.RetryAsync(connection.CreateRetryExecution(), execute, useTransaction ? connection : null, cancellationToken);
		}
		#endregion

		#region Execute insert


		/// <exception cref="ArgumentNullException">Result or Tables are null.</exception>
		public static void ExecuteInsert(this IConnectionContext connection, IQueryResult<ISqlQuery> result, ICollection<SqlDropTable> tables)
		{
			// Materializes one result as a temporary table. Its dependent queries run first, then
			// comes the result's own create-index-insert sequence. Each created table adds its
			// drop statement to tables.
			if(result == null)
				throw new ArgumentNullException(nameof(result));
			if(tables == null)
				throw new ArgumentNullException(nameof(tables));

			//Insert order determines query execution order, so avoiding recursion there
			if(result.Query != null)
				connection.ExecuteInsert(result.Query.Queries, tables);

			var create = result.GetCreateTable();
			if(create != null)
			{
				var drop = result.GetDropTable();

				// A drop statement already in the collection means this result was materialized
				// before; the method logs and returns without creating the table again.
				if(tables.Contains(drop))
				{
					connection.Log.Print($@"/* [!] DropTable for temporary table {result} already generated. Looks like query result reused, that does not supported. */");
					return;
				}

				connection.Log.Print(@"/* Next temporary table is: {0} */", result);

				// The drop is recorded right after the create succeeds, so the caller can clean up
				// the table even if a later step throws.
				connection.ExecuteNonQuery(create);
				tables.Add(drop);

				// Oracle indexes (flag true) are built before the data is inserted, and every
				// other database's indexes (flag false) after it. For any one connection exactly
				// one of the two calls does work.
				connection.ExecuteCreateIndexes(result, true);

				var insert = result.GetInsert();
				if(insert != null)
				{
					connection.ExecuteNonQuery(insert);
				}

				connection.ExecuteCreateIndexes(result, false);
			}
		}

		/// <exception cref="ArgumentNullException">Results or Tables are null.</exception>
		public static void ExecuteInsert(this IConnectionContext connection, IEnumerable<IQueryResult<ISqlQuery>> results, ICollection<SqlDropTable> tables)
		{
			// Results are processed in sequence order and share one tables collection, so later
			// results can depend on tables that earlier ones created.
			if(results == null)
				throw new ArgumentNullException(nameof(results));

			foreach(var result in results)
			{
				connection.ExecuteInsert(result, tables);
			}
		}

		/// <exception cref="ArgumentNullException">Connection or result are null.</exception>
		public static void ExecuteCreateIndexes(this IConnectionContext connection, IQueryResult<ISqlQuery> result, bool? onlyForOracle = null)
		{
			// Builds the result's indexes as one batch. onlyForOracle null runs them everywhere;
			// true runs them only on Oracle and false only on other databases. For example, false
			// on Oracle returns at once.
			if(connection == null)
				throw new ArgumentNullException(nameof(connection));
			if(result == null)
				throw new ArgumentNullException(nameof(result));

			if(onlyForOracle.HasValue && !((connection.Value.DatabaseType == EDatabaseType.Oracle) == onlyForOracle.Value))
				return;

			var queries = GetCreateIndexes(result);
			if(queries != null && queries.Any())
			{
				// On Oracle each index is rebuilt with a name from GenerateTableName; columns,
				// uniqueness, clustering and alias prefix are copied over.
				if(connection.Value.DatabaseType == EDatabaseType.Oracle)
				{
					//Oracle table name length can be 30 chars at most
					queries = queries
							 .Select(item => new
											 {
												 item, IndexName = connection.Value.DatabaseType.GenerateTableName(item.IndexName)
											 })
							 .Select(a => new SqlCreateIndex(a.IndexName, a.item.Table, null)
										  {
											  Columns =
											  {
												  a.item.Columns
											  },
											  IsUnique = a.item.IsUnique,
											  IsClustered = a.item.IsClustered,
											  AliasPrefix = a.item.AliasPrefix
										  })
							 .ToList();
				}

				// All index statements go in one batch, so one round trip builds them all.
				var batch = new SqlQueryBatch(queries);
				connection.ExecuteNonQuery(batch);
			}
		}

		/// <exception cref="ArgumentNullException">Result or Tables are null.</exception>
		internal static void ExecuteInsert(this DeployConnectionContext connection, IQueryResult<ISqlQuery> result, ICollection<SqlDropTable> tables, ExternalQueryFilters filters,
										   Func<ExternalQueryContext, IEnumerable<object[]>> externalReader = null,
                                           Func<IQueryResult<ISqlQuery>, bool> specialInsert = null, Action<IQueryResult<ISqlQuery>> post = null)
		{
			// Deploy-aware version of ExecuteInsert. It can replace a metric's query with an
			// external query built from the filters, and it chooses among external reading, a
			// caller-supplied insert, a single INSERT statement and a read-then-bulk-insert copy.
			if(result == null)
				throw new ArgumentNullException(nameof(result));
			if(tables == null)
				throw new ArgumentNullException(nameof(tables));
			if(filters == null)
				throw new ArgumentNullException(nameof(filters));

			ExternalQuery externalQuery = null;

			// OLAP multi-metric results always build their external query from the filters, and
			// they skip the dependency walk done in the other branch.
			if(result is OlapMetricMultiResult olapResult)
			{
				externalQuery = olapResult.ExternalQuery.BuildQuery(filters);
			}
			else if(result.Query != null)     //Insert order determines query execution order, so avoiding recursion there
			{
				var externalSource = (result.Query as MetricQuery)?.External;
				if(externalSource != null && externalSource.ShouldApply(filters))
				{
					externalQuery = externalSource.BuildQuery(filters);
				}

				// When an external query applies, its dependent queries run instead of the
				// result's own.
				connection.ExecuteInsert(((IQuerySource<ISqlQuery>)externalQuery ?? result.Query).Queries, tables, filters, externalReader, specialInsert, post);
			}

			var create = result.GetCreateTable();
			if(create != null)
			{
				var drop = result.GetDropTable();

				if(tables.Contains(drop))
				{
					connection.Log.Print($@"/* [!] DropTable for temporary table {result} already generated. Looks like query result reused, that does not supported. */");
					return;
				}

				connection.Log.Print(@"/* Next temporary table is: {0} */", result);

				connection.ExecuteNonQuery(create);
				tables.Add(drop);

				connection.ExecuteCreateIndexes(result, true);

				// With an external query, metric and OLAP results are filled from the external
				// source. Otherwise specialInsert may claim the result by returning true, and the
				// default insert is skipped.
				if((externalQuery != null) && (result is MetricResult mResult))
				{
					connection.ExternalMetricInsert(mResult, externalQuery, externalReader, filters);
				}
				else if((externalQuery != null) && (result is OlapMetricMultiResult oResult))
				{
					connection.ExternalOlapMultiMetricInsert(oResult, externalQuery, externalReader, filters);
				}
                else if (specialInsert == null || !specialInsert(result))
				{
					var insert = result.GetInsert();
					if(insert != null)
					{
						// Without an external connection the target is the deploy connection
						// itself.
						ConnectionInformation external = connection.GetExternalConnection(result);
						ConnectionInformation targetConnection = external ?? connection.Deploy;

						// One INSERT ... SELECT is used when the target can run the result's query
						// together with the deploy connection and the query is not a
						// SqlDirectQuery. Otherwise rows are read on the target and bulk inserted.
						if(targetConnection.CanMakeSingleQuery(connection.Deploy, result.Query.Query) && !(result.Query.Query is SqlDirectQuery))
						{
							connection.ExecuteNonQuery(insert, null, targetConnection);
						}
						else
						{
							connection.ExternalInsert(result, targetConnection);
						}
					}
				}

				connection.ExecuteCreateIndexes(result, false);

				// post runs only for tables created here, after the data and all indexes are in
				// place.
				post?.Invoke(result);
			}
		}

		/// <exception cref="ArgumentNullException">Results or Tables are null.</exception>
		internal static void ExecuteInsert(this DeployConnectionContext connection, IEnumerable<IQueryResult<ISqlQuery>> results, ICollection<SqlDropTable> tables, ExternalQueryFilters filters,
										   Func<ExternalQueryContext, IEnumerable<object[]>> externalReader = null,
                                           Func<IQueryResult<ISqlQuery>, bool> specialInsert = null, Action<IQueryResult<ISqlQuery>> post = null)
		{
			if(results == null)
				throw new ArgumentNullException(nameof(results));

			// Same ordering as the plain overload: each result's tables exist before the next
			// result runs.
			foreach(var result in results)
			{
				connection.ExecuteInsert(result, tables, filters, externalReader, specialInsert, post);
			}
		}

		
		#region Insert helpers

		/// <summary>
		/// Fills a metric's temporary table from its external source. A non-direct query that the
		/// deploy connection can combine with the external connection runs as one INSERT on the
		/// external connection. Otherwise rows are read there, mapped into columns and bulk
		/// inserted through the deploy context.
		/// </summary>
		private static void ExternalMetricInsert(this DeployConnectionContext connection, MetricResult result, ExternalQuery externalQuery,
												 Func<ExternalQueryContext, IEnumerable<object[]>> externalReader = null, 
												 ExternalQueryFilters externalFilters = null)
		{
			if(connection == null)
				throw new ArgumentNullException(nameof(connection));
			if(result == null)
				throw new ArgumentNullException(nameof(result));
			if(externalQuery == null)
				throw new ArgumentNullException(nameof(externalQuery));
			if(externalFilters == null)
				throw new ArgumentNullException(nameof(externalFilters));

			var effectiveExternalFilters = result.Query.External.EffectiveFilters(externalFilters);

			if(externalQuery.IsDirect)
			{
				connection.Log.Print(@"/* Executing OnDemand custom metric query */");
			}

			try
			{
				if(!externalQuery.IsDirect && connection.Deploy.CanMakeSingleQuery(externalQuery.ExternalConnection))
				{
					var query = result.GetInsert(externalQuery);

					ISqlQuery LogQueryForInsert()
					{
						// Logging uses a separate query only when PrepareForLogging returns a
						// different, non-null filter set; null or the same instance means the real
						// query is logged as is.
						var queryForLog = effectiveExternalFilters?.PrepareForLogging(MaxLoggedResults);
						if(queryForLog == null || ReferenceEquals(queryForLog, effectiveExternalFilters))
							return null;

						return result.Query.External.BuildQuery(queryForLog).Query;
					}

					var selectForLog = LogQueryForInsert();

					// The wrapper runs the real insert, and the factory supplies an INSERT built
					// over the shortened select for the log.
					var wrappedQuery = selectForLog == null
										   ? query
										   : query.WrapQueryForLogging(() =>
										   {
											   var insertForLog = new SqlInsert(query.Table, selectForLog);
											   insertForLog.Columns.AddRange(query.Columns);
											   return insertForLog;
										   });

					connection.ExecuteNonQuery(wrappedQuery, null, externalQuery.ExternalConnection);
				}
				else
				{
					// A null external query returns here, leaving the table already created but
					// empty.
					if(externalQuery.Query == null)
						return;

					ISqlQuery LogQueryForRead()
					{
						var queryForLog = effectiveExternalFilters?.PrepareForLogging(MaxLoggedResults);
						if(queryForLog == null || ReferenceEquals(queryForLog, effectiveExternalFilters))
							return null;

						return result.Query.External.BuildQuery(queryForLog).Query;
					}

					var wrappedQuery = externalQuery.Query.WrapQueryForLogging(LogQueryForRead);
					// The reader is disposed before the switched context. Both stay open while the
					// rows are enumerated.
					using(var context = connection.ChangeValue(externalQuery.ExternalConnection))
					using(var externalResult = context.ExecuteReaderWithDefaultLogging(wrappedQuery))
					{

						var insertColumns = result.InsertColumns(externalQuery);

						var queryContext = new ExternalQueryContext(result, result.Query.External, externalQuery, externalResult);
						// A custom reader can reshape the rows; the default reader checks that
						// each row's field count matches the result's columns.
						var rows = externalReader?.Invoke(queryContext) ?? queryContext.ReadExternalResults(true);

						// Rows are produced lazily from the open reader, so this bulk insert has
						// to run inside the using blocks.
						connection.FastInsertCore(result, insertColumns, rows);
					}
				}
			}
			catch(InvalidOperationException ex)
			{
				connection.Log.PrintException(ex);
				throw;
			}
		}

		/// <summary>
		/// OLAP counterpart of ExternalMetricInsert, with only the read-then-bulk-insert path. A
		/// null external query leaves the table empty.
		/// </summary>
		private static void ExternalOlapMultiMetricInsert(this DeployConnectionContext connection, OlapMetricMultiResult result, ExternalQuery externalQuery,
														  Func<ExternalQueryContext, IEnumerable<object[]>> externalReader = null, 
														  ExternalQueryFilters externalFilters = null)
		{
			if(connection == null)
				throw new ArgumentNullException(nameof(connection));
			if(result == null)
				throw new ArgumentNullException(nameof(result));
			if(externalQuery == null)
				throw new ArgumentNullException(nameof(externalQuery));
			if(externalFilters == null)
				throw new ArgumentNullException(nameof(externalFilters));

			var effectiveExternalFilters = result.ExternalQuery.EffectiveFilters(externalFilters);

			try
			{
				if(externalQuery.Query != null)
				{
					ISqlQuery LogQueryForRead()
					{
						var queryForLog = effectiveExternalFilters?.PrepareForLogging(MaxLoggedResults);
						if(queryForLog == null || ReferenceEquals(queryForLog, effectiveExternalFilters))
							return null;

						return result.ExternalQuery.BuildQuery(queryForLog).Query;
					}

					var wrappedQuery = externalQuery.Query.WrapQueryForLogging(LogQueryForRead);
					
					using(var context = connection.ChangeValue(externalQuery.ExternalConnection))
					using(var externalResult = context.ExecuteReaderWithDefaultLogging(wrappedQuery))
					{

						var insertColumns = result.InsertColumns(externalQuery);

						var queryContext = new ExternalQueryContext(result, result.ExternalQuery, externalQuery, externalResult);
						var rows = externalReader?.Invoke(queryContext) ?? queryContext.ReadExternalResults(true);

						connection.FastInsertCore(result, insertColumns, rows);
					}
				}
			}
			catch(InvalidOperationException ex)
			{
				connection.Log.PrintException(ex);
				throw;
			}
		}

		// This is very special version of join: adding external's columns at the end
		private static SqlColumn[] InsertColumns(this MetricResult metricResult, ExternalQuery external)
		{
			if(metricResult == null)
				throw new ArgumentNullException(nameof(metricResult));
			if(external == null)
				throw new ArgumentNullException(nameof(external));

			var columns = new SqlColumn[metricResult.Query.DrillDowns.Count + (external.Results?.Count ?? 0) + (external.Weight != null ? 1 : 0)];

			foreach(var dd in external.DrillDowns)
			{
				columns[dd.Value.Index] = metricResult.DrillDowns[dd.Key].Expression;
			}

			if(external.Results is not null && external.Results.Count > 0)
			{
				var ind = external.Results.Single();
				columns[ind.Index] = metricResult.Result.Expression;
			}

			if(external.Weight != null)
			{
				columns[external.Weight.Index] = metricResult.Weight.Expression;
			}

			return columns;
		}


		/// <summary>
		/// Same placement as the metric version, but results are paired by position: external
		/// result i maps to metricResult.Results[i]. The array holds drill-downs plus results, with
		/// no weight slot.
		/// </summary>
		private static SqlColumn[] InsertColumns(this OlapMetricMultiResult metricResult, ExternalQuery external)
		{
			if(metricResult == null)
				throw new ArgumentNullException(nameof(metricResult));
			if(external == null)
				throw new ArgumentNullException(nameof(external));

			var columns = new SqlColumn[metricResult.DrillDowns.Count + external.Results.Count];

			foreach(var dd in external.DrillDowns)
			{
				columns[dd.Value.Index] = metricResult.DrillDowns[dd.Key].Expression;
			}

			for(var i = 0; i < external.Results.Count; i++)
			{
				var ind = external.Results[i];
				columns[ind.Index] = metricResult.Results[i].Expression;
			}

			return columns;
		}


		/// <summary>
		/// Copies a result whose query cannot run as one statement: the query runs on the external
		/// connection, every row is buffered into one SqlFastInsert, and that insert runs on the
		/// deploy context.
		/// </summary>
		internal static void ExternalInsert(this DeployConnectionContext connection, IQueryResult<ISqlQuery> result, ConnectionInformation externalConnection)
		{
			if(connection == null)
				throw new ArgumentNullException(nameof(connection));
			if(result == null)
				throw new ArgumentNullException(nameof(result));

			try
			{
				using(var context = connection.ChangeValue(externalConnection))
				using(var externalResult = context.ExecuteReaderWithDefaultLogging(result.Query.Query))
				{
					var query = new SqlFastInsert(result.Table);

					query.AddColumns(result.Columns);

					// No source or external query here, so the context only supplies the reader
					// and the expected column count.
					var queryContext = new ExternalQueryContext(result, null, null, externalResult);

					foreach(var row in queryContext.ReadExternalResults(true))
					{
						query.AddRow(row);
					}

					connection.ExecuteNonQuery(query);
				}
			}
			catch(InvalidOperationException ex)
			{
				connection.Log.PrintException(ex);
				throw;
			}
		}

		/// <summary>
		/// Buffers every row before sending anything, then hands the whole set to
		/// ExecuteNonQuery(SqlFastInsert); zero rows end with a log note and no command.
		/// </summary>
		private static void FastInsertCore(this DeployConnectionContext connection, IQueryResult<ISqlQuery> queryResult, IEnumerable<SqlColumn> insertColumns,
										   IEnumerable<object[]> rows)
		{
			if(connection == null)
				throw new ArgumentNullException(nameof(connection));
			if(queryResult == null)
				throw new ArgumentNullException(nameof(queryResult));
			if(rows == null)
				throw new ArgumentNullException(nameof(rows));

			var query = new SqlFastInsert(queryResult.Table);
			query.AddColumns(insertColumns);

			foreach(var row in rows)
			{
				query.AddRow(row);
			}

			connection.ExecuteNonQuery(query);
		}

		/// <summary>
		/// Bundle passed to a custom externalReader so it sees the target result, the source
		/// definition, the built query and the open reader together. Source and ExternalQuery are
		/// null when ExternalInsert creates it.
		/// </summary>
		internal sealed class ExternalQueryContext
		{
			public ExternalQueryContext(IQueryResult<ISqlQuery> result, ExternalQuerySource source, ExternalQuery query, IDataReader reader)
			{
				QueryResult = result;
				Source = source;
				ExternalQuery = query;
				DataReader = reader;
			}

			public IQueryResult<ISqlQuery> QueryResult { get; }

			public ExternalQuerySource Source { get; }

			public ExternalQuery ExternalQuery { get; }

			public IDataReader DataReader { get; }

		}

		/// <exception cref="ArgumentNullException">Context is null.</exception>
		internal static IEnumerable<object[]> ReadExternalResults(this ExternalQueryContext context, bool checkFieldsCount)
		{
			// Checks the argument eagerly; an iterator method would delay the check until the
			// first MoveNext.
			if(context == null)
				throw new ArgumentNullException(nameof(context));

			return ReadExternalResultsIterator(context, checkFieldsCount);
		}

		// Need this only to split preconditions check from enumeration
		private static IEnumerable<object[]> ReadExternalResultsIterator(ExternalQueryContext context, bool checkFieldsCount)
		{
			// Yields one new array per row, so callers may keep rows. With checkFieldsCount, a row
			// of 4 fields for a 3-column result throws "required 3 column(s), returned 4
			// field(s)".
			var reader = context.DataReader;

			while(reader.Read())
			{
				var count = reader.FieldCount;
				if(checkFieldsCount && (count != context.QueryResult.Columns.Count))
					throw new InvalidOperationException(string.Format("Invalid fields in query: required {0} column(s), returned {1} field(s).", context.QueryResult.Columns.Count, count));

				var values = new object[count];
				reader.GetValues(values);

				yield return values;
			}
		}
		#endregion

		#endregion
	}
}
