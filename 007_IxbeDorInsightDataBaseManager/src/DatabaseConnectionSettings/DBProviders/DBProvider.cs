/*
 * Provides the abstract base for database providers, plus a registry of provider instances keyed
 * by type name. Each static readonly field below constructs a provider, and the protected
 * constructor stores it under its runtime type name, so GetProviderByTypeName can find it.
 * Subclasses supply connection creation, column type names and connection-string building. The
 * base supplies the mapping of raw connection-string keys to Host, Database, App, Port, User and
 * Password entries, and a row-by-row parameterized insert. The three internal ExecuteNonQuery
 * overloads all feed the protected four-argument overload, which subclasses may override.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Controls;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders
{
    public abstract class DBProvider
    {
        /// <summary>
        /// Filled only by the constructor and keyed by GetType().Name, for example
        /// "MSSql_DBProvider". It has no initializer, so the first provider constructed creates it.
        /// A later instance of the same class replaces the earlier entry.
        /// </summary>
        private static Dictionary<string, DBProvider> _providersByTypeName;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(DBProvider));

        /// <summary>
        /// Static fields initialize in declaration order, and each construction registers itself.
        /// Reading the dictionary in GetProviderByTypeName accesses a static field, so all of these
        /// are registered before that lookup runs.
        /// </summary>
        public static readonly DBProvider ODBCProvider = new ODBC_DBProvider();
        public static readonly DBProvider OleDBProvider = new OleDB_DBProvider();
        public static readonly DBProvider DSNProvider = new DSN_DBProvider();

        public static readonly DBProvider MSSqlProvider = new MSSql_DBProvider();
        public static readonly DBProvider MSSqlODBCProvider = new MSSqlODBC_DBProvider();
        public static readonly DBProvider MSSqlOLEDBProvider = new MSSqlOleDB_DBProvider();

        public static readonly DBProvider OracleODPProvider = new ODP_DBProvider();
        public static readonly DBProvider OracleODBCProvider = new OracleODBC_DBProvider();
        public static readonly DBProvider OracleOLEDBProvider = new OracleOleDB_DBProvider();
        public static readonly DBProvider OracleDSNProvider = new OracleDSN_DBProvider();

        public static readonly DBProvider MySqlODBCProvider = new MySqlODBC_DBProvider();
        public static readonly DBProvider MySqlDBProvider = new MySql_DBProvider();

        public static readonly DBProvider AccessODBCProvider = new AccessODBC_DBProvider();
        public static readonly DBProvider Access2007OleDbProvider = new Access2007OLEDB_DBProvider();

        public static readonly DBProvider Excel2007ODBCDBProvider = new Excel2007ODBC_DBProvider();
        public static readonly DBProvider Excel2007OleDBProvider = new Excel2007OleDB_DBProvider();

        public static readonly DBProvider DB2ODBCProvider = new DB2_ODBC_DBProvider();
        public static readonly DBProvider DB2OLEDBProvider = new DB2_OLEDB_DBProvider();
        public static readonly DBProvider DB2DSNProvider = new DB2DSN_DBProvider();
        public static readonly DBProvider DB2NetProviderInfo = new DB2DBProvider();

        public static readonly DBProvider UniverseODBCProvider = new Universe_ODBC_DBProvider();
        public static readonly DBProvider UniverseOLEDBProvider = new Universe_OLEDB_DBProvider();

        public static readonly DBProvider InterSystemsCacheODBCProvider = new InterSystemsCacheODBC_DBProvider();

        public static readonly DBProvider HadoopDSNProvider = new HadoopDSN_DBProvider();
        public static readonly DBProvider MongoDBDSNProvider = new MongoDBDSN_DBProvider();

        public abstract string ShortName
        {
            get;
        }

        public abstract string VisualRepresentation
        {
            get;
        }

        public abstract string ConnectionStringTemplate
        {
            get;
        }

        /// <summary>
        /// Returns the registered instance for a name such as "DSN_DBProvider", or null when
        /// nothing is registered under it. A null typeName makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static DBProvider GetProviderByTypeName(string typeName)
        {
            _providersByTypeName.TryGetValue(typeName, out DBProvider result);

            return result;
        }

        public abstract IDbConnection GetConnection(ConnectionInformation info);
        public abstract string GetColumnTypeName(int typeIndex);
        /// <summary>
        /// Implementations return a composite format string and append its values to arguments in
        /// placeholder order, so {0} refers to the first value they add. hidePassword replaces the
        /// password with asterisks.
        /// </summary>
        public abstract string ConstructConnectionString(Dictionary<string, string> parameters,
                                                         List<string> arguments,
                                                         bool hidePassword);

        /// <summary>
        /// Provider is registeared during static initialization and can not be null.
        /// </summary>
        protected DBProvider()
        {
            // The constructor runs from the static field initializers before any dictionary
            // exists, so the first call has to create it here.
            if (_providersByTypeName == null)
            {
                _providersByTypeName = new Dictionary<string, DBProvider>();
            }
            _providersByTypeName[GetType().Name] = this;
        }

        #region Properties

        public virtual bool CanDisposeCommandBeforeReader
        {
            get { return true; }
        }

        /// <summary>
        /// When true, the base insert switches a parameter to DbType.String for any row whose value
        /// is null or DBNull, then restores the recorded types after that row executes.
        /// OracleDSN_DBProvider sets this to true.
        /// </summary>
        protected virtual bool IsTypeChangingNeededForInsertingNullValues
        {
            get { return false; }
        }

        #endregion Properties

        #region Public members

        /// <summary>
        /// Several source keys feed each output entry: data source, hostname, dbq and server give
        /// Host; initial catalog, database, location and db give Database; user id, user and uid
        /// give User; password, jet oledb:database password and pwd give Password. Add throws
        /// ArgumentException when two keys for the same entry both appear, for example server and
        /// data source. Lookups use lower-case keys, so matching depends on the comparer of the
        /// incoming dictionary.
        /// </summary>
        public virtual Dictionary<string, string> ParseConnectionstring(Dictionary<string, string> parameters)
        {
            var result = new Dictionary<string, string>();
            if (parameters.ContainsKey("data source"))
            {
                result.Add("Host", parameters["data source"]);
            }
            if (parameters.ContainsKey("hostname"))
            {
                result.Add("Host", parameters["hostname"]);
            }
            if (parameters.ContainsKey("dbq"))
            {
                result.Add("Host", parameters["dbq"]);
            }
            if (parameters.ContainsKey("server"))
            {
                result.Add("Host", parameters["server"]);
            }
            if (parameters.ContainsKey("initial catalog"))
            {
                result.Add("Database", parameters["initial catalog"]);
            }
            if (parameters.ContainsKey("database"))
            {
                result.Add("Database", parameters["database"]);
            }
            if (parameters.ContainsKey("location"))
            {
                result.Add("Database", parameters["location"]);
            }
            if (parameters.ContainsKey("db"))
            {
                result.Add("Database", parameters["db"]);
            }
            if (parameters.ContainsKey("app"))
            {
                result.Add("App", parameters["app"]);
            }
            if (parameters.ContainsKey("port"))
            {
                result.Add("Port", parameters["port"]);
            }
            if (parameters.ContainsKey("user id"))
            {
                result.Add("User", parameters["user id"]);
            }
            if (parameters.ContainsKey("user"))
            {
                result.Add("User", parameters["user"]);
            }
            if (parameters.ContainsKey("uid"))
            {
                result.Add("User", parameters["uid"]);
            }
            if (parameters.ContainsKey("password"))
            {
                result.Add("Password", parameters["password"]);
            }
            if (parameters.ContainsKey("jet oledb:database password"))
            {
                result.Add("Password", parameters["jet oledb:database password"]);
            }
            if (parameters.ContainsKey("pwd"))
            {
                result.Add("Password", parameters["pwd"]);
            }
            return result;
        }

        /// <summary>
        /// Executes non query. Creates and manages DB connection if needed.
        /// </summary>
        internal void ExecuteNonQuery(ConnectionInformation connectionInfo, SqlFastInsert query)
        {
            // The connection is opened even when the query has no rows. The using block disposes
            // it whether or not the insert throws.
            using (var connection = ConnectionManager.GetDBConnection(connectionInfo))
            {
                ConnectionManager.OpenConnection(connection, connectionInfo);

                if (query.RowsCount > 0)
                {
                    ExecuteNonQuery(connectionInfo, query, connection, null);
                }
            }
        }

        /// <summary>
        /// Executes non query using specified open connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        internal void ExecuteNonQuery(ConnectionInformation connectionInfo, SqlFastInsert query, IDbConnection connection)
        {
            // Unlike the first overload, this connection belongs to the caller. It is opened here
            // only if it is not already open, and it is not closed or disposed here.
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (query.RowsCount > 0)
            {
                if (connection.State != ConnectionState.Open)
                {
                    ConnectionManager.OpenConnection(connection, connectionInfo);
                }

                ExecuteNonQuery(connectionInfo, query, connection, null);
            }
        }

        /// <summary>
        /// Executes non query using specified transaction.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        internal void ExecuteNonQuery(ConnectionInformation connectionInfo, SqlFastInsert query, IDbTransaction transaction)
        {
            // Runs on the transaction's own connection and enlists the command in that
            // transaction. No open-state check is made on the connection.
            if (query.RowsCount > 0)
            {
                ExecuteNonQuery(connectionInfo, query, transaction.Connection, transaction);
            }
        }

        /// <summary>
        /// By default only a null or empty newDbName is supported, and the stored connection string
        /// is returned as is. Any other name throws NotSupportedException with ShortName as its
        /// message.
        /// </summary>
        public virtual string CreateConnectionString(ConnectionInformation information, string newDbName)
        {
            if (string.IsNullOrEmpty(newDbName))
            {
                return information.ConnectionString;
            }

            throw new NotSupportedException(ShortName);
        }

        public virtual string GetDatabaseConnectionString(ConnectionInformation information, string dbName)
        {
            return information.ConnectionString;
        }

        /// <summary>
        /// Any ADO.NET provider exception deriving from DbException matches, such as SqlException
        /// or OdbcException.
        /// </summary>
        public virtual bool IsDBException(Exception exception)
        {
            return exception is DbException;
        }

        /// <summary>
        /// By default a provider reports no deadlocks and no transient errors. MSSql_DBProvider
        /// overrides both.
        /// </summary>
        public virtual bool IsDeadlockException(Exception exception, ConnectionInformation connectionInformation)
        {
            return false;
        }

        public virtual bool IsTransient(Exception ex)
        {
            return false;
        }

        #endregion Public members

        #region Protected members and properties

        /// <summary>
        /// Executes non query using specified connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction.</param>
        protected virtual void ExecuteNonQuery(ConnectionInformation connectionInfo,
                                               SqlFastInsert query,
                                               IDbConnection connection,
                                               IDbTransaction transaction)
        {
            // Builds one parameterized INSERT with a parameter per column and runs it once per
            // row. A table of 3 columns and 100 rows gives one command with 3 parameters, executed
            // 100 times.
            var insert = new SqlInsert(query.Table.Name);

            var rowsCount = query.RowsCount;
            var columnsCount = query.Columns.Count;

            var sqlParams = new SqlParam[columnsCount];

            for (var i = 0; i < columnsCount; i++)
            {
                insert.AddColumn(query.Columns[i].Name);

                sqlParams[i] = new SqlParam(query.Columns[i].Type);

                insert.AddValue(sqlParams[i]);
            }

            var command = connection.CreateCommand();
            command.CommandTimeout = connectionInfo.QueryTimeout;
            if (transaction != null)
            {
                command.Transaction = transaction;
            }

            var query1 = insert.GetSql(new SqlQueryEnvironment(connectionInfo, false));
            command.CommandText = query1
                .Replace("\r\n", " ")
                .Replace("\n", " ")
                .Replace("\t", " ");

            var parameters = insert.GetParameters();

            if (SqlQueryExecutor.LogQuery.Value && _logger.IsDebugEnabled)
            {
                _logger.Debug(SqlQueryExecutor.GetQueryLogString(connectionInfo, query1, parameters, command.CommandTimeout));
            }

            // Assumes AddParameter adds the parameters in column order, because they are read back
            // by index i for each column.
            ConnectionManager.AddParameter(parameters, command, connectionInfo);

            // The DbTypes chosen by AddParameter are saved so that a switch to DbType.String for a
            // null value can be undone before the next row.
            var dbTypes = new DbType[columnsCount];
            for (var i = 0; i < columnsCount; i++)
            {
                dbTypes[i] = ((IDbDataParameter)command.Parameters[i]).DbType;
            }

            try
            {
                for (var rowNumber = 0; rowNumber < rowsCount; rowNumber++)
                {
                    try
                    {
                        bool isTypeChanged = false;
                        for (var i = 0; i < columnsCount; i++)
                        {
                            var value = DBManager.ConvertValue(query.Rows[rowNumber][i], connectionInfo);
                            var parameter = (IDbDataParameter)command.Parameters[i];
                            parameter.Value = value;
                            // Tests the value read back from the parameter, so both null and
                            // DBNull.Value from ConvertValue can trigger the type switch.
                            if (parameter.Value == DBNull.Value || parameter.Value == null)
                            {
                                if (IsTypeChangingNeededForInsertingNullValues)
                                {
                                    //some provider (like odbc for oracle) does not work properly with varchars
                                    parameter.DbType = DbType.String;
                                    isTypeChanged = true;
                                }
                            }
                        }
                        command.ExecuteNonQuery();
                        // Types are restored only after a successful execute. If execute throws,
                        // the row error below propagates and no later row runs.
                        if (isTypeChanged)
                        {
                            for (var i = 0; i < columnsCount; i++)
                            {
                                ((IDbDataParameter)command.Parameters[i]).DbType = dbTypes[i];
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message lists each column index, runtime type and converted value of
                        // the failing row. A null converted value is listed with an empty type and
                        // value.
                        var sb = new StringBuilder();
                        sb.AppendFormat("Error inserting row {0}.", rowNumber);
                        sb.AppendLine("Values:");
                        for (int i = 0; i < columnsCount; i++)
                        {
                            // Converts the row again from query.Rows rather than reading the
                            // parameters, so the message shows every converted value, including
                            // columns not yet assigned when the failure happened.
                            var value = DBManager.ConvertValue(query.Rows[rowNumber][i], connectionInfo);

                            sb.AppendLine();
                            sb.AppendFormat("{0}. {1} : {2}", i, value?.GetType(), value);
                        }

                        sb.AppendLine();

                        // The provider exception is kept as InnerException. The outer catch then
                        // logs the statement once and rethrows this wrapper unchanged.
                        throw new ApplicationException(sb.ToString(), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the statement and parameter list for a failure in any row, together with
                // the wrapped exception.
                _logger.Error(SqlQueryExecutor.GetQueryLogString(connectionInfo, command.CommandText, parameters,
                    command != null ? command.CommandTimeout : connectionInfo.QueryTimeout), ex);

                throw;
            }
        }

        #endregion Protected members and properties

        public override string ToString()
        {
            return VisualRepresentation;
        }

        /// <summary>
        /// Two providers are equal exactly when their runtime types match. Separate instances of
        /// one class compare equal, and a subclass never equals its base, even with the same
        /// ShortName.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return GetType() == obj.GetType();
        }

        public override int GetHashCode()
        {
            // Hashes ShortName. Classes that share one, such as the DSN subclasses that inherit
            // "DSN", get the same hash but stay unequal under Equals.
            return ShortName != null ? ShortName.GetHashCode() : base.GetHashCode();
        }

        /// <summary>
        /// Filter parameters for duplicates.
        /// </summary>
        /// <param name="list">Input list of DB parameter.</param>
        /// <returns>Filterer list</returns>
        public virtual List<DBCore.SQLLayer.SQLParameter> FilterParameters(List<DBCore.SQLLayer.SQLParameter> list)
        {
            // By default the input list itself is returned unchanged. MSSql_DBProvider removes
            // parameters with repeated names.
            return list;
        }

        public virtual IConnectionStringRepresentation GetConnectionStringEditorControl()
        {
            return new BaseConnectionControl();
        }

        public string ConstructConnectionString(Dictionary<string, string> parameters, List<string> arguments)
        {
            // Same as the three-argument form, with the password in clear text.
            return ConstructConnectionString(parameters, arguments, false);
        }

        #region Protected members

        /// <summary>
        /// A missing Password entry gives an empty string, so hiding it also gives an empty string.
        /// Otherwise each character becomes one asterisk, so "abc" becomes "***".
        /// </summary>
        protected string GetPasswordString(Dictionary<string, string> parameters, bool hidePassword)
        {
            var password = GetParameter(parameters, "Password");

            if (hidePassword)
            {
                password = new string('*', password.Length);
            }

            return password;
        }

        /// <summary>
        /// A missing key gives string.Empty rather than null, so callers can add the result to
        /// argument lists without null checks.
        /// </summary>
        protected string GetParameter(Dictionary<string, string> parameters, string s)
        {
            if (parameters.ContainsKey(s))
            {
                return parameters[s];
            }

            return string.Empty;
        }
        #endregion
        #region Provider specific

        /// <summary>
        /// By default no parameter is reported as already present in the command.
        /// </summary>
        public virtual bool IsParameterContainsInCommand(IDbCommand command, IDbDataParameter parameter)
        {
            return false;
        }

        /* Provider specific stuff */
        public virtual IDataReader CreateReader(IDbCommand command)
        {
            // By default no provider-specific reader is created and null is returned.
            return null;
        }

        #endregion

        #region Helper methods

        protected void InitConnection(DbConnection connection, ConnectionInformation info)
        {
            // Only copies the stored connection string; the connection is left closed.
            connection.ConnectionString = info.ConnectionString;
        }
        #endregion
    }
}
