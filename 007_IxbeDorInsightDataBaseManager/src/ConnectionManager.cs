/*
 * Routes database operations to a per-engine settings object looked up by the connection's
 * DatabaseTypeName, so callers stay engine-neutral. The static constructor registers one settings
 * instance per supported engine into case-insensitive dictionaries. Each registration also caches
 * either a fixed schema or a multi-schema provider for GetSchema. Connections are created through
 * the matching settings and opened with a retry loop driven by the provider's TriesCount and
 * TimeBetweenTries; other helpers check tables, indexes and databases, add command parameters or
 * build connection strings. Index creation, password changes and script-based database creation
 * share one lock, and a process-wide ImportExport flag turns off the bookkeeping of table names in
 * INSIGHTTTABLES.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.MsSQL;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.MySQL;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Oracle;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.WrappersForOracle;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.DBCore.DatabaseConnectionSettings;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxbeDor.Insight.DataBaseManager
{
    public static class ConnectionManager
    {
        /// <summary>
        /// Setting keys read by CreateConnInfoFromAppSettings. The first three are appended to an
        /// optional key prefix; the two retry keys are always read without it.
        /// </summary>
        public const string CONNECTION_STRING_KEY = "MasterDBConnectionString";
        public const string DB_NAME_KEY = "MasterDBName";
        public const string PROVIDER_KEY = "MasterDBProviderName";
        public const string TRIES_COUNT_KEY = "Insight.TriesCount";
        public const string TIME_BETWEEN_TRIES_KEY = "Insight.TimeBetweenTries";
        public const int DefaultQueryTimeout = 300;
        private static readonly ILog Logger;
        /// <summary>
        /// Shared lock object for the five methods that create indexes, change the admin password
        /// or run creation scripts. It only serializes callers inside this process.
        /// </summary>
        private static readonly Object SyncRoot;
        /// <summary>
        /// Get-only label, assigned once in the static constructor.
        /// </summary>
        public static string OtherDatabase { get; }

        /// <summary>
        /// Коллекция провайдеров БД по типу
        /// </summary>
        public static IDictionary<string, BaseSqlConnectionSettings> Settings { get; private set; }

        /// <summary>
        /// Schemas for engines whose schema does not depend on the connection. Each is computed
        /// once in AddConnectionSettings and reused afterwards.
        /// </summary>
        private static IDictionary<string, IDataBaseSchema> DataBaseSchemas { get; set; }
        /// <summary>
        /// Engines that implement IMultiSchema and build their schema from each
        /// ConnectionInformation. A registered name lands in this map or in DataBaseSchemas, never
        /// in both.
        /// </summary>
        private static IDictionary<string, IMultiSchema> MultySchemaProviders { get; set; }
       


        /// <summary>
        /// в случае импорта/експорта настроек? чтобы не ругался нам не нужно создавать таблицу Tables.
        /// </summary>
        public static bool ImportExport { get; set; }

        /// <summary>
        /// Backing field of TimeOut; it stays 600 until a caller assigns another value.
        /// </summary>
        private static int _timeOut = 600;

        /// <summary>
        /// Command timeout in seconds of SQLQueryExecutor (members below carried over from
        /// IxbeDor/Insight/DatabaseManager/ConnectionManager.cs, which is not built).
        /// </summary>
        public static int TimeOut
        {
            // Writes go through the setter so each change is logged at debug level. No range check
            // is made, so zero or negative values are stored as given.
            get { return _timeOut; }
            set
            {
                _timeOut = value;
                Logger.Debug("TIMEOUT=" + value);
            }
        }

        /// <summary>
        /// Reads the LogingToDatabase flag, false when absent, and builds the master connection
        /// from the same settings source, then hands both to the three-argument overload. Any
        /// exception, including one from reading or decrypting the settings, is logged as a warning
        /// and not rethrown, so the caller continues without database logging.
        /// </summary>
        public static void InitDatabaseLogger(ISettingsManager settings, string applicationName)
        {
            try
            {
                bool logingToDatabase = SettingsManager.GetBoolSettings(settings, "LogingToDatabase", false);
                InitDatabaseLogger(CreateConnInfoFromAppSettings(settings), applicationName, logingToDatabase);
            }
            catch (Exception exception)
            {
                Logger.Warn("Cann`t init Database logger.", exception);
            }
        }

        /// <summary>
        /// Only appenders of the first log4net repository are inspected. Only those that are
        /// IxbedorAdoNetAppender receive the connection and application name; other appender types
        /// are left alone. If no repository exists, the index access throws, and the catch turns
        /// that into a warning like any other failure.
        /// </summary>
        public static void InitDatabaseLogger(ConnectionInformation connectionInformation, string applicationName, bool logingToDatabase)
        {
            try
            {
                if (logingToDatabase)
                {
                    var appenders = LogManager.GetAllRepositories()[0].GetAppenders();
                    foreach (var appender in appenders)
                    {
                        var dbAppender = appender as IxbedorAdoNetAppender;
                        if (dbAppender != null)
                        {
                            // Every matching appender gets the same connection information and
                            // application name, so several database appenders all write to one
                            // database.
                            dbAppender.SetConnection(connectionInformation, applicationName);
                        }
                    }
                }
                else
                {
                    Logger.Debug("Log to database disabled.");
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Cann`t init Database logger.", exception);
            }
        }

        /// <summary>
        /// Opens the connection for SQLQueryExecutor, waiting on the context's cancellation token.
        /// </summary>
        public static void OpenConnectionAsync(IDbConnection connection, IConnectionProvider information, SQLExecutionContext context)
        {
            OpenConnectionAsync(connection, information, context.CancellationToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        static ConnectionManager()
        {
            Logger = LogManager.GetLogger(typeof(ConnectionManager));
            SyncRoot = new object();
            OtherDatabase = "Others...";
            Settings = new Dictionary<string, BaseSqlConnectionSettings>(StringComparer.OrdinalIgnoreCase);
            DataBaseSchemas = new Dictionary<string, IDataBaseSchema>(StringComparer.OrdinalIgnoreCase);
            MultySchemaProviders = new Dictionary<string, IMultiSchema>(StringComparer.OrdinalIgnoreCase);
            LoadConnectionSettings();
        }
        /// <summary>
        /// Collect all supported databases types
        /// </summary>
        private static void LoadConnectionSettings()
        {
            AddConnectionSettings(new MsSQLConnectionSettings());
            AddConnectionSettings(new OracleConnectionSettings());
            AddConnectionSettings(new ExcelConnectionSettings());
            AddConnectionSettings(new AccessConnectionSettings());
            AddConnectionSettings(new MySqlConnectionSettings());

            AddConnectionSettings(new DB2ConnectionSettings());
            AddConnectionSettings(new DB2AS400ConnectionSettings());
            AddConnectionSettings(new SyBaseConnectionSettings());
            AddConnectionSettings(new UniverseConnectionSettings());
            AddConnectionSettings(new QuickBaseConnectionSettings());
            AddConnectionSettings(new UnknownDBConnectionSettings());
            AddConnectionSettings(new WSConnectionSettings());
            AddConnectionSettings(new OLAPConnectionSettings());
            AddConnectionSettings(new InterSystemsCacheConnectionSettings());
            AddConnectionSettings(new HadoopConnectionSettings());
            AddConnectionSettings(new MongoDBConnectionSettings());
            AddConnectionSettings(new SapBwDBConnectionSettings());
        }

        /// <summary>
        /// Register new DBMS settings
        /// </summary>
        /// <param name="settings"></param>
        public static void AddConnectionSettings(BaseSqlConnectionSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            Settings.Add(settings.Name, settings);
            // An engine is classified by whether it implements IMultiSchema. Multi-schema engines
            // are asked per connection in GetSchema; all others have GetDataBaseSchema called only
            // here.
            var multiSchemaProvider = settings as IMultiSchema;
            if (multiSchemaProvider != null)
            {
                MultySchemaProviders.Add(settings.Name, multiSchemaProvider);
            }
            else
            {
                IDataBaseSchema databaseSchema = settings.GetDataBaseSchema();
                DataBaseSchemas.Add(settings.Name, databaseSchema);

            }
        }

        /// <summary>
        ///  Returns schema of database
        /// </summary>
        /// <param name="connectionInformation"></param>
        /// <returns></returns>
        public static IDataBaseSchema GetSchema(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            IDataBaseSchema databaseSchema;
            if (DataBaseSchemas.TryGetValue(connectionInformation.DatabaseTypeName, out databaseSchema))
            {
                return databaseSchema;
            }
            IMultiSchema multiSchemaProvider;
            if (MultySchemaProviders.TryGetValue(connectionInformation.DatabaseTypeName, out multiSchemaProvider))
            {
                return multiSchemaProvider.GetDataBaseSchema(connectionInformation);
            }
            throw new KeyNotFoundException(string.Format("Database type name \"{0}\" not found.", connectionInformation.DatabaseTypeName));


        }

        /// <summary>
        /// Create database connection
        /// </summary>
        /// <param name="connectionInformation"></param>
        /// <returns></returns>
        public static IDbConnection GetDBConnection(IConnectionProvider connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            IDbConnection connection = GetSettings(connectionInformation.DatabaseTypeName).CreateConnection(connectionInformation);
            // Only the exact lower-case provider name odbc gets the timeout step, because the
            // comparison is case-sensitive. QueryTimeout is copied into ConnectionTimeout on a raw
            // OdbcConnection or on a WrapperDbConnection; any other connection type is returned
            // unchanged.
            if (connectionInformation.ProviderName == "odbc")
            {
                try
                {
                    var odbcConnection = connection as OdbcConnection;
                    if (odbcConnection != null)
                    {
                        odbcConnection.ConnectionTimeout = connectionInformation.QueryTimeout;
                    }
                    else
                    {
                        var wrapper = connection as WrapperDbConnection;
                        if (wrapper != null)
                        {
                            wrapper.ConnectionTimeout = connectionInformation.QueryTimeout;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure to set the timeout is logged and swallowed, and the connection is
                    // still returned with whatever timeout it already had.
                    Logger.Error("Can't set timeout " + connectionInformation.QueryTimeout, exception);
                }
            }
            return connection;
        }

        /// <summary>
        /// Synchronous counterpart of OpenConnectionAsync with the same retry rules, but it uses
        /// Thread.Sleep between tries.
        /// </summary>
        public static void OpenConnection(IDbConnection connection, IConnectionProvider connectionProvider)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            if (connectionProvider == null)
            {
                throw new ArgumentNullException(nameof(connectionProvider));
            }

            Exception exception = null;
            // A TriesCount of 0 means a single attempt. Example: TriesCount 3 and TimeBetweenTries
            // 5 allow up to three Open calls, with a 5-second sleep after the first and second
            // failures and none after the third. The last wrapped exception is then thrown, after
            // about 10 seconds of waiting in all.
            int triesCount = connectionProvider.TriesCount != 0 ? connectionProvider.TriesCount : 1;

            for (int i = 0; i < triesCount; i++)
            {
                try
                {
                    // A connection in any state other than Closed, such as one already open,
                    // counts as success without calling Open.
                    if (connection.State == ConnectionState.Closed)
                    {
                        connection.Open();
                    }
                    return;
                }
                catch (Exception openException)
                {
                    Logger.WarnFormat("Try number: {0} of  {2} Can`t open connection: {1}", i + 1, connectionProvider.ConnectionInfo, triesCount);

                    string baseMessage = "Can`t open connection to database. Please contact your administrator.";
                    // Each failure replaces the previous exception, so only the last attempt's
                    // error reaches the caller. The short base message is kept apart from the
                    // detailed one, and the driver exception is attached as the inner exception.
                    exception = new IxbeDorDBException(
                        string.Format("{0} {1}", baseMessage, openException.Message),
                        baseMessage,
                        openException);

                    if (i != triesCount - 1)
                    {
                        // TimeSpan(days, hours, minutes, seconds) reads TimeBetweenTries as whole
                        // seconds.
                        Thread.Sleep(new TimeSpan(0, 0, 0, connectionProvider.TimeBetweenTries));
                    }
                }
            }
            // Reached only after every attempt has failed, because a successful attempt returns
            // from inside the loop.
            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Retry loop that mirrors OpenConnection. It awaits DbConnection.OpenAsync and Task.Delay
        /// so the caller's token can stop both the open and the wait between tries.
        /// </summary>
        public static async Task OpenConnectionAsync(
            IDbConnection connection,
            IConnectionProvider connectionProvider,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (connectionProvider == null)
            {
                throw new ArgumentNullException(nameof(connectionProvider));
            }


            // A WrappedOracleDBConnection is not itself a DbConnection, so its inner Connection is
            // opened instead. The Closed check below still reads the outer wrapper's State.
            var wrappedOracleDBConnection = connection as WrappedOracleDBConnection;


            var innerConnection = wrappedOracleDBConnection != null ? wrappedOracleDBConnection.Connection : connection;


            // A connection that neither is nor wraps a DbConnection is rejected up front, before
            // any attempt is counted.
            if (!(innerConnection is DbConnection dbConnection))
            {
                throw new InvalidOperationException(string.Format("Inner connection is not {0}.", nameof(DbConnection)));
            }

            Exception exception = null;
            int triesCount = connectionProvider.TriesCount != 0 ? connectionProvider.TriesCount : 1;
            for (int i = 0; i < triesCount; i++)
            {
                try
                {
                    if (connection.State == ConnectionState.Closed)
                    {
                        // ConfigureAwait(false) lets the continuation run without the caller's
                        // synchronization context. The synchronous wrapper above relies on this
                        // when it blocks on the result.
                        await dbConnection.OpenAsync(cancellationToken).ConfigureAwait(false);
                    }
                    return;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception openException)
                {
                    Logger.WarnFormat(
                        "Try number: {0} Can`t open connection: {1}",
                        i + 1,
                        connectionProvider);
                    string baseMessage = "Can`t open connection to database. Please contact your administrator.";
                    string message = $"{baseMessage} {openException.Message}";
                    exception = new IxbeDorDBException(message, baseMessage, openException);
                    if (i != triesCount - 1)
                    {
                        // Unlike the synchronous version, this wait observes the token. A
                        // cancellation during the delay leaves the loop with a
                        // TaskCanceledException instead of the wrapped open error.
                        await Task.Delay(TimeSpan.FromSeconds(connectionProvider.TimeBetweenTries), cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Central lookup behind the dispatching methods below. The error message lists all
        /// registered names, so a misspelled DatabaseTypeName shows next to the valid ones.
        /// </summary>
        private static BaseSqlConnectionSettings GetSettings(string databaseTypeName)
        {
            BaseSqlConnectionSettings settings;
            if (!Settings.TryGetValue(databaseTypeName, out settings))
            {
                throw new ArgumentException(string.Format("Database type `{0}` not found. Known database type={1}", databaseTypeName, string.Join(", ", Settings.Keys)));
            }
            return settings;
        }

        /// <summary>
        /// Add parameter in to command
        /// </summary>
        private static void AddParameter(string name, object value, IDbCommand command, ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            IDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = settings.ConvertValue(value);
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Add parameter in to command
        /// </summary>
        public static void AddParameter(string name, object value, DbType type, IDbCommand command, ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            if (connectionInformation.ProviderName == DBProvider.OracleODPProvider.ShortName)
            {
                ODP_DBProvider.AddParameter(name, settings.ConvertValue(value), type, command);
            }
            else
            {
                DbType dbType = settings.GetCompatibleDBType(type);
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = name;
                parameter.DbType = dbType;
                parameter.Value = settings.ConvertValue(value);
                if (!IsParameterContainsInCommand(command, parameter, connectionInformation))
                {
                    command.Parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// A null list does nothing. Each name is first formatted with the provider's parameter
        /// syntax, then every question mark is removed, so a formatted name like ?id is added as
        /// id. Entries with HasType use the typed overload; the rest use the untyped one.
        /// </summary>
        public static void AddParameter(List<SqlParam> parameters, IDbCommand command, ConnectionInformation connectionInformation)
        {
            if (parameters != null)
            {
                var provider = DBManager.GetProvider(connectionInformation);
                foreach (SqlParam param in parameters)
                {
                    string name = provider.GetParamString(param.Name).Replace("?", "");
                    if (param.HasType)
                    {
                        AddParameter(name, param.Value, param.Type, command, connectionInformation);
                    }
                    else
                    {

                        AddParameter(name, param.Value, command, connectionInformation);
                    }
                }
            }
        }


        /// <summary>
        /// Create a connection information for default database from AppSettings key
        /// and decrypt connection string.
        /// </summary>
        public static ConnectionInformation CreateConnInfoFromAppSettings()
        {
            return CreateConnInfoFromAppSettings(new FileConfigurationSettingsManager());
        }

        /// <summary>
        /// Create a connection information for default database from AppSettings key
        /// and decrypt connection string.
        /// </summary>
        public static ConnectionInformation CreateConnInfoFromAppSettings(ISettingsManager manager, string keyPefix = "")
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }
            if(keyPefix == null)
            {
                throw new ArgumentNullException("keyPefix");
            }
            string connectionString = CryptoManager.Decrypt(manager.GetSetting(keyPefix + CONNECTION_STRING_KEY));
            string dbName = manager.GetSetting(keyPefix + DB_NAME_KEY);
            string dbProvider = manager.GetSetting(keyPefix + PROVIDER_KEY);
            ConnectionInformation info = new ConnectionInformation(dbName, dbProvider, connectionString);
            // Retry settings are read only when Insight.TriesCount is present. Both values then go
            // through int.Parse, which throws on a non-numeric value or on a missing
            // Insight.TimeBetweenTries. Without the key, the object keeps its constructor's retry
            // values.
            if (manager.GetSetting(TRIES_COUNT_KEY) != null)
            {
                info.TriesCount = int.Parse(manager.GetSetting(TRIES_COUNT_KEY));
                info.TimeBetweenTries = int.Parse(manager.GetSetting(TIME_BETWEEN_TRIES_KEY));
            }
            return info;
        }

        /// <summary>
        /// Creates five viewport indexes on the geodata tables, each only when its table exists and
        /// the index does not. Repeated calls therefore create nothing new, and missing tables are
        /// skipped. The lock keeps two callers in this process from both seeing an index as missing
        /// and creating it twice.
        /// </summary>
        public static void ExecuteGeoLocationScripts(ConnectionInformation connectionInformation, IDbTransaction transaction)
        {
            var indexes = new[]
            {
                new SqlCreateIndex("IDX_GEODATA_COUNTRIES_VIEWPORT", "GEODATA_COUNTRIES", new[] { "X1", "Y1", "X2", "Y2" }),
                new SqlCreateIndex("IDX_GEODATA_STATES_VIEWPORT",    "GEODATA_STATES",    new[] { "X1", "Y1", "X2", "Y2", "CountryCode" }),
                new SqlCreateIndex("IDX_GEODATA_COUNTIES_VIEWPORT",  "GEODATA_COUNTIES",  new[] { "X1", "Y1", "X2", "Y2", "StateId", "CountryCode" }),
                new SqlCreateIndex("IDX_GEODATA_ZIPCODES_VIEWPORT",  "GEODATA_ZIPCODES",  new[] { "X1", "Y1", "X2", "Y2", "CountyId", "StateId", "CountryCode" }),

                new SqlCreateIndex("IDX_GEODATA_CITIES_VIEWPORT",  "GEODATA_CITIES",  new [] { "Latitude", "Longitude" })
            };

            lock (SyncRoot)
            {
                foreach (SqlCreateIndex idx in indexes)
                {
                    // The existence checks and the CREATE INDEX all run in the caller's
                    // transaction, so the checks see tables created earlier in that same
                    // transaction.
                    if (IsTableExist(connectionInformation, idx.Table.Name, transaction) &&
                        !IsIndexExists(connectionInformation, idx.Table.Name, idx.IndexName, transaction))
                    {
                        SqlQueryExecutor.ExecuteNonQuery(connectionInformation, idx, transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the encrypted new password and the change time, taken as local DateTime.Now, as
        /// properties. The returned value is the encrypted old password, not the new one.
        /// </summary>
        public static string ChangeTenantAdminPasswordInDB(ConnectionInformation connectionInformation, string password, string tenantAdminID, string oldPassword = null)
        {
            lock (SyncRoot)
            {
                String propName = "AdminPassword";
                string newPassword = CryptoManager.Crypt(password);
                string passFromDB = PropertyManager.GetProperty(propName, connectionInformation);
                string crOldPass = CryptoManager.Crypt(oldPassword);
                // The old password is checked only when both it and the stored value are
                // non-empty. In that case the encrypted form of oldPassword must equal the stored
                // string; otherwise a plain Exception is thrown before anything is written.
                if (!String.IsNullOrEmpty(oldPassword) && !String.IsNullOrEmpty(passFromDB) && crOldPass != passFromDB)
                {
                    throw new Exception("Old password wrong");
                }

                PropertyManager.SetProperty(propName, newPassword, connectionInformation);
                PropertyManager.SetDateTimeProperty("AdminPasswordLastChangeTime", DateTime.Now, connectionInformation);
                return crOldPass;
            }
        }

        /// <summary>
        /// Extension shortcut that passes null for both the connection and the transaction.
        /// </summary>
        public static bool IsTableExist(this ConnectionInformation connectionInformation, string tableName)
        {
            return IsTableExist(connectionInformation, tableName, null, null);
        }

        /// <summary>
        /// Extension variant that runs the check inside the given transaction, with no explicit
        /// connection.
        /// </summary>
        public static bool IsTableExist(this ConnectionInformation connectionInformation, string tableName, IDbTransaction transaction)
        {
            return IsTableExist(connectionInformation, tableName, null, transaction);
        }

        /// <summary>
        /// The engine supplies a scalar query. An empty or null script returns false without
        /// touching the database; otherwise a count above zero means present, so 1 gives true and 0
        /// gives false.
        /// </summary>
        public static bool IsTableExist(ConnectionInformation connectionInformation, string tableName, IDbConnection connection, IDbTransaction transaction = null)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            string scriptSelect = settings.IsTableExist(tableName, connectionInformation);
            if (String.IsNullOrEmpty(scriptSelect))
            {
                return false;
            }
            return Convert.ToInt32(SqlDirectQueryExecutor.ExecuteScalar(connectionInformation, scriptSelect, connection, transaction)) > 0;
        }

        /// <summary>
        /// Registers table names in INSIGHTTTABLES with a single INSERT ... SELECT. Each non-empty
        /// name becomes a one-constant SELECT, the SELECTs are combined with UNION, and an EXISTS
        /// test against existing NAME rows filters what gets inserted. Names are stored as given,
        /// and nothing runs while ImportExport is set.
        /// </summary>
        public static void InsertTableName(IEnumerable<string> tableNames, ConnectionInformation connectionInformation, IDbTransaction transaction = null)
        {
            if (!ImportExport)
            {
                var emptySelect = tableNames.Where(item => !string.IsNullOrEmpty(item)).Select(item => new SqlSelect(null, new SqlConstant[] { new SqlConstant(item) }));
                // The query is materialized once, so the emptiness test and the UNION use the same
                // list. Example: names A, null and B give two SELECTs; a list of only empty names
                // gives none, and no query is sent.
                var subSelects = emptySelect.ToList();
                if (subSelects.Any())
                {
                    var sqlUnion = new SqlUnion(subSelects);
                    // The union's single column is referenced through the first SELECT's constant
                    // column, and both the outer column list and the EXISTS condition use that
                    // reference.
                    var tableNameColumn = new SqlReference(subSelects[0].Columns[0], sqlUnion);
                    var tableTable = new SqlTable("INSIGHTTTABLES");
                    var nameColumn = new SqlColumn(tableTable, "NAME");
                    var sqlExists = new SqlExists(
                                                new SqlSelect(tableTable, new SqlColumn[] { nameColumn }, null, null, new ISqlOperand[] { nameColumn, SqlOperator.Equal, tableNameColumn }),
                                                true);

                    var innerSelect = new SqlSelect(sqlUnion, new SqlReference[] { tableNameColumn }, null, null, new SqlExists[] { sqlExists });

                    var insertQuery = new SqlInsert("INSIGHTTTABLES", innerSelect, new string[] { "NAME" });
                    SqlQueryExecutor.ExecuteNonQuery(connectionInformation, insertQuery, transaction);
                }
            }

        }

        /// <summary>
        /// Removes rows whose NAME is among the given names, after each name is passed through
        /// DBManager.ConvertTableName for this connection. The IN condition is built by
        /// SqlOperator.GetIn for the connection's DatabaseType. Nothing runs while ImportExport is
        /// set.
        /// </summary>
        public static void DeleteTableName(IEnumerable<string> tableNames, ConnectionInformation connectionInformation, IDbTransaction transaction = null)
        {
            if (!ImportExport)
            {
                SqlTable tableTable = new SqlTable("INSIGHTTTABLES");
                IEnumerable<string> tbNames = tableNames.Select((string item) => { return DBManager.ConvertTableName(connectionInformation, item); });
                ISqlOperand[] condition = SqlOperator.GetIn(new SqlColumn(tableTable, "NAME"), tbNames, connectionInformation.DatabaseType, false);
                var deleteQuery = new SqlDelete(tableTable, condition);
                SqlQueryExecutor.ExecuteNonQuery(connectionInformation, deleteQuery, transaction);
            }
        }

        public static void InsertStandartTable(ConnectionInformation connectionInformation, IDbTransaction transaction, bool deploy)
        {
            // deploy selects the predefined deploy table list; otherwise the repository list is
            // used.
            InsertTableName(deploy ? StorageSchemaDefinition.Predefined_Deploy_TableNames : StorageSchemaDefinition.Predefined_Repository_TableNames, connectionInformation, transaction);
        }

        /// <summary>
        /// Creates INSIGHTTTABLES, with its single string column NAME, when the existence check
        /// reports it missing. The table must exist before InsertTableName or DeleteTableName run
        /// against the same database.
        /// </summary>
        public static void CreateInsightTableNameTable(ConnectionInformation connectionInformation, IDbTransaction transaction)
        {
            if (!IsTableExist(connectionInformation, "INSIGHTTTABLES", transaction))
            {
                var table = new SqlCreateTable("INSIGHTTTABLES", false);
                table.Columns.Add(new SqlColumn(table.Table, "NAME", System.Data.DbType.String));
                SqlQueryExecutor.ExecuteNonQuery(connectionInformation, table, transaction);
            }
        }

        public static void SwitchIndex(ConnectionInformation connectionInformation, IDbConnection connection, string tableName, bool isActiveState, bool rebuild, Action<string, Exception> onException = null, IndexCollection allIndexName = null)
        {
            // Single-table convenience overload that wraps the name in a one-element array.
            SwitchIndex(connectionInformation, connection, new[] { tableName }, isActiveState, rebuild, onException, allIndexName);
        }

        /// <summary>
        /// Only the non-clustered indexes of each table are switched; clustered ones are never
        /// touched. Passing allIndexName reuses an index list fetched earlier; otherwise all index
        /// names are read once for this call. The rebuild flag only applies when enabling.
        /// </summary>
        public static void SwitchIndex(ConnectionInformation connectionInformation, IDbConnection connection, IEnumerable<string> tableName, bool isActiveState, bool rebuild, Action<string, Exception> onException = null, IndexCollection allIndexName = null)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            if (tableName == null)
            {
                throw new ArgumentNullException("tableName");
            }

            IndexCollection indexCollection = allIndexName ?? GetAllIndexName(connectionInformation);

            foreach (string table in tableName)
            {
                List<IndexItem> indexes = indexCollection.GetIndexesForTable(table);
                List<string> indexNames = new List<string>();
                foreach (IndexItem index in indexes)
                {
                    if (!index.Clustered)
                    {
                        indexNames.Add(index.Name);
                    }
                }
                try
                {
                    // When enabling, indexes are switched on before the optional rebuild, so the
                    // rebuild works on active indexes.
                    if (isActiveState)
                    {
                        IndexOn(indexNames, table, connectionInformation, connection);
                        if (rebuild)
                        {
                            RebuildIndex(table, indexNames, connectionInformation, connection);
                        }
                    }
                    else
                    {
                        IndexOff(indexNames, table, connectionInformation, connection);
                    }
                }
                catch (Exception exception)
                {
                    // Errors are handled per table. When a callback is given, it receives a
                    // message and the exception; the loop then moves on to the next table. Without
                    // a callback the error is dropped.
                    if (onException != null)
                    {
                        onException(string.Format("Can`t disable index for table \"{0}\"", table), exception);
                    }
                }
            }
        }

        /// <summary>
        /// Return size in byte of current database
        /// </summary>
        public static Int64 GetDatabaseSize(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            using (IDbConnection connection = GetDBConnection(connectionInformation))
            {
                OpenConnection(connection, connectionInformation);
                string[] queries = GetSettings(connectionInformation.DatabaseTypeName).GetDatabaseSizeQuery(connectionInformation);
                foreach (string query in queries)
                {
                    try
                    {
                        object execScalar = SqlDirectQueryExecutor.ExecuteScalar(connectionInformation, query, connection);
                        // A DBNull result counts as 0, and a query that throws a non-critical
                        // exception is skipped. Example: if the first query fails and the second
                        // returns 1048576, that value is returned; if no query gives a positive
                        // value, the result is 0.
                        Int64 result = !Convert.IsDBNull(execScalar) ? Convert.ToInt64(execScalar) : 0;
                        if (result > 0)
                        {
                            return result;
                        }
                    }
                    catch (Exception exception) when (!CriticalExceptions.IsCriticalSystemException(exception))
                    {
                    }
                }

                return 0L;
            }
        }

        /// <summary>
        /// databaseName must be a registered engine type name, because it goes straight to
        /// GetSettings; it is not the name of a database.
        /// </summary>
        public static DBProvider[] GetAllProviders(string databaseName)
        {
            BaseSqlConnectionSettings settings = GetSettings(databaseName);
            return settings.AllSupportedProviders;
        }

        /// <summary>
        /// Asks the engine's settings for the DBProvider matching this connection. The
        /// connection-string and parameter helpers further down build on it.
        /// </summary>
        public static DBProvider GetProvider(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.GetProvider(connectionInformation);
        }

        /// <summary>
        /// Runs the engine's creation scripts and then registers the predefined table names, all
        /// under the shared lock. isMeta is inverted into the deploy flag: a meta database gets the
        /// repository list and any other gets the deploy list, inserted with no transaction.
        /// </summary>
        public static void CreateDBFromScript(ConnectionInformation connectionInformation, string dbName, bool createDatabase, bool isMeta)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            lock (SyncRoot)
            {
                BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
                settings.CreateDBFromScript(dbName, createDatabase, connectionInformation, isMeta);
                InsertStandartTable(connectionInformation, null, !isMeta);
            }
        }

        /// <summary>
        /// Uses the same locking as CreateDBFromScript, but registers no table names afterwards.
        /// </summary>
        public static void CreateInsightDBFromScript(ConnectionInformation connectionInformation, string dbName, bool createDatabase)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            lock (SyncRoot)
            {
                BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
                settings.CreateInsightDBFromScript(dbName, createDatabase, connectionInformation);
            }
        }
        /// <summary>
        /// Same shape as CreateInsightDBFromScript, calling the engine's multi-tenant script
        /// instead.
        /// </summary>
        public static void CreateMultiTenantDBFromScript(ConnectionInformation connectionInformation, string dbName, bool createDatabase)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            lock (SyncRoot)
            {
                BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
                settings.CreateMultiTenantDBFromScript(dbName, createDatabase, connectionInformation);
            }
        }
        /// <summary>
        /// This function try to get database name from connection string
        /// </summary>
        /// <param name="connectionInformation"></param>
        /// <returns></returns>
        public static string TryGetDatabaseName(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.TryGetDatabaseName(connectionInformation);
        }

        public static string GetDatabaseName(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.GetDatabaseName(connectionInformation);
        }

        /// <summary>
        /// Engine-specific check. ExecuteGeoLocationScripts pairs it with IsTableExist before
        /// creating an index.
        /// </summary>
        public static bool IsIndexExists(ConnectionInformation connectionInformation, string tableName, string indexname, IDbTransaction transaction = null)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.IsIndexExist(connectionInformation, tableName, indexname, transaction);
        }

        public static bool ColumnExists(ConnectionInformation connectionInformation, string tableName, string columnName, IDbTransaction transaction = null)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.ColumnExists(connectionInformation, tableName, columnName, transaction);
        }

        /// <summary>
        /// Returns the IndexCollection that SwitchIndex queries per table. Fetching it once and
        /// passing it to several SwitchIndex calls avoids one read per call.
        /// </summary>
        public static IndexCollection GetAllIndexName(ConnectionInformation connectionInformation, IDbTransaction transaction = null)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.GetAllIndexName(connectionInformation, transaction);
        }

        public static void CreateEmptyDatabase(ConnectionInformation connectionInformation, string dbName)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            settings.CreateEmptyDatabase(connectionInformation, dbName);
        }

        public static bool IsDatabaseExists(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            // Checks the database named in this connection, as resolved by GetDatabaseName; the
            // overload below checks an explicitly given name instead.
            return settings.IsDatabaseExists(connectionInformation, GetDatabaseName(connectionInformation), true);
        }

        public static bool IsDatabaseExists(ConnectionInformation connectionInformation, string databaseName)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException(nameof(connectionInformation));
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.IsDatabaseExists(connectionInformation, databaseName);
        }

        /// <summary>
        /// The caller's connection and optional transaction are passed through to the engine.
        /// SwitchIndex calls this without a transaction.
        /// </summary>
        public static void IndexOn(IEnumerable<string> indexName, string tableName, ConnectionInformation connectionInformation, IDbConnection connection, IDbTransaction transaction = null)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            settings.IndexOn(indexName, tableName, connection, connectionInformation, transaction);
        }

        public static void IndexOff(IEnumerable<string> indexName, string tableName, ConnectionInformation connectionInformation, IDbConnection connection, IDbTransaction transaction = null)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            settings.IndexOff(indexName, tableName, connection, connectionInformation, transaction);
        }

        public static void RebuildIndex(string tableName, IEnumerable<string> indexNames, ConnectionInformation connectionInformation, IDbConnection connection)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            settings.RebuildIndex(tableName, indexNames, connection, connectionInformation);
        }

        /// <summary>
        /// Distinct from the ConvertValue that AddParameter applies to parameter values; both come
        /// from the engine settings.
        /// </summary>
        public static object ConvertToSQLValue(object value, ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.ConvertToSQLValue(value);
        }

        public static string AddSchemaNameToTableName(string name, ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.AddSchemaNameToTableName(name, connectionInformation);
        }

        /// <summary>
        /// Classification is entirely engine-specific. An unknown DatabaseTypeName throws instead
        /// of returning false.
        /// </summary>
        public static bool IsDeadLockException(Exception exception, ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.IsDeadLockException(exception, connectionInformation);
        }

        /// <summary>
        /// Works like IsDeadLockException: an unregistered engine type throws ArgumentException
        /// instead of classifying the exception.
        /// </summary>
        public static bool IsTransientException(Exception exception, ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.IsTransientException(exception, connectionInformation);
        }

        /// <summary>
        /// Maps the type kind to a DbType first, then to the engine's compatible DbType.
        /// </summary>
        public static DbType GetCompatibleDBType(ETypeKind type, ConnectionInformation connectionInformation)
        {
            return GetCompatibleDBType(TypeConversion.ConvertToDbType(type), connectionInformation);
        }

        public static DbType GetCompatibleDBType(DbType type, ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.GetCompatibleDBType(type);
        }

        public static string QuoteParam(string param, ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            BaseSqlConnectionSettings settings = GetSettings(connectionInformation.DatabaseTypeName);
            return settings.QuoteParam(param);
        }

        /// <summary>
        /// Uses the same provider builder as CreateConnectionString, called with String.Empty as
        /// the database name.
        /// </summary>
        public static string GetMasterConnectionString(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            return GetProvider(connectionInformation).CreateConnectionString(connectionInformation, String.Empty);

        }

        public static string CreateConnectionString(ConnectionInformation connectionInformation, string newDbName)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            return GetProvider(connectionInformation).CreateConnectionString(connectionInformation, newDbName);
        }

        public static string GetDatabaseConnectionString(ConnectionInformation connectionInformation, string dbName)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            return GetProvider(connectionInformation).GetDatabaseConnectionString(connectionInformation, dbName);
        }

        public static List<DBCore.SQLLayer.SQLParameter> FilterParameters(ConnectionInformation connectionInformation, List<DBCore.SQLLayer.SQLParameter> list)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            return GetProvider(connectionInformation).FilterParameters(list);
        }

        public static IConnectionStringRepresentation GetConnectionStringEditorControl(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            return GetProvider(connectionInformation).GetConnectionStringEditorControl();
        }

        /// <summary>
        /// Parses the raw string generically first, then lets the provider adjust the resulting
        /// dictionary.
        /// </summary>
        public static Dictionary<String, String> ParseConnectionString(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            var result = ParseConnectionString(connectionInformation.ConnectionString);
            return GetProvider(connectionInformation).ParseConnectionstring(result);
        }

        /// <summary>
        /// Keys in the result ignore case, and an invalid string makes the builder throw
        /// ArgumentException. string.Concat turns a null value into an empty string.
        /// </summary>
        public static Dictionary<String, String> ParseConnectionString(String conectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = conectionString };
            var parameters = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (string key in builder.Keys)
            {
                string value = string.Concat(builder[key]);
                // A value containing a semicolon is wrapped in single quotes so it can be written
                // back into a connection string. Example: Password='a;b' parses to a;b and is
                // stored as 'a;b'.
                if (value.Contains(";"))
                    value = String.Format("'{0}'", value);
                parameters.Add(key, value);
            }
            return parameters;
        }

        /// <summary>
        /// The provider decides whether the command already holds an equivalent parameter; the
        /// typed AddParameter uses the result to skip duplicates.
        /// </summary>
        public static bool IsParameterContainsInCommand(IDbCommand command, IDbDataParameter parameter, ConnectionInformation connectionInformation)
        {
            return GetProvider(connectionInformation).IsParameterContainsInCommand(command, parameter);
        }

        /// <summary>
        /// Oracle owners come from the User entry, upper-cased; SyBase uses the Database entry;
        /// every other engine returns null. Parsing goes through DBManager rather than through this
        /// class's ParseConnectionString.
        /// </summary>
        public static string GetOwnerFromConnection(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            if (connectionInformation.DatabaseType == EDatabaseType.Oracle)
            {
                var connectionString = DBManager.ParseConnectionString(connectionInformation);
                return connectionString["User"].ToUpper();

            }
            if (connectionInformation.DatabaseType == EDatabaseType.SyBase)
            {
                return DBManager.ParseConnectionString(connectionInformation)["Database"];
            }
            return null;
        }

        /// <summary>
        /// Fixed caps per engine type: 4000 for MS_SQL_Server, 2000 for Oracle, and int.MaxValue,
        /// which is in effect no cap, for all others.
        /// </summary>
        public static int GetMaxStringLength(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException("connectionInformation");
            }
            switch (connectionInformation.DatabaseType)
            {
                case EDatabaseType.MS_SQL_Server:
                    return 4000;
                case EDatabaseType.Oracle:
                    return 2000;
                default:
                    return int.MaxValue;
            }

        }

        /// <summary>
        /// The reader comes from the provider resolved for this connection.
        /// </summary>
        public static IDataReader CreateReader(ConnectionInformation information, IDbCommand command)
        {
            return GetProvider(information).CreateReader(command);
        }

        /// <summary>
        /// Builds a new ConnectionInformation with the given string. Only the type name, provider
        /// name, tries count and delay carry over; anything else on info is left to the
        /// constructor's values.
        /// </summary>
        public static ConnectionInformation ChangeConnection(ConnectionInformation info, String connectinString)
        {
            return new ConnectionInformation(info.DatabaseTypeName, info.ProviderName, connectinString)
            {
                TriesCount = info.TriesCount,
                TimeBetweenTries = info.TimeBetweenTries
            };
        }
    }
}
