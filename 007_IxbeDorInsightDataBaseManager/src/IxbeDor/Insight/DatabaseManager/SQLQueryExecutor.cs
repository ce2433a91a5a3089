/*
 * Runs SQL against the database that a ConnectionInformation describes, and handles connections,
 * parameter binding, timeouts, cancellation and logging around each command. Most public overloads
 * build a SQLExecutionContext and pass it, with a delegate that calls ExecuteNonQuery,
 * ExecuteScalar or ExecuteReader on the command, to Execute. Execute fills in parameters, splits
 * multi-command queries and hands each statement to ExecuteEx. ExecuteEx uses the connection from
 * the context or its transaction, or else creates one, and closes a connection it created unless a
 * reader is returned, in which case a ReaderWrapper carries it. Bulk inserts (SqlFastInsert) go
 * straight to the provider with timing and error wrapping, ExecuteAsync is the async path, and the
 * SQLLayer overloads render text and parameters and then reuse the Direct* methods. The logger,
 * the cached LogQuery flag and the time limit are static state shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;
using IxbeDor.Insight.Common;
using System.Threading;
using IxbeDor.Insight.DataBaseManager;
using System.Data.Common;

namespace IxbeDor.Insight.DatabaseManager
{
	public static class SQLQueryExecutor
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(SQLQueryExecutor));
		/// <summary>
		/// Stays null until the LogQuery getter first reads the "LogQuery" setting, and then caches
		/// it for all later calls.
		/// </summary>
		private static bool? _logQuery;

		/// <summary>
		/// If a FastInsert query executes longer than this value, a warning is logged
		/// </summary>
		public static int QueryExecutionTimeLimitInSeconds = 30;

		public static bool CheckTableNameLength = true;

		/// <summary>
		/// Runs the queries in sequence order through the single-query transaction overload and
		/// adds up the affected-row counts, so counts of 3 and 2 return 5. An empty sequence
		/// returns 0. An exception stops the loop, and statements that already ran are undone only
		/// if the caller's transaction is rolled back.
		/// </summary>
		public static int ExecuteNonQuery(ConnectionInformation information, IEnumerable<ISqlQuery> queries, IDbTransaction transaction)
		{
			int result = 0;
			foreach (ISqlQuery sqlQuery in queries)
			{
				result += ExecuteNonQuery(information, sqlQuery, transaction);
			}
			return result;
		}

		public static int ExecuteNonQuery(ConnectionInformation information, ISqlQuery query)
		{
			// The context carries no connection or transaction, so ExecuteEx creates a connection
			// and closes it after the command.
			return ExecuteNonQuery(new SQLExecutionContext(information, query));
		}

		public static int ExecuteNonQuery(ConnectionInformation information, ISqlQuery query, IDbConnection connection)
		{
			return ExecuteNonQuery(new SQLExecutionContext(information, query, connection));
		}

		public static int ExecuteNonQuery(ConnectionInformation information, ISqlQuery query, IDbTransaction transaction)
		{
			return ExecuteNonQuery(new SQLExecutionContext(information, query, transaction));
		}

		public static int ExecuteNonQuery(ConnectionInformation information, ISqlQuery query, IDbConnection connection, IDbTransaction transaction)
		{
			// The empty list is not final: Execute replaces an empty or null parameter list with
			// the query's own parameters.
			return ExecuteNonQuery(new SQLExecutionContext(information, query, connection, transaction, new List<SqlParam>()));
		}

		public static int ExecuteNonQuery(SQLExecutionContext context)
		{
			// Execute returns object, so this unboxes the int that IDbCommand.ExecuteNonQuery
			// produced.
			return (int)Execute(context, dbCommand => dbCommand.ExecuteNonQuery(), false);
		}

		public static object DirectExecuteScalar(ConnectionInformation information, string query)
		{
			// This overload goes through ExecuteScalar with useReaderForOracle set, so on Oracle
			// the value comes from the first column of the first row through a reader. The other
			// DirectExecuteScalar overloads call command.ExecuteScalar on every database type.
			return ExecuteScalar(new SQLExecutionContext(information, query), true);
		}

		public static object DirectExecuteScalar(ConnectionInformation information, string query, IDbTransaction transaction)
		{
			return Execute(new SQLExecutionContext(information, query, transaction), dbCommand => dbCommand.ExecuteScalar(), false);
		}

		public static object DirectExecuteScalar(ConnectionInformation information, string query, IDbConnection connection, IDbTransaction transaction, List<SqlParam> parameters)
		{
			return Execute(new SQLExecutionContext(information, query, connection, transaction, parameters), dbCommand => dbCommand.ExecuteScalar(), false);
		}

		public static object DirectExecuteScalar(SQLExecutionContext context)
		{
			return Execute(context, dbCommand => dbCommand.ExecuteScalar(), false);
		}

		public static int DirectExecuteNonQuery(ConnectionInformation information, string aQuery, IDbConnection connection = null)
		{
			return (int)Execute(new SQLExecutionContext(information, aQuery, connection), dbCommand => dbCommand.ExecuteNonQuery(), false);
		}

		public static int DirectExecuteNonQuery(SQLExecutionContext context)
		{
			return (int)Execute(context, dbCommand => dbCommand.ExecuteNonQuery(), false);
		}

		public static int DirectExecuteNonQuery(ConnectionInformation information, string aQuery, IDbConnection connection, IDbTransaction transaction)
		{
			return (int)Execute(new SQLExecutionContext(information, aQuery, connection, transaction, new List<SqlParam>()), dbCommand => dbCommand.ExecuteNonQuery(), false);
		}

		public static int DirectExecuteNonQuery(ConnectionInformation information, string aQuery, IDbConnection connection, IDbTransaction transaction, List<SqlParam> parameters)
		{
			return (int)Execute(new SQLExecutionContext(information, aQuery, connection, transaction, parameters), dbCommand => dbCommand.ExecuteNonQuery(), false);
		}

		/// <summary>
		/// Bulk insert that times itself: a run longer than QueryExecutionTimeLimitInSeconds logs a
		/// warning, e.g. 45 s against the default 30. Provider database errors are rethrown as
		/// IxbeDorDBException, and other errors are rethrown unchanged.
		/// </summary>
		public static void ExecuteNonQuery(ConnectionInformation connectionInfo, SqlFastInsert query, IDbTransaction transaction)
		{
			// Calling the provider's transaction overload only when a transaction is given lets a
			// null transaction reach the provider's own non-transactional path.
			try
			{
				var startTime = DateTime.Now;
				if (transaction != null)
				{
					ConnectionManager.GetProvider(connectionInfo).ExecuteNonQuery(connectionInfo, query, transaction);
				}
				else
				{
					ConnectionManager.GetProvider(connectionInfo).ExecuteNonQuery(connectionInfo, query);
				}
				// Elapsed time is wall-clock time around the provider call only. The warning is a
				// log entry, and the insert still succeeds.
				if ((DateTime.Now - startTime).TotalSeconds > QueryExecutionTimeLimitInSeconds)
				{
					_logger.Warn(string.Format("FastInsert query has executed more than {0} seconds.",
						QueryExecutionTimeLimitInSeconds));
				}
			}
			catch (Exception ex)
			{
				// The error entry lists the target table, the row count and each column's name and
				// type, built by the SqlFastInsert overload of GetQueryLogString.
				_logger.Error(GetQueryLogString(connectionInfo, query), ex);
				if (ConnectionManager.GetProvider(connectionInfo).IsDBException(ex))
					throw new IxbeDorDBException(ex.Message, ex);
				throw;
			}
		}

		/// <summary>
		/// Does the same as the ExecuteNonQuery overload that takes the connection before the
		/// query: runs the insert on the caller's connection, with the same timing warning and
		/// exception wrapping.
		/// </summary>
		public static void ExecuteNonQueryEx(ConnectionInformation connectionInfo, SqlFastInsert query, IDbConnection connection)
		{
			try
			{
				var startTime = DateTime.Now;
				ConnectionManager.GetProvider(connectionInfo).ExecuteNonQuery(connectionInfo, query, connection);
				if ((DateTime.Now - startTime).TotalSeconds > QueryExecutionTimeLimitInSeconds)
				{
					_logger.Warn(string.Format("FastInsert query has executed more than {0} seconds.",
						QueryExecutionTimeLimitInSeconds));
				}
			}
			catch (Exception ex)
			{
				_logger.Error(GetQueryLogString(connectionInfo, query), ex);
				if (ConnectionManager.GetProvider(connectionInfo).IsDBException(ex))
					throw new IxbeDorDBException(ex.Message, ex);
				throw;
			}
		}

		public static void ExecuteNonQuery(ConnectionInformation connectionInfo, SqlFastInsert query)
		{
			// The cast picks the transaction overload, and the null value then selects the
			// provider call that takes no transaction.
			ExecuteNonQuery(connectionInfo, query, (IDbTransaction)null);
		}

		public static void ExecuteNonQuery(ConnectionInformation connectionInfo, IDbConnection connection, SqlFastInsert query)
		{
			try
			{
				var startTime = DateTime.Now;
				ConnectionManager.GetProvider(connectionInfo).ExecuteNonQuery(connectionInfo, query, connection);
				if ((DateTime.Now - startTime).TotalSeconds > QueryExecutionTimeLimitInSeconds)
				{
					_logger.Warn(string.Format("FastInsert query has executed more than {0} seconds.",
						QueryExecutionTimeLimitInSeconds));
				}
			}
			catch (Exception ex)
			{
				_logger.Error(GetQueryLogString(connectionInfo, query), ex);
				if (ConnectionManager.GetProvider(connectionInfo).IsDBException(ex))
					throw new IxbeDorDBException(ex.Message, ex);
				throw;
			}
		}

		public static object ExecuteScalar(ConnectionInformation information, ISqlQuery query)
		{
			return ExecuteScalar(new SQLExecutionContext(information, query));
		}

		public static object ExecuteScalar(SQLExecutionContext context, bool useReaderForOracle = true)
		{
			// On Oracle the value is read through a reader. When no row comes back the result is
			// DBNull.Value, whereas command.ExecuteScalar returns null for an empty result. The
			// using disposes the wrapper before the value is returned.
			if (context.Information.DatabaseType == EDatabaseType.Oracle && useReaderForOracle)
			{
				using (var reader = ExecuteReader(context))
				{
					if (!reader.Read()) return DBNull.Value;
					return reader.GetValue(0);
				}
			}

			return Execute(context, dbCommand => dbCommand.ExecuteScalar(), false);
		}

		public static ReaderWrapper DirectExecuteReader(ConnectionInformation information, string query, IDbTransaction transaction = null)
		{
			return ExecuteReader(new SQLExecutionContext(information, query, transaction));
		}

		public static ReaderWrapper DirectExecuteReader(ConnectionInformation information, string query, IDbConnection connection, IDbTransaction transaction, List<SqlParam> parameters = null)
		{
			return ExecuteReader(new SQLExecutionContext(information, query, connection, transaction, parameters));
		}

		public static ReaderWrapper ExecuteReader(ConnectionInformation information, ISqlQuery query, IDbTransaction transaction)
		{
			return ExecuteReader(new SQLExecutionContext(information, query, transaction));
		}

		/// <summary>
		/// closeConnection is true only when the context has neither a connection nor a
		/// transaction. ExecuteEx then creates the connection, and the wrapper receives it along
		/// with the flag so that it can close it when the reader finishes. Passing read = true
		/// stops ExecuteEx from closing that connection in its finally block.
		/// </summary>
		public static ReaderWrapper ExecuteReader(this SQLExecutionContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			ReaderWrapper readerWrapper = null;
			var closeConnection = context.Connection == null && context.Transaction == null;
			try
			{
				var provider = ConnectionManager.GetProvider(context.ConnectionInfo);
				readerWrapper = (ReaderWrapper)Execute(context, (command =>
				{
					var wrapped = command.ExecuteReader();
					var conn = closeConnection
						? command.Connection
						: null;
					// When the provider cannot dispose the command before the reader, the wrapper
					// keeps the command. Execute also gets disposeCommand =
					// CanDisposeCommandBeforeReader, so ExecuteEx leaves that command alive.
					var cmd = provider.CanDisposeCommandBeforeReader ? null : command;
					return new ReaderWrapper(conn, wrapped, closeConnection, cmd);
				}), true, provider.CanDisposeCommandBeforeReader);
				return readerWrapper;
			}
			catch
			{
				if (readerWrapper != null)
				{
					readerWrapper.Dispose();
				}
				// context.Connection holds the connection ExecuteEx created, if execution got that
				// far. The null-conditional call covers a failure that happened before any
				// connection existed.
				if (closeConnection)
				{
					context.Connection?.Dispose();
				}
				throw;
			}

		}

		public static ReaderWrapper ExecuteReader(ConnectionInformation information, ISqlQuery query,
			IDbConnection connection, IDbTransaction transaction = null, CancellationToken cancellationToken = new CancellationToken())
		{
			// ExecuteEx registers command.Cancel on this token for the length of the command.
			return ExecuteReader(new SQLExecutionContext(information, query, connection, transaction, new List<SqlParam>()) { CancellationToken = cancellationToken });
		}

		public static ReaderWrapper ExecuteReaderWithCloseConnection(ConnectionInformation information, ISqlQuery query)
		{
			return ExecuteReader(new SQLExecutionContext(information, query));
		}

		public static ReaderWrapper ExecuteReader(ConnectionInformation information, ISqlQuery query)
		{
			return ExecuteReader(new SQLExecutionContext(information, query));
		}

		/// <summary>
		/// A null parameters argument keeps the context's default. An empty list is replaced in
		/// Execute by the query's own parameters.
		/// </summary>
		public static ReaderWrapper ExecuteReader(ConnectionInformation information, ISqlQuery query, IEnumerable<SqlParam> parameters, CancellationToken cancellationToken = new CancellationToken())
		{
			var ctx = new SQLExecutionContext(information, query);
			if (parameters != null)
			{
				ctx.Parameters = parameters.ToList();
			}
			ctx.CancellationToken = cancellationToken;
			return ExecuteReader(ctx);
		}

		public static ReaderWrapper ExecuteReader(ConnectionInformation connectionInformation, string query)
		{
			return ExecuteReader(new SQLExecutionContext(connectionInformation, query));
		}

		/// <summary>
		/// Prepares the context and sends each statement to ExecuteEx. read and disposeCommand pass
		/// through unchanged and control how ExecuteEx cleans up.
		/// </summary>
		private static object Execute(SQLExecutionContext context, CommandExecuteMethod commandExecuteMethod, bool read, bool disposeCommand = true)
		{
			List<SqlParam> source;
			if (context.Query != null)
			{
				// The query's parameters are used only when the caller supplied none. A non-empty
				// caller list wins completely and is not merged.
				source = context.Query.GetParameters();
				if (context.Parameters == null || context.Parameters.Count == 0)
				{
					context.Parameters = source;
				}
			}
			// A caller-supplied connection is opened here so that a local transaction can be
			// started on it below.
			if (context.Connection?.State == ConnectionState.Closed)
			{
				ConnectionManager.OpenConnection(context.Connection, context);
			}

			if (context.Query is IMultiCommandQuery multiCommandQuery)
			{
				var environment = new SqlQueryEnvironment(context.Information, context.UseSchema);
				string[] queries = multiCommandQuery.GetMultiSql(environment);
				// With more than one statement, a local transaction wraps them only when the
				// caller gave a connection but no transaction. With neither, each statement runs
				// on its own new connection and shares no transaction.
				if (queries.Length > 1)
				{
					IDbTransaction trans = null;
					if (context.Transaction == null && context.Connection != null)
					{
						trans = context.Connection.BeginTransaction();
					}
					try
					{
						object result = null;
						var newContext = context.Clone();
						if (trans != null)
						{
							newContext.Transaction = trans;
						}
						// The result is that of the last statement: statements affecting 4, 1 and
						// 2 rows return 2, not 7.
						foreach (string query in queries)
						{
							// ExecuteEx writes a connection it created into newContext.Connection.
							// Resetting it here means a context without a connection gets a fresh
							// connection for each statement.
							newContext.Connection = context.Connection;
							newContext.QueryString = query;
							result = ExecuteEx(newContext, commandExecuteMethod, read, disposeCommand);
						}
						trans?.Commit();
						return result;
					}
					catch
					{
						// Only the local transaction is rolled back here. A transaction the caller
						// supplied is left to the caller.
						trans?.Rollback();
						throw;
					}
				}
				else
				{
					// A single statement still runs on a clone, so the caller's context keeps its
					// original QueryString.
					var newContext = context.Clone();
					newContext.QueryString = queries[0];
					return ExecuteEx(newContext, commandExecuteMethod, read, disposeCommand);
				}
			}
			return ExecuteEx(context, commandExecuteMethod, read, disposeCommand);
		}


		public static string GetQuery(ConnectionInformation connectionInformation, ISqlQuery query)
		{
			// Renders the SQL with the schema flag off and a leading line break, ready to append
			// to a log message.
			return Environment.NewLine +
				query.GetSql(new SqlQueryEnvironment(connectionInformation, false));
		}

		/// <summary>
		/// Creates, configures and runs one command. The connection comes from the context, then
		/// from its transaction, and otherwise is newly created; createdConnection records that
		/// last case for the finally block.
		/// </summary>
		private static object ExecuteEx(SQLExecutionContext context, CommandExecuteMethod commandExecuteMethod, bool read, bool disposeCommand = true)
		{
			bool resultReturned = false;
			bool createdConnection = false;
			IDbCommand command = null;
			try
			{
				if (context.Connection == null && context.Transaction != null)
				{
					context.Connection = context.Transaction.Connection;
				}

				if (context.Connection == null)
				{
					context.Connection = ConnectionManager.GetDBConnection(context);
					createdConnection = true;
				}

				command = context.Connection.CreateCommand();
				command.Transaction = context.Transaction;
				// Memory commands get the query object, or a SqlDirectQuery wrapping the text,
				// instead of CommandText. They also skip parameter binding further down.
				if (command is IMemoryCommand memoryCommand)
				{
					if (context.Query != null)
					{
						memoryCommand.SetQuery(context.Query);
					}
					else
					{
						memoryCommand.SetQuery(new SqlDirectQuery(context.QueryString, context.ConnectionInfo));
					}
				}
				else
				{
					if (string.IsNullOrEmpty(context.QueryString))
					{
						// SQL is rendered only when no text was supplied. It is stored back into
						// the context so that the log entries use the same text.
						context.QueryString = context.Query.GetSql(new SqlQueryEnvironment(context.Information, context.UseSchema));
					}
					// Carriage returns become spaces: "SELECT 1\r\nFROM t" is sent as "SELECT 1
					// \nFROM t".
					command.CommandText = context.QueryString.Replace("\r", " ");
				}


				command.CommandTimeout = context.Timeout.HasValue
					? context.Timeout.Value
					: ConnectionManager.TimeOut;

				if (_logger.IsDebugEnabled)
				{
					// Query text is logged only when log4net debug is enabled and the LogQuery
					// setting is true.
					if (LogQuery.Value)
					{
						string queryLogString = GetQueryLogString(context.Information, context.QueryString, context.Parameters, command.CommandTimeout);
						_logger.Debug(queryLogString);
					}
				}
				if (!(command is IMemoryCommand))
				{
					ConnectionManager.AddParameter(context.Parameters, command, context.Information);
				}

				// A default registration does nothing when disposed. Disposing the real
				// registration after the call stops a later cancellation from reaching a command
				// that has finished.
				CancellationTokenRegistration registration = new CancellationTokenRegistration();
				if (context.CancellationToken.CanBeCanceled)
				{
					registration = context.CancellationToken.Register(() => { command.Cancel(); });
				}
				// A connection newly obtained from ConnectionManager may still be closed, so it is
				// opened just before execution.
				if (context.Connection.State == ConnectionState.Closed)
					ConnectionManager.OpenConnection(context.Connection, context); 

				object result;
				using (registration)
				{
					result = commandExecuteMethod.Invoke(command);
				}

				// Tells the finally block that the result, which may be a reader that needs its
				// command, was handed back.
				resultReturned = true;

				if (_logger.IsDebugEnabled)
				{
					if (LogQuery.Value)
					{
						_logger.Debug("Completed");
					}
				}
				return result;
			}
			catch (Exception ex)
			{
			    int commandTimeout = command != null
			        ? command.CommandTimeout
			        : ConnectionManager.TimeOut;
                // IsError decides whether a failure is logged at Error or Warn level. The
                // exception is rethrown either way.
                if (context.IsError)
                {
                    _logger.Error(GetQueryLogString(context.Information, context.QueryString, context.Parameters, commandTimeout), ex);
                }
                else
                {
                    _logger.Warn(GetQueryLogString(context.Information, context.QueryString, context.Parameters, commandTimeout), ex);
                }

                throw;
			}
			finally
			{
				// The command survives only when disposeCommand is false and a result was
				// returned, which is the reader case where the ReaderWrapper keeps the command.
				if (disposeCommand || !resultReturned)
				{
					command?.Dispose();
				}
				// A connection created here is closed only for non-reader calls. A reader keeps it
				// open, and ExecuteReader passes it to the ReaderWrapper.
				if (!read && createdConnection && context.Connection != null)
				{
					context.Connection.Close();
				}
			}
		}

		/// <summary>
		/// Reads the setting once and caches it. Assigning null makes the next get read the setting
		/// again.
		/// </summary>
		public static bool? LogQuery
		{
			get
			{
				if (!_logQuery.HasValue)
				{
					_logQuery = GlobalServiceProvider.GetService<ISettingsManager>()
						.GetBoolSettings("LogQuery", false);
				}
				return _logQuery;
			}
			set
			{
				_logQuery = value;
			}
		}

		/// <summary>
		/// Returns the boxed result that Execute and ExecuteEx pass back to the caller unchanged.
		/// </summary>
		public delegate object CommandExecuteMethod(IDbCommand command);

		/// <summary>
		/// Builds text such as "Executing query:", a line break, "SELECT 1 TimeOut 30", a line
		/// break and "Connection: …". A "Params:" block follows only when there is at least one
		/// parameter, with null values shown as "&lt;Null&gt;".
		/// </summary>
		public static string GetQueryLogString(ConnectionInformation information, string queryText, List<SqlParam> parameters, int commandTimeout)
		{
			if (parameters == null)
			{
				parameters = new List<SqlParam>();
			}
			StringBuilder parameterBuilder = new StringBuilder();
			foreach (SqlParam parameter in parameters)
			{
				parameterBuilder.AppendLine(string.Format("Name: {0}; Type: {1}; Value: {2}", parameter.Name, parameter.Type, parameter.Value ?? "<Null>"));
			}
			string logString = string.Format("Executing query:{0}{1} TimeOut {3}{0}Connection: {2}{4}",
				Environment.NewLine, queryText, information, commandTimeout,
				parameters.Count > 0 ? string.Format("{0}Params:{0}{1}",
				Environment.NewLine, parameterBuilder) : "");
			return logString;
		}

		public static string GetQueryLogString(ConnectionInformation connectionInfo, SqlFastInsert query)
		{
			// Lists one line per column with its name and type. The message also names the table
			// and the row count instead of listing row data.
			StringBuilder columnsBuilder = new StringBuilder();
			for (int i = 0; i < query.Columns.Count; i++)
			{
				SqlColumn column = query.Columns[i];
				columnsBuilder.AppendLine(String.Format("Name: {0}; Type: {1}", column.Name, column.Type));
			}
			string logString = string.Format(@"Executing FastInsert into '{1}' (Number of rows: {2}){0}Columns:{0}{3}{0}Connection: {4}",
				Environment.NewLine, query.Table.Name, query.RowsCount, columnsBuilder,
				connectionInfo);
			return logString;
		}



		/// <summary>
		/// Reads the whole result into memory, one object array per row sized to FieldCount. The
		/// reader's context has no connection, so the wrapper owns and closes the connection it
		/// opens. The reader is closed in finally if it is still open.
		/// </summary>
		public static List<object[]> ExecuteQuery(ConnectionInformation connectionInfo, string sqlQuery)
		{
			var returnValues = new List<object[]>();
			ReaderWrapper reader = null;
			try
			{
				reader = ExecuteReader(connectionInfo, sqlQuery);
				while (reader.Read())
				{
					var objectsArray = new object[reader.FieldCount];
					reader.GetValues(objectsArray);
					returnValues.Add(objectsArray);
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Can't execute query", ex);
				throw ex;
			}
			finally
			{
				if (reader != null && !reader.IsClosed)
				{
					reader.Close();
				}
			}
			return returnValues;
		}

		public static IEnumerable<IDataRecord> AsEnumerable(this IDataReader reader)
		{
			// The check sits outside the iterator so that a null reader fails at the call rather
			// than at the first MoveNext.
			if (reader == null)
				throw new ArgumentNullException("reader");

			return AsEnumerableIterator(reader);
		}

		private static IEnumerable<IDataRecord> AsEnumerableIterator(IDataReader reader)
		{
			// Each item is the reader itself, so its values change as enumeration advances and
			// must be read before the next step.
			while (reader.Read())
				yield return reader;
		}

		public static async Task<int> ExecuteNonQueryAsync(SQLExecutionContext context)
		{
			return await ExecuteAsync(context, command => command.ExecuteNonQueryAsync(context.CancellationToken));
		}

		public static async Task<object> ExecuteScalarAsync(SQLExecutionContext context)
		{
			return await ExecuteAsync(context, command => command.ExecuteScalarAsync(context.CancellationToken));
		}

		public static async Task<DbDataReader> ExecuteReaderAsync(SQLExecutionContext context)
		{
			// With no connection supplied, CommandBehavior.CloseConnection makes closing the
			// returned reader also close the connection ExecuteAsync creates.
			var closeConnection = context.Connection == null;
			return await ExecuteAsync(context, command => command.ExecuteReaderAsync(closeConnection ? CommandBehavior.CloseConnection : CommandBehavior.Default, context.CancellationToken));
		}

		public delegate Task<T> CommandExecuteDBMethod<T>(DbCommand command);

		/// <summary>
		/// Async counterpart of ExecuteEx for DbCommand-based providers. A connection it created is
		/// closed after the call unless the result is a reader.
		/// </summary>
		private static async Task<T> ExecuteAsync<T>(SQLExecutionContext context, CommandExecuteDBMethod<T> commandExecuteMethod)
		{
			var createdConnection = false;
			if (context.Connection == null)
			{
				context.Connection = ConnectionManager.GetDBConnection(context);
				createdConnection = true;
			}
			if (context.Connection.State == ConnectionState.Closed)
				ConnectionManager.OpenConnectionAsync(context.Connection, context, context);
			var commandObj = context.Connection.CreateCommand();
			var wOracleCommand = commandObj as DataBaseManager.DatabaseConnectionSettings.WrappersForOracle.WrappedOracleDbCommand;
			DbCommand command;
			if (wOracleCommand != null)
			{
				// Oracle driver doesn't support async execution,
				// so true async will not be executed
				command = wOracleCommand.Command;
			}
			else
			{
				command = (DbCommand)commandObj;
			}
			T returned = default(T);
			try
			{
				// The context's transaction must be a DbTransaction, because DbCommand.Transaction
				// takes that type.
				command.Transaction = (DbTransaction)context.Transaction;
				if (string.IsNullOrEmpty(context.QueryString))
				{
					context.QueryString = context.Query.GetSql(new SqlQueryEnvironment(context.Information, context.UseSchema));
				}
			    // Carriage returns become spaces here too, the same as in ExecuteEx.
			    command.CommandText = context.QueryString.Replace("\r", " ");
				command.CommandTimeout = context.Timeout.HasValue
					? context.Timeout.Value
					: ConnectionManager.TimeOut;

				string queryLogString = GetQueryLogString(context.Information, context.QueryString, context.Parameters, command.CommandTimeout);

				if (_logger.IsDebugEnabled)
				{
					if (LogQuery.Value)
					{
						_logger.Debug(queryLogString);
					}
				}

				if (!(command is IMemoryCommand))
				{
					ConnectionManager.AddParameter(context.Parameters, command, context.Information);
				}
				using (var registration = new CancellationTokenRegistration())
				{
					returned = await commandExecuteMethod(command);
				}
				return returned;
			}
			catch (OperationCanceledException)
			{
				// Cancellation is not rethrown. It returns default(T), which is 0 for
				// ExecuteNonQueryAsync and null for the scalar and reader methods.
				return default(T);
			}
			catch (Exception ex)
			{
				_logger.Error(GetQueryLogString(context.Information, context.QueryString, context.Parameters,
					command != null ? command.CommandTimeout : ConnectionManager.TimeOut), ex);
				throw;
			}
			finally
			{
				// On failure or cancellation returned stays default, so the command is disposed
				// and a created connection is closed. A returned reader keeps the command when the
				// provider cannot dispose it first, and keeps the connection open for
				// CloseConnection.
				var reader = (object)returned as DbDataReader;
				if (reader == null || ConnectionManager.GetProvider(context.ConnectionInfo).CanDisposeCommandBeforeReader)
				{
					commandObj.Dispose();
				}
				if (createdConnection && reader == null)
				{
					context.Connection.Close();
				}
			}
		}

		#region SQLLayer generation (IxbeDor.Insight.DBCore.SQLLayer)

		/// <summary>
		/// Text and parameters of a SQLLayer query for this connection. GetSQL names unnamed
		/// parameters, so the parameters are read after it.
		/// </summary>
		private static string[] GetSQLLayerText(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query, out List<SqlParam> parameters)
		{
			var environment = new IxbeDor.Insight.DBCore.SQLLayer.QueryEnvironment(information);
			var multiCommand = query as IxbeDor.Insight.DBCore.SQLLayer.IMultiCommandQuery;
			// A multi-command query yields several texts. Any other query yields a single text.
			string[] texts = multiCommand != null ? multiCommand.GetMultiSQL(environment) : new[] { query.GetSQL(environment) };
			// Null values become DBNull.Value, and a type is set only when the parameter has one.
			parameters = query.GetParameters()
				.Select(p => new SqlParam(p.Name, p.Value ?? DBNull.Value, p.HasType ? p.Type : (DbType?)null))
				.ToList();
			return texts;
		}

		public static int ExecuteNonQuery(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query)
		{
			return ExecuteNonQuery(information, query, null, null);
		}

		public static int ExecuteNonQuery(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query, IDbTransaction transaction)
		{
			// A null transaction gives a null connection, so the call creates and closes its own
			// connection.
			return ExecuteNonQuery(information, query, transaction?.Connection, transaction);
		}

		public static int ExecuteNonQuery(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query, IDbConnection connection)
		{
			return ExecuteNonQuery(information, query, connection, null);
		}

		/// <summary>
		/// A query of several statements runs them one after another; the result is the sum of the
		/// rows affected.
		/// </summary>
		public static int ExecuteNonQuery(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query, IDbConnection connection, IDbTransaction transaction)
		{
			// Every statement receives the same parameter list, and their affected-row counts are
			// summed.
			List<SqlParam> parameters;
			int result = 0;
			foreach (string sqlText in GetSQLLayerText(information, query, out parameters))
			{
				result += DirectExecuteNonQuery(information, sqlText, connection, transaction, parameters);
			}
			return result;
		}

		public static ReaderWrapper ExecuteReader(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query)
		{
			return ExecuteReader(information, query, null, null);
		}

		public static ReaderWrapper ExecuteReaderWithCloseConnection(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query)
		{
			// Behaves the same as ExecuteReader: with no connection passed, the returned wrapper
			// owns and closes the connection it opens.
			return ExecuteReader(information, query, null, null);
		}

		public static ReaderWrapper ExecuteReader(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query, IDbTransaction transaction)
		{
			return ExecuteReader(information, query, transaction?.Connection, transaction);
		}

		public static ReaderWrapper ExecuteReader(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query, IDbConnection connection, IDbTransaction transaction)
		{
			List<SqlParam> parameters;
			// Only the last text is run, so for a two-statement query only the second statement
			// returns rows.
			string sqlText = GetSQLLayerText(information, query, out parameters).Last();
			return DirectExecuteReader(information, sqlText, connection, transaction, parameters);
		}

		public static object ExecuteScalar(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query)
		{
			return ExecuteScalar(information, query, null);
		}

		public static object ExecuteScalar(ConnectionInformation information, IxbeDor.Insight.DBCore.SQLLayer.ISQLQuery query, IDbTransaction transaction)
		{
			List<SqlParam> parameters;
			string sqlText = GetSQLLayerText(information, query, out parameters).Last();
			// This path calls command.ExecuteScalar on every database type, including Oracle, and
			// again runs only the last text.
			return DirectExecuteScalar(information, sqlText, transaction?.Connection, transaction, parameters);
		}

		/// <summary>
		/// A SQLLayer bulk insert goes through the SqlFastInsert path with the same table,
		/// columns and rows.
		/// </summary>
		private static SqlFastInsert ToSqlFastInsert(IxbeDor.Insight.DBCore.SQLLayer.FastInsert query)
		{
			var result = new SqlFastInsert(query.Table.Name);
			foreach (IxbeDor.Insight.DBCore.SQLLayer.SQLColumn column in query.Columns)
			{
				result.AddColumn(column.Name, column.Type);
			}
			result.SetRange(query.Rows);
			return result;
		}

		public static void ExecuteNonQuery(ConnectionInformation connectionInfo, IxbeDor.Insight.DBCore.SQLLayer.FastInsert query)
		{
			// The null transaction sends the insert to the provider's non-transactional call.
			ExecuteNonQuery(connectionInfo, ToSqlFastInsert(query), (IDbTransaction)null);
		}

		public static void ExecuteNonQuery(ConnectionInformation connectionInfo, IxbeDor.Insight.DBCore.SQLLayer.FastInsert query, IDbTransaction transaction)
		{
			ExecuteNonQuery(connectionInfo, ToSqlFastInsert(query), transaction);
		}

		public static void ExecuteNonQuery(ConnectionInformation connectionInfo, IDbConnection connection, IxbeDor.Insight.DBCore.SQLLayer.FastInsert query)
		{
			ExecuteNonQuery(connectionInfo, connection, ToSqlFastInsert(query));
		}

		#endregion
	}
}
