/*
 * Acts as a static registry and facade over per-database connection settings. The static
 * constructor registers one settings object per supported database type, keyed by its Name. Almost
 * every public method finds the settings for ConnectionInformation.DatabaseTypeName through
 * GetSettings and forwards the call to those settings or to their DBProvider. GetDBConnection
 * creates connections without opening them, and OpenConnection or OpenConnectionAsync then opens
 * them with retries; the caller owns the connection and closes it. Shared static state includes
 * the global TimeOut, the ImportExport flag that switches off bookkeeping in the INSIGHTTTABLES
 * name table, and one lock that serializes database creation, admin password changes and geodata
 * index creation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using Ixbedor.Insight.BridgeService.Common;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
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
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;
using Microsoft.SqlServer.Types;
using ConnectionProvider = IxbeDor.Insight.Common.SettingsInfo.ConnectionSetting.ConnectionProvider;
using DBProvider = IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders.DBProvider;

#pragma warning disable 1591
namespace IxbeDor.Insight.DatabaseManager
{
    /// <summary>
    /// Database connection manager.
    /// </summary>
    public class ConnectionManager
    {
        /// <summary>
        /// These keys are read from an ISettingsManager by CreateConnInfoFromAppSettings. The value
        /// under CONNECTION_STRING_KEY goes through CryptoManager.Decrypt before use, while the
        /// database name and provider name are used as read.
        /// </summary>
        public const string CONNECTION_STRING_KEY = "MasterDBConnectionString";
        public const string DB_NAME_KEY = "MasterDBName";
        public const string PROVIDER_KEY = "MasterDBProviderName";
        public static string OtherDatabase = "Others...";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConnectionManager));
        /// <summary>
        /// The sole instance, created by the static constructor. It exists so that static members
        /// can reach the instance method GetSettings, and it holds no state of its own because
        /// GetSettings reads the static Settings dictionary.
        /// </summary>
        private static readonly ConnectionManager Instance;
        //THIS FLAG using for identify importing and exporting functions
        private static bool _importExport = false;
        /// <summary>
        /// Registered settings keyed by their Name. AddConnectionSettings puts each entry here
        /// together with a matching entry in DataBaseSchemas or MultySchemaProviders.
        /// </summary>
        public static readonly Dictionary<string, BaseSqlConnectionSettings> Settings;
        /// <summary>
        /// Schemas of providers that have one fixed schema. Each is built once at registration and
        /// shared by every caller of GetSchema for that type.
        /// </summary>
        private static readonly Dictionary<string, IDataBaseSchema> DataBaseSchemas;
        /// <summary>
        /// Providers that implement IMultiSchema; they build a schema for each
        /// ConnectionInformation instead of sharing one.
        /// </summary>
        private static readonly Dictionary<string, IMultiSchema> MultySchemaProviders;
        /// <summary>
        /// Serializes the database-creation, geodata-index and admin-password methods within this
        /// process. It is not taken when the dictionaries are read.
        /// </summary>
        private static readonly object _lockObject;
        /// <summary>
        /// Global timeout, 600 until the TimeOut setter or CreateConnInfoFromAppSettings changes
        /// it. GetDBConnection applies it to ODBC connections, and GetCommandTimeout returns it
        /// when the connection information carries no timeout of its own.
        /// </summary>
        private static int _timeOut = 600;
        /// <summary>
        /// This class only stores the value and writes it to the debug log.
        /// </summary>
        private static bool _noLogging;

        /// <summary>
        /// Order matters here: the three dictionaries must exist before LoadConnectionSettings
        /// runs, because AddConnectionSettings writes into them. Instance can come first because
        /// its constructor does nothing.
        /// </summary>
        static ConnectionManager()
        {
            Instance = new ConnectionManager();
            Settings = new Dictionary<string, BaseSqlConnectionSettings>();
            DataBaseSchemas = new Dictionary<string, IDataBaseSchema>();
            MultySchemaProviders = new Dictionary<string, IMultiSchema>();
            _lockObject = new object();
            LoadConnectionSettings();
        }

        /// <summary>
        /// While this is true, InsertTableName and DeleteTableName return without touching
        /// INSIGHTTTABLES.
        /// </summary>
        public static bool ImportExport
        {
            get { return _importExport; }
            set { _importExport = value; }
        }
        /// <summary>
        /// Private, so Instance stays the only object and callers go through the static members.
        /// </summary>
        private ConnectionManager()
        {
        }

        /// <summary>
        /// Registers the built-in database types in a fixed order. AddConnectionSettings ignores a
        /// Name that is already present, so a later call with the same Name cannot replace a type
        /// registered here.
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
        /// Add settings for one database provider.
        /// </summary>
        public static void AddConnectionSettings(BaseSqlConnectionSettings settings)
        {
            // A duplicate Name is ignored silently: the first registered settings object wins and
            // no schema is rebuilt.
            if (!Settings.ContainsKey(settings.Name))
            {
                Settings.Add(settings.Name, settings);
                // Settings that are not IMultiSchema have their single schema built right away.
                // IMultiSchema settings are stored themselves, so GetSchema can ask them for a
                // schema for each connection.
                if (!(settings is IMultiSchema))
                {
                    var schema = settings.GetDataBaseSchema();
                    DataBaseSchemas.Add(settings.Name, schema);
                }
                else
                {
                    MultySchemaProviders.Add(settings.Name, (IMultiSchema)settings);
                }
            }
        }


        /// <summary>
        /// Get IDataBaseSchema for selected database
        /// </summary>
        /// <param name="information"></param>
        /// <returns></returns>
        public static IDataBaseSchema GetSchema(ConnectionInformation information)
        {
            // This lookup uses the exact key, unlike GetSettings, which ignores letter case. If a
            // type is in neither dictionary, the indexer below throws KeyNotFoundException.
            if (DataBaseSchemas.ContainsKey(information.DatabaseTypeName))
            {
                return DataBaseSchemas[information.DatabaseTypeName];
            }
            else
            {
                return MultySchemaProviders[information.DatabaseTypeName].GetDataBaseSchema(information);
            }
        }
        /// <summary>
        /// SQL commands took of more then selected minutes will automatically kill if timeout are selected
        /// </summary>
        public static int TimeOut
        {
            get
            {
                return _timeOut;
            }
            // The setter logs the new value. CreateConnInfoFromAppSettings writes the field
            // directly and does its own logging.
            set
            {
                _timeOut = value;
                _logger.Debug("TIMEOUT=" + value);
            }
        }

        /// <summary>
        /// Missing of logging mode
        /// </summary>
        public static bool NoLogging
        {
            get
            {
                return _noLogging;
            }
            set
            {
                _noLogging = value;
                _logger.Debug("NOLOGGING=" + value);
            }
        }


        /// <summary>
        /// Create DB connection but didn`t open it
        /// </summary>
        /// <param name="connectionInformation">Connection information to connect to database</param>
        /// <returns>Created instance of IDbConnection</returns>
        public static IDbConnection GetDBConnection(IConnectionProvider connectionInformation)
        {
            // The connection comes from the settings for the database type and is not opened here.
            // The caller opens it with OpenConnection or OpenConnectionAsync and must close it.
            var connection = Instance.GetSettings(connectionInformation.DatabaseTypeName).CreateConnection(connectionInformation);
            // The comparison is exact and case-sensitive, so only a provider name of exactly
            // "odbc" gets the timeout. Only OdbcConnection and WrapperDbConnection results are
            // handled; any other connection type keeps its own timeout.
            if (connectionInformation.ProviderName == "odbc")
            {
                try
                {
                    OdbcConnection odbcConnection = connection as OdbcConnection;
                    WrapperDbConnection wrapperConnection = connection as WrapperDbConnection;
                    if (odbcConnection != null)
                    {
                        // OdbcConnection.ConnectionTimeout is measured in seconds, so TimeOut is
                        // read as seconds on this path.
                        odbcConnection.ConnectionTimeout = TimeOut;
                    }
                    else if (wrapperConnection != null)
                    {
                        wrapperConnection.ConnectionTimeout = TimeOut;
                    }
                }
                catch (Exception exception)
                {
                    // A failure to set the timeout is logged and swallowed. The connection is
                    // still returned, with its default timeout.
                    _logger.Error("Can`t set timeout " + TimeOut, exception);
                }
            }

            return connection;
        }

        /// <summary>
        /// Open connection to database
        /// </summary>
        /// <param name="connection">Instance of IDbConnection for selected database</param>
        /// <param name="information">Connection information to selected database</param>
        /// <exception cref="IxbeDorDBException">If can`t open connection.</exception>
        public static void OpenConnection(IDbConnection connection, IConnectionProvider information)
        {
            // Holds the wrapped error of the latest failed attempt, so that only that error is
            // thrown after the loop.
            Exception lastException = null;
            // Example with TriesCount = 3: attempts 1 and 2 fail, and each is followed by a sleep
            // of TimeBetweenTries. If attempt 3 also fails, there is no sleep and its wrapped
            // exception is thrown. When TriesCount is 0 or less, the loop does not run and the
            // method returns without opening the connection.
            for (int i = 0; i < information.TriesCount; i++)
            {
                try
                {
                    // Only a Closed connection is opened. A connection in any other state counts
                    // as a success and is left as it is.
                    if (connection.State == ConnectionState.Closed)
                    {
                        connection.Open();
                    }

                    return;
                }
                catch (Exception e)
                {
                    _logger.WarnFormat("Try number: {0} Can`t open connection: {1}", i + 1, information);

                    string res = "Can`t open connection to database. Please contact your administrator.";
                    // The message joins the fixed user text with the provider's message. The fixed
                    // text alone is passed as a separate argument, and the original exception is
                    // kept as the inner exception.
                    lastException = new IxbeDorDBException(String.Format("{0} {1}", res, e.Message), res, e);

                    // There is no sleep after the last attempt, so the failure is reported without
                    // extra delay.
                    if (i != information.TriesCount - 1)
                    {
                        Thread.Sleep(information.TimeBetweenTries);
                    }
                }
            }

            if (lastException != null)
            {
                throw lastException;
            }
        }
        /// <summary>
        /// Open connection to database
        /// </summary>
        /// <param name="connection">Instance of IDbConnection for selected database</param>
        /// <param name="information">Connection information to selected database</param>
        /// <exception cref="IxbeDorDBException">If can`t open connection.</exception>
        public static void OpenConnectionAsync(IDbConnection connection, IConnectionProvider information, SQLExecutionContext context)
        {
            Exception lastException = null;
            for (int i = 0; i < information.TriesCount; i++)
            {
                try
                {
                    if (connection.State == ConnectionState.Closed)
                    {
                        DbConnection dbConnection;
                        // The Oracle wrapper is unwrapped because OpenAsync belongs to
                        // DbConnection. Any other connection must itself derive from DbConnection;
                        // otherwise the cast throws InvalidCastException, which the general catch
                        // treats as a failed attempt.
                        if (connection is WrappedOracleDBConnection)
                        {
                            dbConnection = (DbConnection)((WrappedOracleDBConnection)connection).Connection;
                        }
                        else
                        {
                            dbConnection = (DbConnection) connection;
                        }

                        // Blocks the current thread until the open finishes. If the token is
                        // cancelled during the wait, Wait throws OperationCanceledException. If
                        // the open task itself faults, the error arrives wrapped in
                        // AggregateException and goes to the general catch below.
                        dbConnection.OpenAsync(context.CancellationToken).Wait(context.CancellationToken);
                    }

                    return;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown at once, skipping the remaining attempts and the
                    // sleep, and it is not wrapped in IxbeDorDBException.
                    throw;
                }
                catch (Exception e)
                {
                    // Other failures follow the same retry rules as OpenConnection: one warning
                    // per attempt, a sleep between attempts, and the last wrapped error thrown
                    // after the loop.
                    _logger.WarnFormat("Try number: {0} Can`t open connection: {1}", i + 1,
                        information);

                    string res = "Can`t open connection to database. Please contact your administrator.";

                    lastException = new IxbeDorDBException(String.Format("{0} {1}", res, e.Message), res, e);

                    if (i != information.TriesCount - 1)
                    {
                        Thread.Sleep(information.TimeBetweenTries);
                    }
                }
            }

            if (lastException != null)
            {
                throw lastException;
            }
        }

        /// <summary>
        /// Searches the registered names one by one, ignoring letter case, so a name that differs
        /// only in case resolves to the same settings. An unknown name throws ArgumentException,
        /// and its message lists every registered name joined by commas.
        /// </summary>
        public BaseSqlConnectionSettings GetSettings(string info)
        {
            foreach (string key in Settings.Keys)
            {
                if (key.Equals(info, StringComparison.OrdinalIgnoreCase))
                {
                    return Settings[key];
                }
            }

            List<string> nameList = new List<string>(Settings.Keys);
            throw new ArgumentException(string.Format("Database type `{0}` not found. Known database type={1}", info,
                string.Join(", ", nameList.ToArray())));
        }

        /// <summary>
        /// Return all supported test database types
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public static DBProvider[] GetAllProviders(string databaseName)
        {
            // The argument is used as the database type name, so an unregistered name throws
            // ArgumentException from GetSettings.
            return Instance.GetSettings(databaseName).AllSupportedProviders;
        }

        /// <summary>
        /// Used for SqlParam entries that have no type. No DbType is set, so the provider infers it
        /// from the value, which still passes through the database type's ConvertValue first.
        /// </summary>
        private static void AddParameter(string name, object value, IDbCommand command, ConnectionInformation information)
        {
            var settings = Instance.GetSettings(information.DatabaseTypeName);

            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;

            parameter.Value = settings.ConvertValue(value);
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Add param to command
        /// </summary>
        /// <param name="name">Param name</param>
        /// <param name="value">Param value</param>
        /// <param name="type">Param provider type</param>
        /// <param name="command"></param>
        /// <param name="information"></param>
        public static void AddParameter(string name, object value, DbType type, IDbCommand command, ConnectionInformation information)
        {
            BaseSqlConnectionSettings settings;
            // The Oracle ODP provider gets its own parameter code. Every other provider gets a
            // generic parameter whose DbType first goes through the settings' GetCompatibleDBType,
            // so the settings decide the DbType that is actually used.
            if (information.ProviderName == DBProvider.OracleODPProvider.ShortName)
            {
                settings = Instance.GetSettings(information.DatabaseTypeName);
                ODP_DBProvider.AddParameter(name, settings.ConvertValue(value), type, command);
            }
            else
            {
                settings = Instance.GetSettings(information.DatabaseTypeName);
                DbType dbType = settings.GetCompatibleDBType(type);

                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = name;
                parameter.DbType = dbType;
                parameter.Value = settings.ConvertValue(value);
                command.Parameters.Add(parameter);
            }
        }


        public static void AddParameter(List<SqlParam> parameters, IDbCommand command, ConnectionInformation information)
        {
            // A null list is treated as empty, so nothing is added and no exception is raised.
            if (parameters == null)
            {
                parameters = new List<SqlParam>();
            }
            foreach (SqlParam parameter in parameters)
            {
                    // The provider's GetParamString formats the name, and every '?' is then
                    // stripped, so the resulting parameter name never contains a question mark.
                    string parName = DBManager.GetProvider(information).GetParamString(parameter.Name).Replace("?", "");
                    // HasType chooses between the typed overload, which maps the DbType for the
                    // database, and the private untyped one.
                    if (parameter.HasType)
                    {
                        AddParameter(parName, parameter.Value, parameter.Type, command, information);
                    }
                    else
                    {
                        AddParameter(parName, parameter.Value, command, information);
                    }
            }
        }

        /// <summary>
        /// Create ConnectionInformation from application settings in app.config file.
        /// </summary>
        /// <returns>Created instance of ConnectionInformation</returns>
        public static ConnectionInformation CreateConnInfoFromAppSettings()
        {
            // Reads from the application's configuration file through
            // FileConfigurationSettingsManager.
            return CreateConnInfoFromAppSettings(new FileConfigurationSettingsManager());
        }

        /// <summary>
        /// Create ConnectionInformation from ISettingsManager storage.
        /// </summary>
        /// <returns>Created instance of ConnectionInformation</returns>
        public static ConnectionInformation CreateConnInfoFromAppSettings(ISettingsManager settings)
        {
            // Only the connection string is stored encrypted; the database name and provider name
            // are plain settings.
            string connectionString = CryptoManager.Decrypt(settings.GetSetting(CONNECTION_STRING_KEY));
            string dbName = settings.GetSetting(DB_NAME_KEY);
            string providerName = settings.GetSetting(PROVIDER_KEY);
            try
            {
                // A missing TimeOut setting becomes 300. A value that does not parse as Int32
                // throws into the catch, which keeps the previous _timeOut. The field is written
                // directly, so the new value becomes the global TimeOut for every later
                // connection.
                _timeOut = Int32.Parse(settings.GetSetting("TimeOut") ?? "300");
                _logger.Debug("TIMEOUT=" + _timeOut);
            }
            catch (Exception e)
            {
                _logger.Warn("Cannot read time out, default value " + _timeOut, e);
            }

            return new ConnectionInformation(dbName, providerName, connectionString);
        }

        /// <summary>
        /// Safe to rerun: each index is created only when its table exists and the index does not
        /// yet exist, so the method works on databases that lack some geodata tables. Every check
        /// and every create runs in the caller's transaction, under the shared lock.
        /// </summary>
        public static void ExecuteGeoLocationScripts(ConnectionInformation information, IDbTransaction transaction)
        {
            lock (_lockObject)
            {
                // Five indexes, one per geodata table. All but the cities index start with X1, Y1,
                // X2 and Y2, while the cities index uses Latitude and Longitude.
                SqlCreateIndex[] list = new[]
                    {
                        new SqlCreateIndex("IDX_GEODATA_COUNTRIES_VIEWPORT", "GEODATA_COUNTRIES",
                            new[] {"X1", "Y1", "X2", "Y2"}),
                        new SqlCreateIndex("IDX_GEODATA_STATES_VIEWPORT", "GEODATA_STATES",
                            new[] {"X1", "Y1", "X2", "Y2", "CountryCode"}),
                        new SqlCreateIndex("IDX_GEODATA_COUNTIES_VIEWPORT", "GEODATA_COUNTIES",
                            new[] {"X1", "Y1", "X2", "Y2", "StateId", "CountryCode"}),
                        new SqlCreateIndex("IDX_GEODATA_ZIPCODES_VIEWPORT", "GEODATA_ZIPCODES",
                            new[] {"X1", "Y1", "X2", "Y2", "CountyId", "StateId", "CountryCode"}),
                        new SqlCreateIndex("IDX_GEODATA_CITIES_VIEWPORT", "GEODATA_CITIES",
                            new[] {"Latitude", "Longitude"}),
                    };

                foreach (SqlCreateIndex item in list)
                {
                    if (IsTableExist(information, item.Table.Name, transaction))
                    {
                        if (!IsIndexExists(information, item.Table.Name, item.IndexName, transaction))
                        {
                            SQLQueryExecutor.ExecuteNonQuery(information, item, transaction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The script for the database type runs first. Then the predefined table names are written
        /// to INSIGHTTTABLES without a transaction. deploy is !isMeta, so isMeta true registers the
        /// repository names and false registers the deploy names.
        /// </summary>
        public static void CreateDBFromScript(ConnectionInformation information, string dbName, bool createDatabase, bool isMeta)
        {
            lock (_lockObject)
            {
                Instance.GetSettings(information.DatabaseTypeName).CreateDBFromScript(dbName, createDatabase, information, isMeta);
                InsertStandartTable(information, null, !isMeta);
            }
        }

        /// <summary>
        /// Unlike CreateDBFromScript, this writes no names into INSIGHTTTABLES.
        /// </summary>
        public static void CreateInsightDBFromScript(ConnectionInformation information, string dbName, bool createDatabase)
        {
            lock (_lockObject)
            {
                Instance.GetSettings(information.DatabaseTypeName).CreateInsightDBFromScript(dbName, createDatabase, information);
            }
        }

        /// <summary>
        /// Runs under the shared lock, like the other creation methods, and writes no names into
        /// INSIGHTTTABLES.
        /// </summary>
        public static void CreateMultiTenantDBFromScript(ConnectionInformation information, string dbName, bool createDatabase)
        {
            lock (_lockObject)
            {
                Instance.GetSettings(information.DatabaseTypeName).CreateMultiTenantDBFromScript(dbName, createDatabase, information);
            }
        }

        /// <summary>
        /// The stored AdminPassword value is compared with the encrypted old password only when
        /// both oldPassword and the stored value are non-empty; otherwise the new password is
        /// written without a check. A mismatch throws a plain Exception before anything is written.
        /// </summary>
        public static string ChangeTenantAdminPasswordInDB(ConnectionInformation information, string password, string tenantAdminID, string oldPassword = null)
        {
            lock (_lockObject)
            {
                string property = "AdminPassword";

                // The new password is stored only in encrypted form.
                string encPassword = CryptoManager.Crypt(password);
                string propertyValue = PropertyManager.GetProperty(property, information);

                string currentPassword = CryptoManager.Crypt(oldPassword);
                if (!String.IsNullOrEmpty(oldPassword) && !String.IsNullOrEmpty(propertyValue) && (currentPassword != propertyValue))
                {
                    throw new Exception("Old password wrong");
                }

                PropertyManager.SetProperty("AdminPassword", encPassword, information, null);
                // Records the change time with DateTime.Now, the local time of this machine.
                PropertyManager.SetDateTimeProperty("AdminPasswordLastChangeTime", DateTime.Now, information);

                // Returns the encrypted form of oldPassword, not the new password.
                return currentPassword;
            }
        }

        public static string TryGetDatabaseName(ConnectionInformation information)
        {
            return Instance.GetSettings(information.DatabaseTypeName).TryGetDatabaseName(information);
        }

        /// <summary>
        /// Get database name from information
        /// </summary>
        /// <param name="information">Connection information</param>
        /// <returns>Database name</returns>
        public static string GetDatabaseName(ConnectionInformation information)
        {
            return Instance.GetSettings(information.DatabaseTypeName).GetDatabaseName(information);
        }

        /// <summary>
        /// Check if table exist in database
        /// </summary>
        /// <param name="storage">Connection information</param>
        /// <param name="s">Table name to check</param>
        /// <returns>true - if exist</returns>
        public static bool IsTableExist(ConnectionInformation storage, String s)
        {
            // Delegates with no connection and no transaction.
            return IsTableExist(storage, s, null, null);
        }

        /// <summary>
        /// Check if table exist in database
        /// </summary>
        /// <param name="storage">Connection information</param>
        /// <param name="s">Table name to check</param>
        /// <param name="transaction"></param>
        /// <returns>true - if exist</returns>
        public static bool IsTableExist(ConnectionInformation storage, String s, IDbTransaction transaction)
        {
            return IsTableExist(storage, s, null, transaction);
        }

        /// <summary>
        /// Check if table exist in database
        /// </summary>
        /// <param name="storage">Connection information</param>
        /// <param name="s">Table name to check</param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns>true - if exist</returns>
        public static bool IsTableExist(ConnectionInformation storage, String s, IDbConnection connection, IDbTransaction transaction = null)
        {
            // The settings build a database-specific query. A null or empty query gives false
            // without any round trip to the database.
            string query = Instance.GetSettings(storage.DatabaseTypeName).IsTableExist(s, storage);
            if (String.IsNullOrEmpty(query))
            {
                return false;
            }
            // The scalar is converted to Int32, and the table counts as present when the result is
            // greater than zero: 1 gives true, 0 gives false.
            return Convert.ToInt32(SQLQueryExecutor.ExecuteScalar(new SQLExecutionContext(storage, query, connection, transaction, new List<SqlParam>()), false)) > 0;
        }

        /// <summary>
        /// The check is entirely database-specific. ExecuteGeoLocationScripts relies on it to avoid
        /// creating an index twice.
        /// </summary>
        public static bool IsIndexExists(ConnectionInformation information, string tableName, string indexname, IDbTransaction transaction = null)
        {
            return Instance.GetSettings(information.DatabaseTypeName).IsIndexExist(information, tableName, indexname, transaction);
        }

        public static bool ColumnExists(ConnectionInformation information, string tableName, string columnName, IDbTransaction transaction = null)
        {
            return Instance.GetSettings(information.DatabaseTypeName).ColumnExists(information, tableName, columnName, transaction);
        }

        /// <summary>
        /// SwitchIndex calls this once per batch of tables, unless the caller passes in a
        /// collection fetched earlier.
        /// </summary>
        public static IndexCollection GetAllIndexName(ConnectionInformation information, IDbTransaction transaction = null)
        {
            return Instance.GetSettings(information.DatabaseTypeName).GetAllIndexName(information, transaction);
        }

        /// <summary>
        /// The settings for the type carry out the backup and restore; path is handed over
        /// unchanged.
        /// </summary>
        public static void BackupDatabase(ConnectionInformation information, string path)
        {
            Instance.GetSettings(information.DatabaseTypeName).BackupDatabase(information, path);
        }

        public static void RestoreDatabase(ConnectionInformation information, string path)
        {
            Instance.GetSettings(information.DatabaseTypeName).RestoreDatabase(information, path);
        }

        /// <summary>
        /// Note the argument order: the text comes first here, but the settings method takes the
        /// connection first.
        /// </summary>
        public static void CreateDataBase(string text, ConnectionInformation connection)
        {
            Instance.GetSettings(connection.DatabaseTypeName).CreateDataBase(connection, text);
        }

        public static void CreateEmptyDatabase(ConnectionInformation connection, string dbName)
        {
           Instance.GetSettings(connection.DatabaseTypeName).CreateEmptyDatabase(connection, dbName);
        }

        /// <summary>
        /// As with CreateDataBase, the text and connection arguments swap places on the way to the
        /// settings.
        /// </summary>
        public static void DropDatabase(string text, ConnectionInformation connection)
        {
            Instance.GetSettings(connection.DatabaseTypeName).DropDatabase(connection, text);
        }

        /// <summary>
        /// dbName is the second argument here but the first in the settings call.
        /// </summary>
        public static void DropAllTables(ConnectionInformation connection, string dbName)
        {
            Instance.GetSettings(connection.DatabaseTypeName).DropAllTables(dbName, connection);
        }

        public static DBProvider GetProvider(ConnectionInformation information)
        {
            return Instance.GetSettings(information.DatabaseTypeName).GetProvider(information);
        }

        public static string GetMasterConnectionString(ConnectionInformation information)
        {
            // Same as CreateConnectionString with an empty new database name.
            return GetProvider(information).CreateConnectionString(information, "");
        }

        public static string CreateConnectionString(ConnectionInformation information, string newDbName)
        {
            return GetProvider(information).CreateConnectionString(information, newDbName);
        }

        public static string GetDatabaseConnectionString(ConnectionInformation information, string dbName)
        {
            return GetProvider(information).GetDatabaseConnectionString(information, dbName);
        }

        public static List<SqlParam> FilterParameters(ConnectionInformation information, List<SqlParam> list)
        {
            return GetProvider(information).FilterParameters(list);
        }

        public static IConnectionStringRepresentation GetConnectionStringEditorControl(ConnectionInformation information)
        {
            return GetProvider(information).GetConnectionStringEditorControl();
        }

        public static Dictionary<string, string> ParseConnectionString(ConnectionInformation information)
        {
            // Two steps: generic key/value parsing by the overload below, then the provider's own
            // changes to that dictionary.
            Dictionary<string, string> dictionary = ParseConnectionString(information.ConnectionString);

            return GetProvider(information).ParseConnectionstring(dictionary);
        }

        public static Dictionary<string, string> ParseConnectionString(string conectionString)
        {
            DbConnectionStringBuilder sb = new DbConnectionStringBuilder();
            sb.ConnectionString = conectionString;
            // Keys are compared case-insensitively with the invariant culture. Each key appears
            // once, because DbConnectionStringBuilder holds each key only once.
            Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (string key in sb.Keys)
            {
                // The concatenation turns a null value into an empty string.
                string value = "" + sb[key];
                // A value that contains ';' is wrapped in single quotes so that it survives being
                // written back into a connection string: a;b is stored as 'a;b'.
                if (value.Contains(";"))
                {
                    value = string.Format("'{0}'", value);
                }

                dictionary.Add(key, value);
            }
            return dictionary;
        }

        public static bool IsDatabaseExists(ConnectionInformation information)
        {
            var settings = Instance.GetSettings(information.DatabaseTypeName);
            // Takes the database name from the connection information and passes true as the third
            // argument. The overload below lets the caller name the database and uses the
            // settings' default for that argument.
            return settings.IsDatabaseExists(information, GetDatabaseName(information), true);
        }

        public static bool IsDatabaseExists(ConnectionInformation information, string databaseName)
        {
            return Instance.GetSettings(information.DatabaseTypeName).IsDatabaseExists(information, databaseName);
        }

        /// <summary>
        /// Reads the LogingToDatabase flag, which defaults to false, and builds the connection from
        /// the same settings. Any failure, including in decryption or settings parsing, is logged
        /// as a warning and not thrown.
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
                _logger.Warn("Cann`t init Database logger.", exception);
            }
        }

        public static void InitDatabaseLogger(ConnectionInformation connectionInformation, string applicationName, bool logingToDatabase)
        {
            try
            {
                if (logingToDatabase)
                {
                    // Only the first log4net repository is inspected. Each IxbedorAdoNetAppender
                    // in it is pointed at the given connection and application name, and other
                    // appenders are left alone.
                    var appenders = LogManager.GetAllRepositories()[0].GetAppenders();
                    foreach (var appender in appenders)
                    {
                        var dbAppender = appender as IxbedorAdoNetAppender;
                        if (dbAppender != null)
                        {
                            dbAppender.SetConnection(connectionInformation, applicationName);
                        }
                    }
                }
                else
                {
                    _logger.Debug("Log to database disabled.");
                }
            }
            catch (Exception exception)
            {
                _logger.Warn("Cann`t init Database logger.", exception);
            }
        }

        public static void InsertTableName(IEnumerable<string> tableNames, ConnectionInformation information, IDbTransaction transaction = null)
        {
            // Skipped entirely while ImportExport is true. Null and empty names are dropped, and
            // when no names remain, no statement is executed.
            if (!ImportExport)
            {
                //queries
                var queries = tableNames
                    .Where(item => !string.IsNullOrEmpty(item))
                    .Select(item => new SqlSelect(null, new SqlConstant(item))).ToList();

                //union select
                if (queries.Any())
                {
                    // The constant selects, one per remaining name, are joined into one union; for
                    // example, names A, empty and B give two selects.
                    SqlUnion query = new SqlUnion(queries);
                    // The union's output column is reached through the first select's column,
                    // since a union takes its column from its first branch.
                    SqlReference existF = new SqlReference(queries[0].Columns[0], query);

                    SqlTable existsTables = new SqlTable("INSIGHTTTABLES");
                    // The correlated subquery compares INSIGHTTTABLES.NAME with that union column.
                    // SqlExists is built with the flag true, and its result filters which union
                    // rows reach the insert.
                    SqlColumn nameColumn = new SqlColumn(existsTables, "NAME", DbType.Object, true);
                    //select existfromUnion 
                    SqlExists existingDatabases = new SqlExists(new SqlSelect(existsTables, new[] { nameColumn }, null, null,
                        new ISqlOperand[] { nameColumn, SqlOperator.Equal, existF }, null, null), true);

                    //union for insertnew elements
                    var newRecords = query;
                    // The outer select reads the union and keeps rows according to the SqlExists
                    // test. The insert writes those rows into NAME within the caller's
                    // transaction.
                    SqlSelect mainQuery = new SqlSelect(newRecords, new[] { existF }, null, null, new[] { existingDatabases }, null, null);
                    SqlInsert inserData = new SqlInsert("INSIGHTTTABLES", mainQuery, new[] { "NAME" });
                    SQLQueryExecutor.ExecuteNonQuery(information, inserData, transaction);
                }
            }
        }

        public static void DeleteTableName(IEnumerable<string> tableNames, ConnectionInformation information, IDbTransaction transaction = null)
        {
            if (!ImportExport)
            {
                // Skipped while ImportExport is true. Rows are matched on the names exactly as
                // passed, using a single IN list over NAME, and the delete runs in the caller's
                // transaction.
                SqlTable table = new SqlTable("INSIGHTTTABLES");
                var constants = tableNames.Select(item => new { name = item, newName = DBManager.ConvertTableName(information, item) })
                    .Select(c => new SqlConstant(c.name)); 
                
                ISqlOperand[] operands = SqlOperator.GetIn(new SqlColumn(table, "NAME", DbType.Object, true), new SqlList(constants), false);
                SqlDelete query = new SqlDelete(table, operands);
                SQLQueryExecutor.ExecuteNonQuery(information, query, transaction);
            }
        }

        public static void InsertStandartTable(ConnectionInformation information, IDbTransaction transaction, bool deploy)
        {
            string[] tables;

            // deploy selects the deploy table list, otherwise the repository list.
            // CreateDBFromScript passes !isMeta here.
            if (deploy)
            {
                tables = StorageSchemaDefinition.Predefined_Deploy_TableNames;
            }
            else
            {
                tables = StorageSchemaDefinition.Predefined_Repository_TableNames;
            }

            InsertTableName(tables, information, transaction);
        }

        public static void CreateInsightTableNameTable(ConnectionInformation information, IDbTransaction transaction)
        {
            // INSIGHTTTABLES holds a single NAME column. InsertTableName and DeleteTableName query
            // this table, so it must exist before they run; the existence check makes repeated
            // calls harmless.
            if (!IsTableExist(information, "INSIGHTTTABLES", transaction))
            {
                SqlCreateTable query = new SqlCreateTable("INSIGHTTTABLES", false);
                query.Columns.Add(new SqlColumn(query.Table, "NAME", DbType.String, true));
                SQLQueryExecutor.ExecuteNonQuery(information, query, transaction);
            }
        }

        public static bool IsParameterContainsInCommand(IDbCommand command, IDbDataParameter parameter, ConnectionInformation information)
        {
            return GetProvider(information).IsParameterContainsInCommand(command, parameter);
        }

        /// <summary>
        /// Use IndexOn/IndexOff Methods for tyning of performance
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="information"></param>
        /// <param name="tableName"></param>
        /// <param name="isActiveState">True - for IndexOn</param>
        /// <param name="rebuild"></param>
        public static void SwitchIndex(ConnectionInformation information, IDbConnection connection, string tableName, bool isActiveState, bool rebuild, Action<string, Exception> onException = null, IndexCollection allIndexName = null)
        {
            // Wraps the single name in a one-element array and uses the batch overload.
            SwitchIndex(information, connection, new[] { tableName }, isActiveState, rebuild, onException, allIndexName);
        }

        /// <summary>
        /// Use IndexOn/IndexOff Methods for tyning of performance
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="information"></param>
        /// <param name="tableName"></param>
        /// <param name="isActiveState">True - for IndexOn</param>
        /// <param name="rebuild"></param>
        public static void SwitchIndex(ConnectionInformation information, IDbConnection connection, IEnumerable<string> tableName, bool isActiveState, bool rebuild, Action<string, Exception> onException = null, IndexCollection allIndexName = null)
        {
            // Both arguments are checked before any database work, so a null fails fast with
            // ArgumentNullException.
            if (tableName == null)
            {
                throw new ArgumentNullException("tableName");
            }

            if (information == null)
            {
                throw new ArgumentNullException("information");
            }

            // Fetches every index once for the whole batch unless the caller supplied the
            // collection, so several calls can share one fetch.
            var indexCollection =  allIndexName ?? GetAllIndexName(information);

            foreach (var name in tableName)
            {
                List<IndexItem> indexesForTable = indexCollection.GetIndexesForTable(name);

                List<string> indexNames = new List<string>();

                foreach (var item in indexesForTable)
                {
                    // Clustered indexes are never switched; only the others are passed on. For
                    // example, a table with a clustered primary key and two other indexes has two
                    // names switched.
                    if (!item.Clustered)
                    {
                        indexNames.Add(item.Name);
                    }
                } 
                
                try
                {
                    // true enables the indexes and then rebuilds them if rebuild is set. false
                    // disables them, and rebuild is ignored.
                    if (isActiveState)
                    {
                        IndexOn(indexNames, name, information, connection);
                        
                        if (rebuild)
                        {
                            RebuildIndex(name, indexNames, information, connection);
                        }
                    }
                    else
                    {
                        IndexOff(indexNames, name, information, connection);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are handled per table, and the loop goes on with the next table. When
                    // onException is null, the error is dropped.
                    if (onException != null)
                    {
                        onException(string.Format("Can`t disable index for table \"{0}\"", name), ex);
                    }
                }
            }
        }


        /// <summary>
        /// Enable index.
        /// Tuning performance operation happens when there are many rows in index table.  
        /// </summary>
        public static void IndexOn(IEnumerable<string> indexName, string tableName, ConnectionInformation information, IDbConnection connection, IDbTransaction transaction = null)
        {
            // The settings implement this for each database. SwitchIndex calls it without a
            // transaction.
            Instance.GetSettings(information.DatabaseTypeName).IndexOn(indexName, tableName, connection, information, transaction);
        }

        /// <summary>
        /// Disable index.
        /// Tuning performance operation happens when there are many rows in index table.  
        /// </summary>
        public static void IndexOff(IEnumerable<string> indexName, string tableName, ConnectionInformation information, IDbConnection connection, IDbTransaction transaction = null)
        {
            Instance.GetSettings(information.DatabaseTypeName).IndexOff(indexName, tableName, connection, information, transaction);
        }

        public static void RebuildIndex(string tableName, IEnumerable<string> indexNames, ConnectionInformation information, IDbConnection connection)
        {
            Instance.GetSettings(information.DatabaseTypeName).RebuildIndex(tableName, indexNames, connection, information);
        }

        public static object ConvertToSQLValue(object value, ConnectionInformation information)
        {
            // Converts a value for SQL text, separately from the ConvertValue used for parameter
            // values above.
            return Instance.GetSettings(information.DatabaseTypeName).ConvertToSQLValue(value);
        }

        /// <summary>
        /// Add db owner name to table name if scheme is acceptable
        /// </summary>
        /// <param name="name"></param>
        /// <param name="information"></param>
        /// <returns>returned owner dot table name</returns>
        public static string AddSchemaNameToTableName(string name, ConnectionInformation information)
        {
            return Instance.GetSettings(information.DatabaseTypeName).AddSchemaNameToTableName(name, information);
        }

        /// <summary>
        /// Return database size in bytes or 0 if can`t return.
        /// </summary>
        public static long GetDatabaseSize(ConnectionInformation information)
        {
            IDbConnection connection = null;
            
            // Stays 0 unless a query yields a value.
            long result = 0;

            try
            {
                connection = GetDBConnection(information);
                // Failures to create or open the connection are not caught here. They reach the
                // caller after the finally block closes any connection that was created.
                OpenConnection(connection, information);
                // The settings may supply several size queries, which are tried in order.
                string[] queries = Instance.GetSettings(information.DatabaseTypeName).GetDatabaseSizeQuery(information);

                foreach (var query in queries)
                {
                    try
                    {
                        // A failing query, or a result that cannot convert to Int64, is ignored;
                        // result keeps its previous value and the next query is tried.
                        result = Convert.ToInt64(SQLQueryExecutor.DirectExecuteScalar(new SQLExecutionContext(information, query, connection)));
                    }
                    catch (Exception)
                    {
                    }

                    // The first positive size wins. For example, if the first query fails and the
                    // second returns 1048576, that value is returned and later queries are
                    // skipped.
                    if (result > 0)
                    {
                        break;
                    }
                }
                
            }
            finally
            {
                // Closes the connection whenever one was created, including when opening it
                // failed.
                if (connection != null)
                {
                    connection.Close();
                }
            }

            return result;
        }

        public static bool IsDeadLockException(Exception exception, ConnectionInformation information)
        {
            // Each database type decides by its own rules whether the exception counts as a
            // deadlock.
            return Instance.GetSettings(information.DatabaseTypeName).IsDeadLockException(exception, information);
        }

        public static DbType GetCompatibleDBType(DbType type, ConnectionInformation information)
        {
            return Instance.GetSettings(information.DatabaseTypeName).GetCompatibleDBType(type);
        }

        public static string QuoteParam(string param, ConnectionInformation information)
        {
            return Instance.GetSettings(information.DatabaseTypeName).QuoteParam(param);
        }

        public static string GetOwnerFromConnection(ConnectionInformation info)
        {
            string owner = null;

            // For Oracle, the owner is the upper-cased User value of the parsed connection string.
            // For MySQL, it is the Database value. Any other type gives null.
            if (info.DatabaseType == EDatabaseType.Oracle)
            {
                owner = DBManager.ParseConnectionString(info)["User"].ToUpper();
            }

            if (info.DatabaseType == EDatabaseType.MySql)
            {
                owner = DBManager.ParseConnectionString(info)["Database"];
            }

            return owner;
        }

        public static int GetCommandTimeout(ConnectionInformation connectionInfo)
        {
            // A timeout carried by ExtendedConnectionInformation overrides the global TimeOut: an
            // extended info with TimeOut 30 gives 30 even when the global value is 600.
            ExtendedConnectionInformation extended = connectionInfo as ExtendedConnectionInformation;
            if (extended != null)
            {
                return extended.TimeOut;
            }
            else
            {
                return TimeOut;
            }
        }

        public static int GetMaxStringLength(ConnectionInformation dataConnection)
        {
            // Oracle gives 2000, SQL Server gives 4000, and every other type gives Int32.MaxValue.
            switch (dataConnection.DatabaseType)
            {
                case EDatabaseType.Oracle:
                    return 2000;
                case EDatabaseType.SqlServer:
                    return 4000;
                default:
                    return Int32.MaxValue;
            }
        }
    }
}
