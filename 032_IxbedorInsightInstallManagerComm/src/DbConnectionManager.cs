/*
 * Builds database connection strings for MS SQL, MySQL and Oracle from the settings in the
 * InstallationModel singleton. It also tests whether a connection can be opened and reads the user
 * and database names back out of a connection string. GetConnectionInformation and
 * GetMasterConnectionInformation pick a per-server builder from the model's ConnectionType; the
 * master variants address only the server, while the others also append the auth database name.
 * The parsers depend on the exact key spellings and trailing semicolons the builders write, so
 * builders and parsers must change together. Model.DBSetting must hold the settings type that
 * matches ConnectionType, because each case casts it with as.
 */
using System;
using System.Data;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using Ixbedor.Insight.InstallManager.Model;
using SQLSettings = Ixbedor.Insight.InstallManager.Model.SQLSettings;
using IxbeDor.Insight.Storage.Repository;
using log4net;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class DbConnectionManager
    {
        private static readonly InstallationModel Model = InstallationModel.Instance;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DbConnectionManager));

        #region checkConnection
        /// <summary>
        /// Opens and disposes a connection only as a probe. Any exception, such as an unreachable
        /// server, rejected credentials or a missing database, is logged at Debug level and
        /// reported as false.
        /// </summary>
        public static bool CheckDbExist(ConnectionInformation connInfo)
        {
            var result = false;
            try
            {
                Logger.Debug(string.Format("Connecting existed Database {0}", connInfo));

                using (IDbConnection connect = ConnectionManager.GetDBConnection(connInfo))
                {
                    connect.Open();
                }

                result = true;
                Logger.Debug("Connection to the existed Database is completed sucessfully.");
            }
            catch (Exception ex)
            {
                Logger.Debug("Database isn't exist.", ex);
            }
            return result;
        }

        /// <summary>
        /// Returns null when the probe connection fails and also when the storage constructor
        /// throws, so callers must treat null as no usable database.
        /// </summary>
        public static InsightDirectDocumentStorage GetInsightStorage(ConnectionInformation connectionInformation)
        {

            if (CheckDbExist(connectionInformation))
            {
                try
                {
                    return new InsightDirectDocumentStorage(connectionInformation);
                }
                catch (Exception ex)
                {
                    Logger.Debug("DatabaseInformation isn't exist.", ex);
                }

            }
            return null;
        }


        #endregion

        /// <summary>
        /// A server type that none of the cases handle yields an empty string. Each parser below
        /// ends a value at the next semicolon, and every builder in this class closes each
        /// key/value pair with one.
        /// </summary>
        public static string GetUserName(ConnectionInformation connection, SQLTypeEnum.SQLServerTypes serverType)
        {
            string strUserName = string.Empty;

            switch (serverType)
            {
                case SQLTypeEnum.SQLServerTypes.MSSQL:
                    strUserName = GetMsSQLUserName(connection);
                    break;
                case SQLTypeEnum.SQLServerTypes.MySQL:
                    strUserName = GetMySQLUserName(connection);
                    break;
                case SQLTypeEnum.SQLServerTypes.Oracle:
                    strUserName = GetOracleUserName(connection);
                    break;
            }
            return strUserName;
        }

        /// <summary>
        /// Matching "Id=" finds the value of the "User Id=" key written for SQL authentication. For
        /// example, "Data Source=srv;User Id=sa;Password=p;" yields "sa". A string built for
        /// integrated security has no such key, so the result is empty.
        /// </summary>
        private static string GetMsSQLUserName(ConnectionInformation connection)
        {
            var connectionString = connection.ConnectionString;

            var index = connectionString.IndexOf("Id=", StringComparison.Ordinal);
            if (index == -1)
            {
                return string.Empty;
            }
            var userName = connectionString.Substring(index + 3);
            userName = userName.Substring(0, userName.IndexOf(";", StringComparison.Ordinal));

            return userName;
        }

        private static string GetMySQLUserName(ConnectionInformation connection)
        {
            var connectionString = connection.ConnectionString;

            // Reads the value after the case-sensitive "Uid=" key written by
            // GetMasterMySQLConnectionInformation. For example, "Server=h;Uid=root;Pwd=p;" yields
            // "root".
            var userName = connectionString.Substring(connectionString.IndexOf("Uid=", StringComparison.Ordinal) + 4);
            userName = userName.Substring(0, userName.IndexOf(";", StringComparison.Ordinal));

            return userName;
        }

        private static string GetOracleUserName(ConnectionInformation connection)
        {
            var connectionString = connection.ConnectionString;

            // keyLength is the length of the key searched for, so index + keyLength points at the
            // first character of the value. "User Id=" (8 characters) comes from the default and
            // OleDb formats. The case-insensitive "Uid=" (4 characters) fallback covers both
            // "Uid=" from the Odbc format and "UID=" from the Dsn format.
            var keyLength = 8;
            var index = connectionString.IndexOf("User Id=", StringComparison.Ordinal);
            if (index == -1)
            {
                keyLength = 4;
                index = connectionString.IndexOf("Uid=", StringComparison.OrdinalIgnoreCase);
            }
            var userName = connectionString.Substring(index + keyLength);
            userName = userName.Substring(0, userName.IndexOf(";", StringComparison.Ordinal));

            return userName;
        }

        public static string GetDatabaseName(ConnectionInformation connection, SQLTypeEnum.SQLServerTypes serverType)
        {
            string strDatabaseName = string.Empty;

            switch (serverType)
            {
                case SQLTypeEnum.SQLServerTypes.MSSQL:
                    strDatabaseName = GetMsSQLDatabaseName(connection);
                    break;
                case SQLTypeEnum.SQLServerTypes.MySQL:
                    strDatabaseName = GetMySQLDatabaseName(connection);
                    break;
                case SQLTypeEnum.SQLServerTypes.Oracle:
                    strDatabaseName = GetOracleDatabaseName(connection);
                    break;
            }
            return strDatabaseName;
        }

        private static string GetMsSQLDatabaseName(ConnectionInformation connection)
        {
            var connectionString = connection.ConnectionString;

            // 16 is the length of "Initial Catalog=", the key that GetMsSQLConnectionInformation
            // appends.
            var dataBaseName = connectionString.Substring(connectionString.IndexOf("Initial Catalog=", StringComparison.Ordinal) + 16);
            dataBaseName = dataBaseName.Substring(0, dataBaseName.IndexOf(";", StringComparison.Ordinal));

            return dataBaseName;
        }

        private static string GetMySQLDatabaseName(ConnectionInformation connection)
        {
            var connectionString = connection.ConnectionString;

            // 9 is the length of "Database=", the key that GetMySQLConnectionInformation appends.
            var dataBaseName = connectionString.Substring(connectionString.IndexOf("Database=", StringComparison.Ordinal) + 9);
            dataBaseName = dataBaseName.Substring(0, dataBaseName.IndexOf(";", StringComparison.Ordinal));

            return dataBaseName;
        }

        private static string GetOracleDatabaseName(ConnectionInformation connection)
        {
            var connectionString = connection.ConnectionString;

            // Tries keys in the order of the Oracle formats: "Data Source=" (12) for the default
            // and OleDb strings, "Server=" (7) for Odbc, and "DSN=" (4) for Dsn. For
            // "Driver={Microsoft ODBC for Oracle};Server=orcl;Uid=u;Pwd=p;" the first search fails
            // and the second yields "orcl", the TNS name.
            var keyLength = 12;
            var index = connectionString.IndexOf("Data Source=", StringComparison.Ordinal);
            if (index == -1)
            {
                keyLength = 7;
                index = connectionString.IndexOf("Server=", StringComparison.Ordinal);
            }
            if (index == -1)
            {
                keyLength = 4;
                index = connectionString.IndexOf("DSN=", StringComparison.Ordinal);
            }
            var dataBaseName = connectionString.Substring(index + keyLength);
            dataBaseName = dataBaseName.Substring(0, dataBaseName.IndexOf(";", StringComparison.Ordinal));

            return dataBaseName;
        }

        /// <summary>
        /// Gives the server-level connection: for MS SQL and MySQL no database name is appended,
        /// while Oracle gets the same string as GetConnectionInformation. A server type no case
        /// handles returns the default-constructed ConnectionInformation.
        /// </summary>
        public static ConnectionInformation GetMasterConnectionInformation(bool preservePass = false)
        {
            ConnectionInformation connectionInformation = new ConnectionInformation();

            InstallationModel model = InstallationModel.Instance;
            SQLTypeEnum.SQLServerTypes dbServerType = model.ConnectionType;
            SQLTypeEnum.SQLProviderTypes dbServerProviderType = model.ProviderType;
            switch (dbServerType)
            {
                case SQLTypeEnum.SQLServerTypes.MSSQL:
                    var mssqlSettings = model.DBSetting as SQLSettings.InsightMsSQLSettings;
                    connectionInformation = GetMasterMsSQLConnectionInformation(mssqlSettings, preservePass);
                    break;
                case SQLTypeEnum.SQLServerTypes.MySQL:
                    var mysqlSettings = model.DBSetting as SQLSettings.InsightMySQLSettings;
                    connectionInformation = GetMasterMySQLConnectionInformation(mysqlSettings, preservePass);
                    break;
                case SQLTypeEnum.SQLServerTypes.Oracle:
                    var oracleSettings = model.DBSetting as SQLSettings.InsightOracleSettings;
                    connectionInformation = GetOracleConnectionInformation(oracleSettings, dbServerProviderType);
                    break;
            }
            return connectionInformation;
        }

        /// <summary>
        /// Uses the same dispatch as GetMasterConnectionInformation, but the MS SQL and MySQL
        /// strings also name settings.AuthDBName. With preservePass false, a password held in the
        /// stored auth connection first overwrites settings.Password.
        /// </summary>
        public static ConnectionInformation GetConnectionInformation(bool preservePass = false)
        {
            ConnectionInformation connectionInformation = new ConnectionInformation();

            InstallationModel model = InstallationModel.Instance;
            SQLTypeEnum.SQLServerTypes dbServerType = model.ConnectionType;
            SQLTypeEnum.SQLProviderTypes dbServerProviderType = model.ProviderType;
            switch (dbServerType)
            {
                case SQLTypeEnum.SQLServerTypes.MSSQL:
                    var mssqlSettings = model.DBSetting as SQLSettings.InsightMsSQLSettings;
                    connectionInformation = GetMsSQLConnectionInformation(mssqlSettings, preservePass);
                    break;
                case SQLTypeEnum.SQLServerTypes.MySQL:
                    var mysqlSettings = model.DBSetting as SQLSettings.InsightMySQLSettings;
                    connectionInformation = GetMySQLConnectionInformation(mysqlSettings, preservePass);
                    break;
                case SQLTypeEnum.SQLServerTypes.Oracle:
                    var oracleSettings = model.DBSetting as SQLSettings.InsightOracleSettings;
                    connectionInformation = GetOracleConnectionInformation(oracleSettings, dbServerProviderType);
                    break;
            }
            return connectionInformation;
        }

        private static ConnectionInformation GetMasterMsSQLConnectionInformation(SQLSettings.InsightMsSQLSettings settings, bool preservePass)
        {
            // Unless preservePass is set, copies the password found in the stored auth connection
            // string into settings.Password. It takes the text after "Password=" up to the next
            // semicolon. The string built below takes its password from settings.InitialPassword.
            if (Model.DBSetting.AuthConnectionInfo != null && !preservePass)
            {
                string currentConnection = Model.DBSetting.AuthConnectionInfo.ConnectionInformation.ConnectionString;
                if (!string.IsNullOrEmpty(currentConnection))
                {
                    var storedPassword = currentConnection.Substring(currentConnection.IndexOf("Password=", StringComparison.Ordinal) + 9);
                    storedPassword = storedPassword.Substring(0, storedPassword.IndexOf(";", StringComparison.Ordinal));
                    settings.Password = storedPassword;
                }
            }

            string server = settings.ServerName;
            string user = settings.User;
            string password = settings.InitialPassword;
            // Every pair ends with a semicolon, so GetMsSQLConnectionInformation can append
            // Initial Catalog directly. Without SQL authentication no user or password is written
            // and Windows integrated security is requested.
            string connectionString = settings.IsSQLAuthorisation ? string.Format("Data Source={0};User Id={1};Password={2};", server, user, password) : string.Format("Data Source={0};Integrated Security=SSPI;", server);


            return new ConnectionInformation("MS SQL Server", SQLTypeEnum.SQLProviderTypes.sql.ToString(), connectionString);
        }
        private static ConnectionInformation GetMsSQLConnectionInformation(SQLSettings.InsightMsSQLSettings settings, bool preservePass)
        {
            ConnectionInformation res = GetMasterMsSQLConnectionInformation(settings, preservePass);
            // Example: "Data Source=srv;Integrated Security=SSPI;" becomes "Data
            // Source=srv;Integrated Security=SSPI;Initial Catalog=authdb;" when AuthDBName is
            // "authdb".
            res.ConnectionString += string.Format("Initial Catalog={0};", settings.AuthDBName);
            return res;
        }

        private static ConnectionInformation GetMasterMySQLConnectionInformation(SQLSettings.InsightMySQLSettings settings, bool preservePass)
        {
            // Looks for "Pwd=" first and then "Password=", both ignoring case, and changes
            // settings.Password only if one is found. For example,
            // "Server=h;Uid=u;Pwd=p1;Database=d;" gives "p1".
            if (Model.DBSetting.AuthConnectionInfo != null && !preservePass)
            {
                string currentConnection = Model.DBSetting.AuthConnectionInfo.ConnectionInformation.ConnectionString;
                if (!string.IsNullOrEmpty(currentConnection))
                {
                    int keyLength = 4;
                    int index = currentConnection.IndexOf("Pwd=", StringComparison.OrdinalIgnoreCase);
                    if (index==-1)
                    {
                        keyLength = 9;
                        index = currentConnection.IndexOf("Password=", StringComparison.OrdinalIgnoreCase);
                    }
                    if (index >= 0)
                    {
                        var storedPassword = currentConnection.Substring(index + keyLength);
                        storedPassword = storedPassword.Substring(0, storedPassword.IndexOf(";", StringComparison.Ordinal));
                        settings.Password = storedPassword;
                    }
                }
            }

            string server = settings.ServerName;
            string user = settings.User;
            string password = settings.InitialPassword;
            // The Server, Uid and Pwd keys match what GetMySQLUserName and the password lookup
            // above search for.
            string connectionString = string.Format("Server={0};Uid={1};Pwd={2};", server, user, password);

            return new ConnectionInformation("MySql 5", SQLTypeEnum.SQLProviderTypes.cn.ToString(), connectionString);
        }
        private static ConnectionInformation GetMySQLConnectionInformation(SQLSettings.InsightMySQLSettings settings, bool preservePass)
        {
            ConnectionInformation res = GetMasterMySQLConnectionInformation(settings, preservePass);
            res.ConnectionString += string.Format("Database={0};", settings.AuthDBName);
            return res;
        }

        /// <summary>
        /// Unlike the MS SQL and MySQL builders, takes its provider from the caller (the model's
        /// ProviderType) and has no stored-password step; the password comes from
        /// settings.InitialPassword.
        /// </summary>
        private static ConnectionInformation GetOracleConnectionInformation(SQLSettings.InsightOracleSettings settings, SQLTypeEnum.SQLProviderTypes provider)
        {
            string connectionString = GetOracleConnectionString(provider, settings.AuthTNS, settings.AuthUser, settings.InitialPassword);

            return new ConnectionInformation("Oracle", provider.ToString(), connectionString);
        }

        private static string GetOracleConnectionString(SQLTypeEnum.SQLProviderTypes providerType, string tns, string user, string password)
        {
            switch (providerType)
            {
                case SQLTypeEnum.SQLProviderTypes.Odbc:
                    // The ODBC driver clause is passed as a format argument rather than written
                    // into the format string. Its braces would otherwise be read as a placeholder
                    // and string.Format would throw.
                    return string.Format("{0}Server={1};Uid={2};Pwd={3};", "Driver={Microsoft ODBC for Oracle};", tns, user, password);
                case SQLTypeEnum.SQLProviderTypes.Dsn:
                    return string.Format("DSN={0};UID={1};PWD={2};", tns, user, password);
                case SQLTypeEnum.SQLProviderTypes.OleDb:
                    return string.Format("Provider=OraOLEDB.Oracle;Data Source={0};User Id={1};Password={2};", tns, user, password);
                default:
                    // Any provider not listed, Odp included, gets this form, which
                    // GetOracleUserName and GetOracleDatabaseName find by its "User Id=" and "Data
                    // Source=" keys.
                    return string.Format("Data Source={0};User Id={1};Password={2};", tns, user, password);
            }
        }
    }
}
