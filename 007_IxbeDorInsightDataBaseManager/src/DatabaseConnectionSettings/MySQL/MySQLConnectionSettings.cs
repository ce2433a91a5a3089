/*
 * Supplies the MySQL-specific SQL text, type mapping and database-creation steps used by the
 * shared connection-settings base class. Existence checks query information_schema, using the
 * Database key parsed from the connection string as the schema. The script runners read a .sql
 * file that sits under the assembly folder. They collect lines until one ends with a semicolon,
 * put dbName in place of the <DataBaseName> placeholder, and run each statement on a single open
 * connection. CreateDBFromScript either creates the database first or drops every table listed in
 * INSIGHTTTABLES, then runs the repository or deploy script chosen by isMeta.
 */
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.MySQL
{
    /// <summary>
    /// Settings for MySQL 5 connections reached through the native, ODBC or DSN providers.
    /// </summary>
    internal class MySqlConnectionSettings : BaseSqlConnectionSettings
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MySqlConnectionSettings));

        /// <summary>
        /// Returned by Name to identify these settings.
        /// </summary>
        public const string SchemaName = "MySql 5";

        /// <summary>
        /// Adds data and index bytes of every table in the connection's current database
        /// (DATABASE()) and divides by 1024, so the result is in kilobytes and depends on which
        /// database the connection has selected.
        /// </summary>
        private const string DatabaseSizeSelect =
            "SELECT sum( data_length + index_length )/1024 Size FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()";

        /// <summary>
        /// Registers the providers these settings accept in the base class's
        /// _supportedproviderNames list.
        /// </summary>
        public MySqlConnectionSettings() : base()
        {
            _supportedproviderNames.Add(DBProvider.MySqlDBProvider);
            _supportedproviderNames.Add(DBProvider.MySqlODBCProvider);
            _supportedproviderNames.Add(DBProvider.DSNProvider);
        }

        public override string Name
        {
            get
            {
                return SchemaName;
            }
        }

        public override EDatabaseType DatabaseType
        {
            get
            {
                return EDatabaseType.MySql5;
            }
        }

        /// <summary>
        /// Returns the SQL text without running it. The query counts only base tables, not views,
        /// in the schema named by the connection string's Database key, so the caller checks for a
        /// count above zero.
        /// </summary>
        public override string IsTableExist(string name, ConnectionInformation info)
        {
            string dbName = ConnectionManager.ParseConnectionString(info)["Database"];
            return string.Format("select count(*) from information_schema.`TABLES` where Table_Name='{0}' " +
                                 "and Table_Type='BASE TABLE' and TABLE_SCHEMA='{1}'", Replace(name), Replace(dbName));
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted MySQL literal by doubling backslashes and
        /// single quotes; for example O'Brien\x becomes O''Brien\\x.
        /// </summary>
        private string Replace(string name)
        {
            return name.Replace(@"\", @"\\").Replace("'", "''");
        }

        /// <summary>
        /// The tableName argument does not widen the match: a row must agree on schema, table and
        /// index name. The scalar is parsed from its text, so a non-numeric result gives false
        /// instead of throwing.
        /// </summary>
        public override bool IsIndexExist(ConnectionInformation information, string tableName, string indexname, IDbTransaction transaction = null)
        {
            var db = ConnectionManager.ParseConnectionString(information)["Database"];
            var sql = string.Format("SELECT COUNT(*) FROM information_schema.statistics WHERE TABLE_SCHEMA = '{2}' and table_name ='{0}' AND index_name = '{1}'", Replace(tableName), Replace(indexname), Replace(db));           
                int result;
            return int.TryParse(SqlDirectQueryExecutor.ExecuteScalar(information, sql, transaction).ToString(), out result) && result > 0;
        }

        /// <summary>
        /// information_schema.statistics has one row per column of each index, so a three-column
        /// index yields three rows. Every index is reported as 'NONCLUSTERED', and the fifth column
        /// is NULL.
        /// </summary>
        protected override string GetAllIndexQuery(ConnectionInformation information)
        {
            var db = ConnectionManager.ParseConnectionString(information)["Database"];
            return string.Format("select index_name,column_name,table_Name, 'NONCLUSTERED', NULL from information_schema.statistics where index_schema='{0}'", Replace(db));
        }

        /// <summary>
        /// Counts matching rows in SCHEMATA. Any failure, including a connection error, is rethrown
        /// as a generic exception that keeps the original as its inner exception.
        /// </summary>
        public override bool IsDatabaseExists(ConnectionInformation information, string name)
        {
            try
            {
                string sql = string.Format("SELECT count(*) FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = '{0}'", Replace(name));
                return Convert.ToInt32(SqlDirectQueryExecutor.ExecuteScalar(information, sql)) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while accessing Data DB. Please try again or contact your administrator.", ex);
            }            
        }

        /// <summary>
        /// Looks in the registry only when find is null or empty, and otherwise returns find
        /// unchanged. It tries the native MySQL AB key first, then the 32-bit WOW6432Node view. It
        /// takes the first subkey whose name contains "Server" and returns that subkey's Location
        /// value with "bin" appended.
        /// </summary>
        private string GetPathInRegistry(string find)
        {
            if (string.IsNullOrEmpty(find))
            {
                var lm = Registry.LocalMachine;
                var sub = lm.OpenSubKey(@"SOFTWARE\MySQL AB");
                if (sub == null)
                {
                    sub = lm.OpenSubKey(@"SOFTWARE\WOW6432Node\MySQL AB");
                }
                if (sub != null)
                {                   
                    var names = sub.GetSubKeyNames();

                    var serverKey = names.ToList().Find(s => s.Contains("Server"));

                    var serverSub = sub.OpenSubKey(serverKey);

                    if (serverSub != null)
                    {
                        find = Path.Combine(serverSub.GetValue("Location").ToString(), "bin");
                        serverSub.Close();
                    }
                    sub.Close();
                }
            }
            return find;
        }

        /// <summary>
        /// Guids and XML are sent as strings; every other type is passed through unchanged.
        /// </summary>
        public override DbType GetCompatibleDBType(DbType type)
        {
            switch (type)
            {                
                case DbType.Guid:
                    return DbType.String;
                case DbType.Xml:
                    return DbType.String;
            }
            return type;
        }
        
        /// <summary>
        /// Turns a Guid into its text form with any braces removed, true/false into 1/0, and an
        /// enum into its Int32 value. Anything else, including null, is returned as is.
        /// </summary>
        public override object ConvertValue(object value)
        {
            
            if (value is Guid)
            {
                value = value.ToString().Replace("{","").Replace("}","");
            }
            else  if (value is bool)
            {
                if ((bool)value)
                {
                    value = 1;
                }
                else
                {
                    value = 0;
                }
            }
            else if (value is Enum)
            {
                return Convert.ToInt32(value);
            }
            return value;
        }

        public override void CreateDBFromScript(string dbName, bool createDatabase, ConnectionInformation info, bool isMeta)
        {
            // When the database is new, there are no registered tables to drop, so the cleanup
            // below only runs for an existing database.
            if (createDatabase)
            {
                CreateDatabase(info, dbName);
            }
            string location;
            if (!createDatabase)
            {
                // Table names are collected into a case-insensitive set, so names that differ only
                // in case are dropped once. They are removed from the registry before a single
                // DROP TABLE IF EXISTS lists them all in backticks.
                if (ConnectionManager.IsTableExist(info, "INSIGHTTTABLES"))
            {
                var sqlSelect = new SqlSelect("INSIGHTTTABLES", new[]{"NAME" });
                var tables = SqlQueryExecutor.ExecuteReader(info, sqlSelect);
                    var tableNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                while (tables.Read())
                {
                        tableNames.Add(tables.GetString(0));                       
                        
                    }
                    ConnectionManager.DeleteTableName(tableNames, info, null);
                    if (tableNames.Count > 0)
                    {
                        string sb = string.Join(", ", tableNames.Select(t => string.Format("`{0}`", t)).ToArray());
                        var query = string.Format("Drop table if exists {0};", sb);
                    SqlDirectQueryExecutor.ExecuteNonQuery(info, query);
            }
                }
            }
            // isMeta picks the repository script; otherwise the deploy script is run.
            if (isMeta)            
            {
                location = System.IO.Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), @"DatabaseScripts\MySQL\BAMRepositoryMySQL.sql");
            }
            else
            {
                location = System.IO.Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), @"DatabaseScripts\MySQL\BAMDeployMySQL.sql");
            }
            string line;
             StringBuilder builder = new StringBuilder();
            using (var sr = new StreamReader(File.OpenRead(location)))
            using (IDbConnection connection = ConnectionManager.GetDBConnection(info))
            {
                // A statement ends only at a line whose text ends with ';'. A line like "END; "
                // with trailing space keeps accumulating, and text after the last semicolon is
                // never executed.
                while ((line = sr.ReadLine()) != null)
                {
                  
                            builder.AppendLine(line + " ");
                            if (line.EndsWith(";"))
                            {
                            // The placeholder is replaced in each statement just before it runs,
                            // so it may appear anywhere in the script.
                            builder.Replace(@"<DataBaseName>", dbName);
                                SqlDirectQueryExecutor.ExecuteNonQuery(info, builder.ToString(), connection);
                                builder = new StringBuilder();
                            }
                         
                }
            }
        }

        /// <summary>
        /// The createDatabase argument is not used; the script runs through the master connection.
        /// </summary>
        public override void CreateInsightDBFromScript(string dbName, bool createDatabase, ConnectionInformation info)
        {
            
            var location = System.IO.Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), @"DatabaseScripts\MySQL\CreateInsightDBMySQL.sql");
            CreateDbFromScript(dbName, info, location);
        }

        /// <summary>
        /// Runs the script over the master connection string, so statements do not start inside the
        /// target database. The script must name it through the &lt;DataBaseName&gt; placeholder.
        /// </summary>
        private static void CreateDbFromScript(string dbName, ConnectionInformation info, string location)
        {
            var sr = new StreamReader(File.OpenRead(location));
            var builder = new StringBuilder();                      
            var line = string.Empty;
            ConnectionInformation connection = ConnectionManager.ChangeConnection(info, ConnectionManager.GetMasterConnectionString(info));
            using (var conn = ConnectionManager.GetDBConnection(connection))
            {

                while ((line = sr.ReadLine()) != null)
                {

                    builder.AppendLine(line + " ");
                    if (line.EndsWith(";"))
                    {
                        builder.Replace(@"<DataBaseName>", dbName);
                        SqlDirectQueryExecutor.ExecuteNonQuery(connection, builder.ToString(), conn);
                        builder = new StringBuilder();
                    }

                }
            }
            sr.Close();
        }

        public override void CreateMultiTenantDBFromScript(string dbName, bool createDatabase, ConnectionInformation info)
        {
            
            var location = System.IO.Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), @"DatabaseScripts\MySQL\CreateMultiTenantDBMySQL.sql");
            CreateDbFromScript(dbName, info, location);
        }

        public override void CreateEmptyDatabase(ConnectionInformation connection, string dbName)
        {
                CreateDatabase(connection, dbName);
        }

        /// <summary>
        /// Points the master connection string at information_schema instead of dbName, so the
        /// connection can open before the new database exists. Unlike the other runners, the whole
        /// CreateDBMySQL.sql file is sent as one command.
        /// </summary>
        private static void CreateDatabase(ConnectionInformation info, string dbName)
        {
            var line = String.Empty;
            var cs = ConnectionManager.GetMasterConnectionString(info);
            cs = cs.Replace(dbName, "information_schema");

            ConnectionInformation masterConnection = ConnectionManager.ChangeConnection(info, cs);
            var sr = new StreamReader(File.OpenRead(System.IO.Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), @"DatabaseScripts\MySQL\CreateDBMySQL.sql")));
            var builder = new StringBuilder();
            while ((line = sr.ReadLine()) != null)
            {
                builder.AppendLine(line + " ");
            }
            builder.Replace(@"<DataBaseName>", dbName);
            using (var conn = ConnectionManager.GetDBConnection(masterConnection))
            {
                SqlDirectQueryExecutor.ExecuteNonQuery(masterConnection, builder.ToString(), conn);
                sr.Close();
                _logger.InfoFormat(
                    "Database Create successed. Name: {0}", dbName);

            }
        }

        public override void DropDatabase(ConnectionInformation connection, string text)
        {
            // Backticks in the name are doubled so the name stays a single quoted identifier.
            SqlDirectQueryExecutor.ExecuteNonQuery(connection, string.Format("DROP DATABASE `{0}`", text.Replace("`", "``")));
        }

        /// <summary>
        /// Intentionally empty for MySQL; tables are dropped through the INSIGHTTTABLES registry in
        /// CreateDBFromScript instead.
        /// </summary>
        public override void DropAllTables(string dbName, ConnectionInformation info)
        {
        }

        /// <summary>
        /// ENABLE KEYS acts on the whole table, so the list of index names is not used.
        /// </summary>
        protected override IEnumerable<string> GetIndexOnQuery(IEnumerable<string> indexName, string tableName, ConnectionInformation information)
        {
            return new[] { string.Format("ALTER TABLE `{0}` ENABLE KEYS", tableName) };
        }

        /// <summary>
        /// DISABLE KEYS acts on the whole table; it is paired with GetIndexOnQuery, which turns the
        /// keys back on.
        /// </summary>
        protected override IEnumerable<string> GetIndexOffQuery(IEnumerable<string> indexName, string tableName, ConnectionInformation information)
        {
            return new[] { string.Format("ALTER TABLE `{0}` DISABLE KEYS", tableName) };
        }

        /// <summary>
        /// Rebuilds by running REPAIR TABLE ... QUICK on the caller's connection; indexNames is not
        /// used.
        /// </summary>
        public override void RebuildIndex(string tableName, IEnumerable<string> indexNames, IDbConnection connection, ConnectionInformation information)
        {
            SqlDirectQueryExecutor.ExecuteNonQuery(information, string.Format("REPAIR TABLE `{0}` QUICK", tableName), connection);
        }

        /// <summary>
        /// Tests existence by switching the session to the database with USE, so a successful check
        /// also changes the session's current database. Any exception, not only a missing database,
        /// results in false.
        /// </summary>
        public override bool IsDatabaseExists(ConnectionInformation information, string name, bool oldbehaviour)
        {
            try
            {
                // switching database
                SqlDirectQueryExecutor.ExecuteNonQuery(information, string.Format("use `{0}`", Replace(name)));
                return true;
            }
            catch (Exception e)
            {
                // database not existing = exception
                _logger.Warn("Database is not existing.", e);
                return false;
            }
        }

        /// <summary>
        /// Returns a new schema object on each call.
        /// </summary>
        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new MySql5Schema();
        }

        /// <summary>
        /// MySQL needs only one size query; the Oracle settings return two.
        /// </summary>
        public override string[] GetDatabaseSizeQuery(ConnectionInformation information)
        {
            return new[] { DatabaseSizeSelect };
        }
    }
}
