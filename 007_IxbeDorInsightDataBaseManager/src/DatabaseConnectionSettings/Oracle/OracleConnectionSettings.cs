/*
 * Supplies the Oracle-specific SQL text and script handling used by the shared connection-settings
 * base class. The connection user acts as the schema. GetDatabaseName falls back to User,
 * AddSchemaNameToTableName adds the upper-cased user as a prefix, and both IsDatabaseExists
 * overloads simply return true. Each script file is read whole and sent as one command, inside a
 * transaction that the Retry helper supplies and that is committed after the script. Disabling
 * indexes marks the named ones unusable and tells the session to skip them; enabling them rebuilds
 * each one online.
 */
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Oracle
{
    /// <summary>
    /// Settings for Oracle connections reached through the DSN, ODP, ODBC or OLE DB providers.
    /// </summary>
    public class OracleConnectionSettings : BaseSqlConnectionSettings
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(OracleConnectionSettings));    

        public const string SchemaName = "Oracle";

        /// <summary>
        /// Registers the four Oracle providers in the base class's _supportedproviderNames list.
        /// </summary>
        public OracleConnectionSettings()
            : base()
        {
            _supportedproviderNames.Add(DBProvider.OracleDSNProvider);
            _supportedproviderNames.Add(DBProvider.OracleODPProvider);
            _supportedproviderNames.Add(DBProvider.OracleODBCProvider);
            _supportedproviderNames.Add(DBProvider.OracleOLEDBProvider);
        }

        public override EDatabaseType DatabaseType
        {
            get
            {
                return EDatabaseType.Oracle;
            }
        }       

        public override string Name
        {
            get
            {
                return SchemaName;
            }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new OracleSchema();
        }

        /// <summary>
        /// Adds the bytes of table, index, LOB and LOB-index segments owned by {0} and divides by
        /// 1024 to give kilobytes. It reads the dba_ dictionary views, so the connecting user needs
        /// rights to see them.
        /// </summary>
        private const string DatabaseSizeSelect1 =
            @"SELECT SUM(bytes)/1024 FROM
(SELECT segment_name table_name, owner, bytes
FROM dba_segments
WHERE segment_type in ('TABLE','TABLE PARTITION')
UNION ALL
SELECT i.table_name, i.owner, s.bytes
FROM dba_indexes i, dba_segments s
WHERE s.segment_name = i.index_name
AND s.owner = i.owner
AND s.segment_type in ('INDEX','INDEX PARTITION')
UNION ALL
SELECT l.table_name, l.owner, s.bytes
FROM dba_lobs l, dba_segments s
WHERE s.segment_name = l.segment_name
AND s.owner = l.owner
AND s.segment_type IN ('LOBSEGMENT','LOB PARTITION')
UNION ALL
SELECT l.table_name, l.owner, s.bytes
FROM dba_lobs l, dba_segments s
WHERE s.segment_name = l.index_name
AND s.owner = l.owner
AND s.segment_type = 'LOBINDEX')
WHERE owner = '{0}'";

        /// <summary>
        /// Estimates the size in kilobytes from optimizer statistics (num_rows times avg_row_len)
        /// in ALL_TABLES, so the figure is only as current as the last statistics gathering.
        /// </summary>
        private const string DatabaseSizeSelect2 =
           @"SELECT ROUND(SUM((num_rows*avg_row_len)/(1024)))
FROM ALL_TABLES
WHERE owner = '{0}'";

        /// <summary>
        /// The owner is upper-cased because Oracle stores unquoted names in upper case, and its
        /// quotes are doubled; for example, user scott fills {0} with SCOTT. Both queries are
        /// returned, exact segment size first.
        /// </summary>
        public override string[] GetDatabaseSizeQuery(ConnectionInformation information)
        {
            string userName = ConnectionManager.ParseConnectionString(information)["User"];
            userName = userName.ToUpper().Replace("'", "''");
            var q1 = string.Format(DatabaseSizeSelect1, userName);
            var q2 = string.Format(DatabaseSizeSelect2, userName);
            return new[] { q1, q2 };
        }    

        /// <summary>
        /// The name goes through DBManager.ConvertTableName before quoting, and a null result
        /// formats as an empty literal. user_objects matches an object of any type with that name,
        /// not only tables.
        /// </summary>
        public override string IsTableExist(string name, ConnectionInformation info)
        {
            string real = DBManager.ConvertTableName(info, name);
            return string.Format("select count(*) from user_objects where object_name = '{0}'", real == null ? null : real.Replace("'", "''"));
        }

        /// <summary>
        /// Matches only by index name among the current user's objects, so tableName is not used.
        /// The comparison is case-sensitive.
        /// </summary>
        public override bool IsIndexExist(ConnectionInformation information, string tableName, string indexname, IDbTransaction transaction = null)
        {
            var sql = string.Format("select count(*) from user_objects where object_name = '{0}' and object_Type='INDEX'",
                indexname == null ? null : indexname.Replace("'", "''"));            
                int result;
                return int.TryParse(SqlDirectQueryExecutor.ExecuteScalar(information, sql, transaction).ToString(), out result) && result > 0;
            
        }   

        /// <summary>
        /// Returns one row per indexed column, ordered by table, index and column position, for
        /// indexes whose table owner is the upper-cased connection user.
        /// </summary>
        protected override string GetAllIndexQuery(ConnectionInformation information)
        {
            var cs = ConnectionManager.ParseConnectionString(information);
            var user = cs["User"];

            return
                @"SELECT a.index_name, a.column_name, a.table_name, 'NONCLUSTERED', NULL
FROM all_ind_columns a, all_indexes b
WHERE a.index_name = b.index_name 
AND a.table_owner = b.table_owner
AND a.Table_Owner = upper('" + (user == null ? null : user.Replace("'", "''")) + @"')
ORDER BY a.table_name, a.index_name, a.column_position";
        }

        /// <summary>
        /// Makes sure the INSIGHTTTABLES registry exists before the script runs. The dbName and
        /// createDatabase arguments are not used, because the user's schema is the target.
        /// </summary>
        public override void CreateDBFromScript(string dbName, bool createDatabase, ConnectionInformation info, bool isMeta)
        {
            ConnectionManager.CreateInsightTableNameTable(info, null);
            if (isMeta)
            {
                ExecuteScript(info, "DatabaseScripts\\Oracle\\BAMRepositoryOracle.sql");
            }
            else
            {
                ExecuteScript(info, "DatabaseScripts\\Oracle\\BAMDeployOracle.sql");
            }
        }

        public override void CreateInsightDBFromScript(string dbName, bool createDatabase, ConnectionInformation info)
        {
            ExecuteScript(info, "DatabaseScripts\\Oracle\\CreateInsightDBOracle.sql");
        }

        public override void CreateMultiTenantDBFromScript(string dbName, bool createDatabase, ConnectionInformation info)
        {
            ExecuteScript(info, "DatabaseScripts\\Oracle\\CreateMultiTenantDBOracle.sql");
        }

        /// <summary>
        /// Always drops the registered tables first, so the Insight and multi-tenant scripts also
        /// clear every table listed in INSIGHTTTABLES.
        /// </summary>
        private void ExecuteScript(ConnectionInformation info, string script)
        {                     
            ExecuteScript(info, (connection, transaction) => ExecuteScript(info,connection, transaction, script, true));
        }

        /// <summary>
        /// With a transaction passed in, its connection is reused and the caller decides whether to
        /// commit. Without one, a new connection is opened, the Retry helper supplies a
        /// transaction, and the delegate commits it after running the script.
        /// </summary>
        private void ExecuteScript(ConnectionInformation info, Action<IDbConnection, IDbTransaction> executeSqlQuery, IDbTransaction currentTrransaction = null)        
        {
            if (currentTrransaction != null)
            {
                executeSqlQuery(currentTrransaction.Connection, currentTrransaction);
            }
            else
            {
                using (var connection = ConnectionManager.GetDBConnection(info))
                {
                    SqlQueryExecutor.Retry(info, transaction =>
                    {
                        executeSqlQuery(connection, transaction);
                        transaction.Commit();
                    }, connection, IsolationLevel.Unspecified);
                }
            }
        }

        private void ExecuteScript(ConnectionInformation info, IDbConnection connection, IDbTransaction transaction,
            string scriptFilePath, bool dropInsightTables)
        {
            var assemblyLocation = FileDataProvider.GetCurrentAssemblyPath();
            var fileLocation = System.IO.Path.Combine(assemblyLocation, scriptFilePath);

            // Checks that the file exists before any table is dropped, so a missing script leaves
            // existing tables untouched.
            if (!File.Exists(fileLocation))
            {
                throw new QueryNotFoundException(fileLocation);
            }
            // Each registered table is dropped, then removed from the registry by name, one at a
            // time. These statements go through info rather than the connection and transaction
            // passed in.
            if (dropInsightTables && ConnectionManager.IsTableExist(info, "INSIGHTTTABLES"))
            {
                var sqlSelect = new SqlSelect("INSIGHTTTABLES", new[] { "NAME" });
                var tables = SqlQueryExecutor.ExecuteReader(info, sqlSelect);
                while (tables.Read())
                {
                    var name = tables.GetString(0);
                    var sqlDctTable = new SqlDropTable(name);
                    SqlQueryExecutor.ExecuteNonQuery(info, sqlDctTable);
                    ConnectionManager.DeleteTableName(new[]{name},info,null);
                }
            }
            var sr = new StreamReader(File.OpenRead(fileLocation));
            string line;
            StringBuilder builder = new StringBuilder();

            // Lines are joined with spaces into a single command, so the file must form one
            // executable unit such as a PL/SQL block. A "--" comment in it would run to the end of
            // the joined text.
            while ((line = sr.ReadLine()) != null)
            {
                builder.Append(line + " ");
            }
            SqlDirectQueryExecutor.ExecuteNonQuery(info, builder.ToString(), connection, transaction);
            sr.Close();
        }

        /// <summary>
        /// Booleans map to Byte so they match the 1/0 values that ConvertValue produces.
        /// </summary>
        public override DbType GetCompatibleDBType(DbType type)
        {
            switch (type)
            {                
                case DbType.Guid:
                    return DbType.String;
                case DbType.Xml:
                    return DbType.String;
                case DbType.Boolean:
                    return DbType.Byte;
            }
            return type;
        }

        /// <summary>
        /// Converts values the same way as MySQL, except that null becomes DBNull.Value for the
        /// provider. Enums return early as Int32.
        /// </summary>
        public override object ConvertValue(object value)
        {
            if (value is Guid)
            {
               value = value.ToString().Replace("{","").Replace("}","");
            }
            else if (value is bool)
            {
                if ((bool) value)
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

            return value ?? DBNull.Value;
        }

        public override void DropAllTables(string dbName, ConnectionInformation info)
        {   
            // Loops over the user's tables and drops each one whose name is found in user_objects,
            // first as the upper-cased name, then as written. The name is double-quoted and
            // CASCADE CONSTRAINTS is used, so mixed-case names and foreign keys do not block the
            // drop. dbName is not used.
            string delete = @"declare x int;
begin
  for a in (SELECT * FROM User_Tables) loop
  select count(*) into x  from user_objects where object_name = UPPER(a.table_name); 
  if(x=0) then
    select count(*) into x  from user_objects where object_name = a.table_name; 
  end if;
    if(x>0) then
      execute immediate 'drop table ""'||a.table_name||'"" cascade constraints';
    end if;
  end loop;
end;";
            SqlDirectQueryExecutor.ExecuteNonQuery(info, delete);
        }

        /// <summary>
        /// The user's schema is treated as the database, so nothing is checked.
        /// </summary>
        public override bool IsDatabaseExists(ConnectionInformation information, string name, bool oldbehaviour)
        {
            return true;
        }

        public override bool IsDatabaseExists(ConnectionInformation information, string name)
        {
            return true;
        }

        /// <summary>
        /// Prefers an explicit Database key, then falls back to User. If neither key is present, it
        /// logs the problem and throws InvalidOperationException.
        /// </summary>
        public override string GetDatabaseName(ConnectionInformation information)
        {
            var dict = ConnectionManager.ParseConnectionString(information);
            string value;
            if (dict.TryGetValue("Database", out value))
            {
                return value;
            }
            if (!dict.TryGetValue("User", out value))
            {
                var message = new StringBuilder("Can not find database name in connection string.");
                _logger.Error(message.ToString());
                throw new InvalidOperationException("Connection information doesn`t contain database name");
            }
            return value;
        }

        /// <summary>
        /// Each named index is converted through DBManager.ConvertTableName and double-quoted to
        /// keep its case, then rebuilt online; tableName is not used.
        /// </summary>
        protected override IEnumerable<string> GetIndexOnQuery(IEnumerable<string> indexName, string tableName, ConnectionInformation information)
        {
            return indexName.Select(s => string.Format(@"alter index ""{0}"" rebuild online", DBManager.ConvertTableName(information, s)));
        }

        protected override IEnumerable<string> GetIndexOffQuery(IEnumerable<string> indexName, string tableName, ConnectionInformation information)
        {
            // The session setting comes first so that later statements on the table are not
            // blocked by the indexes that the following ALTER INDEX ... UNUSABLE statements
            // disable.
            List<string> queries = new List<string> { "alter session set skip_unusable_indexes = true" };
            queries.AddRange(indexName.Select(s => string.Format(@"alter index ""{0}"" unusable", DBManager.ConvertTableName(information, s))));
            return queries;
        }

        /// <summary>
        /// Adds the upper-cased connection user as the schema prefix; for example, user scott and
        /// table ORDERS give SCOTT.ORDERS.
        /// </summary>
        public override string AddSchemaNameToTableName(string name, ConnectionInformation info)
        {                       
            var schema = ConnectionManager.ParseConnectionString(info)["User"].ToUpper();
            return schema + "." + name;            
        }

        /// <summary>
        /// Intentionally empty; for Oracle the online rebuild statements come from GetIndexOnQuery.
        /// </summary>
        public override void RebuildIndex(string tableName, IEnumerable<string> indexNames, IDbConnection connection, ConnectionInformation information)
        {
        }
    }
}
