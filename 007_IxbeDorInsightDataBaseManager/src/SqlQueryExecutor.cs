namespace IxbeDor.Insight.DataBaseManager
{
    using System.Data;
    using System.Text;

    using log4net;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SqlLayer;

    using System.Data.Common;
    using System.Threading;
    using System;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.Linq;

    using DatabaseConnectionSettings.DBProviders;
    using DatabaseConnectionSettings.WrappersForOracle;

    public static class SqlQueryExecutor
    {
        private static Random _random = new Random();

        private static bool? _logQuery;
        public static bool? LogQuery
        {
            get => _logQuery ?? (_logQuery = (bool?)SettingsManager.GetBoolSettings(GlobalServiceProvider.GetService<ISettingsManager>(), "LogQuery", false));
            set => _logQuery = value;
        }

        public static bool CheckTableNameLength { get; } = true;

        private static ILog Logger { get; } = LogManager.GetLogger(typeof(SqlQueryExecutor));

        #region Execute

        #region Non-Async
        public static int ExecuteNonQuery(this ConnectionInformation connectionInformation, ISqlQuery query, IDbTransaction transaction, IEnumerable<SqlParam> parameters = null)
            => ExecuteNonQuery(new SqlExecutionContext(connectionInformation, query, transaction?.Connection, transaction, parameters));

        public static int ExecuteNonQuery(this ConnectionInformation connectionInformation, ISqlQuery query, IDbConnection connection = null, IDbTransaction transaction = null, IEnumerable<SqlParam> parameters = null)
            => ExecuteNonQuery(new SqlExecutionContext(connectionInformation, query, connection, transaction, parameters));

        public static int ExecuteNonQuery(this SqlExecutionContext context)
            => Execute(context, dbCommand => ThrowOrExecute(dbCommand, command => { return command.ExecuteNonQuery(); }));

        private static T ThrowOrExecute<T>(IDbCommand command, Func<IDbCommand, T> exec)
        {
            Throw(command);
            return exec(command);
        }

        private static void Throw(IDbCommand command, int multi = 1)
        {
#if (DEBUG)
            if (command is IMemoryCommand memoryCommand && memoryCommand.ExceptionCountDown-- == 1)
            {
                var ex = memoryCommand.ExceptionToThrow;
                if (ex is IxbeDorDBException dbEx)
                {
                    memoryCommand.ExceptionCountDown = memoryCommand.ExceptionNumber * multi;
                }

                throw ex;
            }
#endif
        }


        public static object ExecuteScalar(this ConnectionInformation connectionInformation, ISqlQuery query, IDbTransaction transaction, IEnumerable<SqlParam> parameters = null)
            => ExecuteScalar(new SqlExecutionContext(connectionInformation, query, null, transaction, parameters));

        public static object ExecuteScalar(this ConnectionInformation connectionInformation, ISqlQuery query, IDbConnection connection = null, IDbTransaction transaction = null, IEnumerable<SqlParam> parameters = null)
            => ExecuteScalar(new SqlExecutionContext(connectionInformation, query, connection, transaction, parameters));

        public static object ExecuteScalar(this SqlExecutionContext context)
            => Execute(context, dbCommand => ThrowOrExecute(dbCommand, command => command.ExecuteScalar()));

        public static ReaderWrapper ExecuteReader(this ConnectionInformation connectionInformation, ISqlQuery query, IDbTransaction transaction, IEnumerable<SqlParam> parameters = null)
            => ExecuteReader(new SqlExecutionContext(connectionInformation, query, null, transaction, parameters));

        public static ReaderWrapper ExecuteReader(this ConnectionInformation connectionInformation, ISqlQuery query, IDbConnection connection = null, IDbTransaction transaction = null, IEnumerable<SqlParam> parameters = null)
            => ExecuteReader(new SqlExecutionContext(connectionInformation, query, connection, transaction, parameters));

        public static ReaderWrapper ExecuteReader(this SqlExecutionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            bool closeConnection = context.Connection == null && context.Transaction == null;
            try
            {
                var provider = ConnectionManager.GetProvider(context.ConnectionInformation);

                return Execute(context, dbCommand => ThrowOrExecute(dbCommand, command =>
                {
                    IDataReader dataReader;
                    using (var reader = provider.CreateReader(command) ?? command.ExecuteReader())
                    {
                        dataReader = new LocalDataReader(reader.GetSchemaTable(), context.ConnectionInformation.DatabaseType);

                        var cColumns = reader.FieldCount;
                        while (reader.Read())
                        {
                            Throw(command, 2);
                            var values = new object[cColumns];
                            reader.GetValues(values);
                            ((LocalDataReader)dataReader).AddRow(values);
                        }

                        if (context.ConnectionInformation.DatabaseType == EDatabaseType.Oracle)
                        {
                            HashSet<int> set = new HashSet<int>();
                            dataReader = new WrappedOracleDataReader(dataReader, (OracleDBProvider)DBProvider.OracleODPProvider, set);
                        }
                    }

                    var conn = closeConnection ? command.Connection : null;
                    var readerCommand = provider.CanDisposeCommandBeforeReader ? null : command;

                    return new ReaderWrapper(dataReader, conn, readerCommand);
                }), true, provider.CanDisposeCommandBeforeReader);
            }
            catch
            {
                if (closeConnection)
                {
                    context.Connection?.Dispose();
                }

                throw;
            }
        }

        public static ReaderWrapper ExecuteReaderDirect(this ConnectionInformation connectionInformation, ISqlQuery query, IDbTransaction transaction, IEnumerable<SqlParam> parameters = null)
            => ExecuteReaderDirect(new SqlExecutionContext(connectionInformation, query, null, transaction, parameters));

        public static ReaderWrapper ExecuteReaderDirect(this ConnectionInformation connectionInformation, ISqlQuery query, IDbConnection connection = null, IDbTransaction transaction = null, IEnumerable<SqlParam> parameters = null)
            => ExecuteReaderDirect(new SqlExecutionContext(connectionInformation, query, connection, transaction, parameters));

        public static ReaderWrapper ExecuteReaderDirect(this SqlExecutionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            bool closeConnection = context.Connection == null && context.Transaction == null;
            try
            {
                var provider = ConnectionManager.GetProvider(context.ConnectionInformation);

                return Execute(context, command =>
                {
                    var dataReader = provider.CreateReader(command) ?? command.ExecuteReader();
                    var conn = closeConnection ? command.Connection : null;
                    var dbCommand = provider.CanDisposeCommandBeforeReader ? null : command;

                    return new ReaderWrapper(dataReader, conn, dbCommand);
                }, true, provider.CanDisposeCommandBeforeReader);
            }
            catch
            {
                if (closeConnection)
                {
                    context.Connection?.Dispose();
                }

                throw;
            }
        }

        public static int ExecuteNonQuery(ConnectionInformation connectionInformation, IEnumerable<ISqlQuery> queries, IDbTransaction transaction)
        {
            if (queries == null)
            {
                throw new ArgumentNullException(nameof(queries));
            }

            int affected = 0;
            foreach (ISqlQuery query in queries)
            {
                affected += ExecuteNonQuery(connectionInformation, query, transaction, (IEnumerable<SqlParam>)null);
            }

            return affected;
        }

        private static T Execute<T>(SqlExecutionContext context, Func<IDbCommand, T> execute, bool isExecutingReader = false, bool disposeCommand = true)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            PrepareContextParameters(context);

            if (string.IsNullOrEmpty(context.QueryString) && context.Query is IMultiCommandQuery query)
            {
                if (query == null)
                {
                    throw new ArgumentNullException(nameof(query));
                }

                SqlQueryEnvironment sqlQueryEnvironment = new SqlQueryEnvironment(context.ConnectionInformation, context.UseSchema);
                string[] queries = query.GetMultiSql(sqlQueryEnvironment);
                if (queries.Length > 1)
                {
                    if (isExecutingReader)
                    {
                        throw new InvalidOperationException($"{nameof(ExecuteReader)} not supported for {nameof(IMultiCommandQuery)}.");
                    }

                    var connection = context.Connection != null && context.Transaction == null ? context.Connection : null;
                    return Retry(context.ConnectionInformation,
                        transaction =>
                        {
                            T result = default;
                            if (transaction != null)
                            {
                                context.Transaction = transaction;
                            }

                            foreach (string s in queries)
                            {
                                context.QueryString = s;
                                result = ExecuteCore(context, execute);
                            }

                            if (transaction != null)
                            {
                                transaction.Commit();
                                context.Transaction = null;
                            }

                            return result;
                        }, connection);
                }
                else
                {
                    context.QueryString = queries[0];
                    return ExecuteCore(context, execute, isExecutingReader, disposeCommand);
                }
            }
            else
            {
                return ExecuteCore(context, execute, isExecutingReader, disposeCommand);
            }
        }

        private static T ExecuteCore<T>(SqlExecutionContext context, Func<IDbCommand, T> execute, bool isExecutingReader = false, bool disposeCommand = true)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            bool success = false;
            IDbCommand command = null;
            var closeConnection = false;
            try
            {
                closeConnection = PrepareContextConnection(context);
                command = context.Connection.CreateCommand();
                PrepareCommand(context, command);

                LogExecutionStart(context);
                T result;
                if (context.Transaction != null)
                {
                    OpenConnection(context);
                    result = execute(command);
                }
                else
                {
                    result = Retry(context.ConnectionInformation, () =>
                    {
                        OpenConnection(context);
                        return execute(command);
                    });
                }

                success = true;
                LogExecutionCompleted();
                return result;
            }
            catch (Exception ex) when (LogExecutionExceptionFilter(context, ex) || IsDbExceptionFilter(context.ConnectionInformation, ex))
            {
                throw new IxbeDorDBException(ex.Message, ex);
            }
            finally
            {
                if (disposeCommand || !success)
                {
                    command?.Dispose();
                }

                if (closeConnection && !isExecutingReader)
                {
                    context.Connection?.Dispose();
                }
            }
        }

        private static void PrepareContextParameters(SqlExecutionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (!context.Parameters.Any() && context.Query != null)
            {
                List<SqlParam> parameters = context.Query.GetParameters();
                context.Parameters.AddRange(parameters);
            }
        }

        private static bool PrepareContextConnection(SqlExecutionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            bool ret = false;
            if (context.Connection == null)
            {
                if (context.Transaction != null)
                {
                    context.Connection = context.Transaction.Connection;
                }
                else
                {
                    context.Connection = ConnectionManager.GetDBConnection(context);
                    ret = true;
                }
            }

            return ret;
        }

        private static bool OpenConnection(SqlExecutionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.Connection == null)
            {
                throw new ArgumentException($"{nameof(context.Connection)} is null.", nameof(context));
            }

            var connection = context.Connection;
            if (connection.State == ConnectionState.Closed)
            {
                ConnectionManager.OpenConnection(connection, context);
                return true;
            }

            return false;
        }

        private static async Task<bool> OpenConnectionAsync(SqlExecutionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.Connection == null)
            {
                throw new ArgumentException($"{nameof(context.Connection)} is null.", nameof(context));
            }

            var connection = context.Connection;
            if (connection.State == ConnectionState.Closed)
            {
                await ConnectionManager.OpenConnectionAsync(connection, context.ConnectionInformation, context.CancellationToken).ConfigureAwait(false);
                return true;
            }

            return false;
        }

        private static void PrepareCommand(SqlExecutionContext context, IDbCommand command)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.ConnectionInformation == null)
            {
                throw new ArgumentException($"{nameof(context.ConnectionInformation)} is null.", nameof(context));
            }

            if (context.Query == null && string.IsNullOrEmpty(context.QueryString))
            {
                throw new ArgumentException($"Both {nameof(context.Query)} and {nameof(context.QueryString)} are nulls.", nameof(context));
            }

            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            command.Transaction = context.Transaction;
            command.CommandTimeout = context.Timeout ?? context.ConnectionInformation.QueryTimeout;

            if (command is IMemoryCommand memoryCommand)
            {
                ISqlQuery sqlQuery;
                if (string.IsNullOrEmpty(context.QueryString))
                {
                    sqlQuery = context.Query;
                }
                else
                {
                    ISqlQuery query = new SqlDirectQuery(context.QueryString, context.ConnectionInformation);
                    sqlQuery = query;
                }

                memoryCommand.SetQuery(sqlQuery);
            }
            else
            {
                if (string.IsNullOrEmpty(context.QueryString))
                {
                    context.QueryString = context.Query.GetSql(context.ConnectionInformation);
                }

                command.CommandText = context.QueryString.Replace("\r", " ");
                ConnectionManager.AddParameter(context.Parameters, command, context.ConnectionInformation);
            }
        }

        private static void LogExecutionStart(SqlExecutionContext context)
        {
            if (Logger.IsDebugEnabled && LogQuery == true)
            {
                var msg = GetQueryLogString(context);
                Logger.Debug(msg);
            }
        }

        private static void LogExecutionCompleted()
        {
            if (LogQuery == true)
            {
                Logger.Debug("Completed");
            }
        }

        private static bool LogExecutionExceptionFilter(SqlExecutionContext context, Exception ex)
        {
            return LogExecutionExceptionFilter(() => GetQueryLogString(context), ex, context?.IsError != false);
        }

        private static bool LogExecutionExceptionFilter(Func<string> messageProvider, Exception ex, bool isError = true)
        {
            if ((isError && Logger.IsErrorEnabled) || (!isError && Logger.IsWarnEnabled))
            {
                var msg = messageProvider?.Invoke();
                if (isError)
                {
                    Logger.Error(msg, ex);
                }
                else
                {
                    Logger.Warn(msg, ex);
                }
            }

            return false;
        }

        private static bool IsDbExceptionFilter(ConnectionInformation connectionInformation, Exception ex)
        {
            var provider = ConnectionManager.GetProvider(connectionInformation);

            if (provider.IsDBException(ex) && connectionInformation.IsRetryDisabled && (provider.IsDeadlockException(ex, connectionInformation) || provider.IsTransient(ex)))
            {
                return false;
            }

            return provider.IsDBException(ex);
        }
        #endregion

        #region Async
        public static Task<int> ExecuteNonQueryAsync(this SqlExecutionContext context)
            => ExecuteAsync(context, command => command.ExecuteNonQueryAsync(context.CancellationToken));

        public static Task<object> ExecuteScalarAsync(this SqlExecutionContext context)
            => ExecuteAsync(context, command => command.ExecuteScalarAsync(context.CancellationToken));

        public static async Task<DbDataReader> ExecuteReaderAsync(this SqlExecutionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            bool closeConnection = context.Connection == null && context.Transaction == null;
            try
            {
                var dataReader = await ExecuteAsync(context, command => command.ExecuteReaderAsync(context.CancellationToken), true).ConfigureAwait(false);
                var connection = closeConnection ? context.Connection : null;
                return new CustomDbDataReader(dataReader, connection);
            }
            catch
            {
                if (closeConnection)
                {
                    context.Connection?.Dispose();
                }

                throw;
            }
        }

        private static async Task<T> ExecuteAsync<T>(SqlExecutionContext context, Func<DbCommand, Task<T>> execute, bool isExecutingReader = false)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            if (context.Query is IMultiCommandQuery)
            {
                return await Task.Run(() => Execute(context, command =>
                {
                    var cmd = GetDbCommand<T>(command);
                    return execute(cmd).Result;
                }, isExecutingReader)).ConfigureAwait(false);
            }
            else
            {
                PrepareContextParameters(context);

                bool closeConnection = false;
                try
                {
                    closeConnection = PrepareContextConnection(context);
                    using (var command = context.Connection.CreateCommand())
                    {
                        DbCommand dbCommand = GetDbCommand<T>(command);
                        PrepareCommand(context, command);
                        await OpenConnectionAsync(context).ConfigureAwait(false);

                        LogExecutionStart(context);
                        var result = await (context.Transaction != null ? execute(dbCommand) : context.ConnectionInformation.RetryAsync(() => execute(dbCommand), context.CancellationToken)).ConfigureAwait(false);
                        LogExecutionCompleted();
                        return result;
                    }
                }
                catch (OperationCanceledException ex) when (!LogExecutionExceptionFilter(context, ex))
                {
                    throw;
                }
                catch (Exception ex) when (LogExecutionExceptionFilter(context, ex) || IsDbExceptionFilter(context.ConnectionInformation, ex))
                {
                    throw new IxbeDorDBException(ex.Message, ex);
                }
                finally
                {
                    if (closeConnection && !isExecutingReader)
                    {
                        context.Connection?.Dispose();
                    }
                }
            }
        }

        internal static DbCommand GetDbCommand<T>(IDbCommand command)
        {
            var commandDebug = command as WrappedOracleDbCommand;
            return (commandDebug?.Command ?? command) is DbCommand cmd ? cmd : throw new InvalidOperationException($"Inner command is not {nameof(DbCommand)}.");
        }
        #endregion

        public static void ExecuteNonQuery(this ConnectionInformation connectionInformation, SqlFastInsert query, IDbTransaction transaction)
        {
            ExecuteNonQuery(connectionInformation, query, null, transaction);
        }

        public static void ExecuteNonQuery(this ConnectionInformation connectionInformation, SqlFastInsert query, IDbConnection connection = null, IDbTransaction transaction = null)
        {
            var provider = ConnectionManager.GetProvider(connectionInformation);
            try
            {
                if (transaction != null)
                {
                    provider.ExecuteNonQuery(connectionInformation, query, transaction);
                }
                else if (connection != null)
                {
                    Retry(connectionInformation, () =>
                    { provider.ExecuteNonQuery(connectionInformation, query, connection); });
                }
                else
                {
                    Retry(connectionInformation, () =>
                    { provider.ExecuteNonQuery(connectionInformation, query); });
                }
            }
            catch (Exception ex) when (LogExecutionExceptionFilter(() => GetQueryLogString(connectionInformation, query), ex) || IsDbExceptionFilter(connectionInformation, ex))
            {
                throw new IxbeDorDBException(ex.Message, ex);
            }
        }
        #endregion

        #region Retry
        public static IRetryExecution<IDbConnection, IDbTransaction> CreateRetryExecution(this ConnectionInformation connectionInformation, IsolationLevel isolationLevel = IsolationLevel.Unspecified)
        {
            return new DbRetryExecution(connectionInformation, isolationLevel, Logger);
        }

        public static void Retry(this ConnectionInformation connectionInformation, Action execute, Action<Exception> onError = null)
        {
            CreateRetryExecution(connectionInformation).Retry(execute, onError);
        }

        public static void Retry(this ConnectionInformation connectionInformation, Action<IDbTransaction> execute, IDbConnection connection = null, IsolationLevel level = IsolationLevel.Unspecified, Action<Exception> onError = null)
        {
            CreateRetryExecution(connectionInformation, level).Retry(execute, connection, onError);
        }

        public static T Retry<T>(this ConnectionInformation connectionInformation, Func<T> execute)
        {
            return CreateRetryExecution(connectionInformation).Retry(execute);
        }

        public static T Retry<T>(this ConnectionInformation connectionInformation, Func<IDbTransaction, T> execute, IDbConnection connection = null, IsolationLevel level = IsolationLevel.Unspecified, Action<Exception> onError = null)
        {
            return CreateRetryExecution(connectionInformation, level).Retry(execute, connection, onError);
        }

        public static Task RetryAsync(this ConnectionInformation connectionInformation, Func<Task> execute, CancellationToken cancellationToken = default)
        {
            return CreateRetryExecution(connectionInformation).RetryAsync(execute, cancellationToken);
        }

        public static Task RetryAsync(this ConnectionInformation connectionInformation, Func<IDbTransaction, Task> execute, IDbConnection connection = null, CancellationToken cancellationToken = default)
        {
            return CreateRetryExecution(connectionInformation).RetryAsync(execute, connection, cancellationToken);
        }

        public static Task<T> RetryAsync<T>(this ConnectionInformation connectionInformation, Func<Task<T>> execute, CancellationToken cancellationToken = default)
        {
            return CreateRetryExecution(connectionInformation).RetryAsync(execute, cancellationToken);
        }

        public static Task<T> RetryAsync<T>(this ConnectionInformation connectionInformation, Func<IDbTransaction, Task<T>> execute, IDbConnection connection = null, CancellationToken cancellationToken = default)
        {
            return CreateRetryExecution(connectionInformation).RetryAsync(execute, connection, cancellationToken);
        }
        #endregion

        public static IEnumerable<IDataRecord> AsEnumerable(this IDataReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            return ReadRecords(reader);
        }

        private static IEnumerable<IDataRecord> ReadRecords(IDataReader reader)
        {
            while (reader.Read())
            {
                yield return reader;
            }
        }

        public static string GetQueryLogString(this SqlExecutionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var commandTimeout = context.Timeout ?? context.ConnectionInformation.QueryTimeout;
            string queryString;
            if (string.IsNullOrEmpty(context.QueryString) && context.Query != null && context.ConnectionInformation != null)
            {
                queryString = context.Query.GetSql(context.ConnectionInformation);
            }
            else
            {
                queryString = context.QueryString;
            }

            return GetQueryLogString(context.ConnectionInformation, queryString, context.Parameters, commandTimeout);
        }

        public static string GetQueryLogString(this ConnectionInformation connectionInformation, string queryString, IEnumerable<SqlParam> parameters, int commandTimeout)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Executing query:");
            sb.Append(queryString);
            sb.Append(" TimeOut ");
            sb.Append(commandTimeout);
            sb.AppendLine();
            sb.Append("Connection: ");
            sb.Append(connectionInformation);

            if (parameters != null)
            {
                var first = true;
                foreach (var param in parameters)
                {
                    if (first)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Params:");
                        first = false;
                    }

                    sb.AppendLine($"Name: {param.Name}; Type: {param.Type}; Value: {param.Value ?? "<Null>"}");
                }
            }

            return Regex.Replace(sb.ToString(), @"(?<!\r)\n", "\r\n");
        }

        public static string GetQueryLogString(this ConnectionInformation connectionInformation, SqlFastInsert query)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Executing FastInsert into '{query.Table.Name}' (Number of rows: {query.RowsCount}");

            sb.AppendLine("Columns:");
            foreach (var col in query.Columns)
            {
                sb.AppendLine($"Name: {col.Name}; Type: {col.Type}");
            }

            sb.AppendLine();
            sb.Append("Connection: ");
            sb.Append(connectionInformation);

            return sb.ToString();
        }

        public static bool IsMemoryEngine(this SqlExecutionContext context)
        {
            return string.Equals(context.ConnectionInformation.DatabaseTypeName, "Memory", StringComparison.OrdinalIgnoreCase);
        }

        private sealed class DbRetryExecution : DbRetryExecution<IDbConnection, IDbTransaction>
        {
            public DbRetryExecution(ConnectionInformation connectionInformation, IsolationLevel isolationLevel = IsolationLevel.Unspecified, ILog log = null)
                : base(connectionInformation, isolationLevel)
            {
                Log = log;
            }

            private ILog Log { get; }

            public override IDbTransaction BeginTransaction(IDbConnection connection)
            {
                if (connection == null)
                {
                    throw new ArgumentNullException(nameof(connection));
                }

                if (connection.State == System.Data.ConnectionState.Closed)
                {
                    ConnectionManager.OpenConnection(connection, ConnectionInformation);
                }

                return connection.BeginTransaction(IsolationLevel);
            }

            public override async Task<IDbTransaction> BeginTransactionAsync(IDbConnection connection, CancellationToken cancellationToken = default)
            {
                if (connection == null)
                {
                    throw new ArgumentNullException(nameof(connection));
                }

                if (connection.State == System.Data.ConnectionState.Closed)
                {
                    await ConnectionManager.OpenConnectionAsync(connection, ConnectionInformation, cancellationToken).ConfigureAwait(false);
                }

                return connection.BeginTransaction(IsolationLevel);
            }

            public override void EndTransaction(IDbTransaction transaction)
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }

            public override void HandleException(Exception exception, int tryIndex)
            {
                var remaining = tryIndex == RetryCount ? "end" : "repeat";
                var error = ConnectionManager.IsTransientException(exception, ConnectionInformation) ? "Transient" : "Deadlock";
                Log?.Error($"{error} exception occurred [{tryIndex} of {RetryCount}], {remaining} execution.", exception);
            }
        }
    }
}
