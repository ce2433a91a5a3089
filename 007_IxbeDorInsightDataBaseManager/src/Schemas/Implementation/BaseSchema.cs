/*
 * Lists a database's schemas, table names and column definitions through ADO.NET, leaving the
 * provider-specific query text and column creation to subclasses. Each public entry point gets a
 * connection from GetConnection and hands it back through CloseConnection with the same
 * transaction argument. When there is no transaction, the pair opens and then closes a private
 * connection. When there is one, both reuse the caller's open connection and leave it open. The
 * "Default Schema" placeholder is what the schema listers return when they find nothing, and a
 * schema filter that contains it admits every table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;
using log4net;

namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{

    public abstract class BaseSchema : IDataBaseSchema
    {
        static readonly ILog _logger = LogManager.GetLogger(typeof(BaseSchema));

        /// <summary>
        /// Placeholder schema name: given in a schema list, it turns schema filtering off.
        /// </summary>
        public const string DefaultSchemaName = "Default Schema";

        /// <summary>
        /// Format string whose {0} receives the escaped table name. GetTableFieldReader may append
        /// a formatted OwnerCheckQuery before substituting it.
        /// </summary>
        protected abstract string TableFieldsListQuery { get; }

        /// <summary>
        /// Format string whose {0} receives the escaped owner name. It is appended to
        /// TableFieldsListQuery only when an owner could be resolved.
        /// </summary>
        protected abstract string OwnerCheckQuery { get; }

        /// <summary>
        /// Query whose first column GetSchemas reads as a schema name.
        /// </summary>
        protected abstract string SchemaQuery { get; }

        // Returns a list of all table and view names in the connection's database
        public abstract string[] GetDataBaseTableNames(ConnectionInformation connectionInfo, List<string> schemas, bool getViews, IDbTransaction transatcion);

        public abstract string[] GetDataBaseTableNames(string tableMask, ConnectionInformation connectionInfo, IDbTransaction transaction);

        // Add an EntityColumn to an EntityTable
        protected abstract void AddEntityColumn(IDbTransaction transaction, DBTable entityTable, string columnName, string columnType, int columnLength);

        // Returns an EntityTable containing all columns on the given table
        public virtual DBTable GetTableFields(ConnectionInformation information, string tableName, IDbTransaction transaction, string owner = null)
        {
            // Errors from reading columns are logged inside FillEntityTable, so the table can come
            // back with only some columns or none. Errors from getting the connection do
            // propagate.
            IDbConnection idbConnection = null;
            DBTable result;
            try {
                idbConnection = GetConnection(information, transaction);
                var entityTable = new DBTable(tableName);
                FillEntityTable(information, idbConnection, transaction, entityTable, owner);
                result = entityTable;
            } finally {

                CloseConnection(idbConnection, transaction);
            }
            return result;
        }

        public virtual string[] GetDataBaseSchemas(ConnectionInformation information, IDbTransaction transaction)
        {
            var schemaNames = new List<string>();
            IDbConnection connection = null;
            try {
                connection = GetConnection(information, transaction);
                // Any provider other than "oledb" or "odbc" asks for the collections by these
                // literal names.
                string tables = "Tables";
                string views = "Views";
                if (information.ProviderName == "oledb") {
                    tables = OleDbMetaDataCollectionNames.Tables;
                    views = OleDbMetaDataCollectionNames.Views;
                } else if (information.ProviderName == "odbc") {
                    tables = OdbcMetaDataCollectionNames.Tables;
                    views = OdbcMetaDataCollectionNames.Views;
                }

                var infoTables = new List<DataTable>();

                // Only these two connection kinds are queried. Any other IDbConnection yields no
                // metadata, so the result is just the placeholder schema.
                if (connection is DbConnection dbConnection) {
                    infoTables.Add(dbConnection.GetSchema(tables));
                    // A failure to read views is only logged, and the tables collection is still
                    // used. A failure on tables is not caught here and propagates.
                    try {
                        infoTables.Add(dbConnection.GetSchema(views));
                    } catch (Exception e) {
                        _logger.Warn($"Can`t get views for database {connection} \nException:{e.Message}");
                    }
                } else if (connection is WrapperDbConnection wrapperDbConnection) {
                    var dataTable = wrapperDbConnection.GetSchema(tables);
                    // The wrapper may return null for a collection, and such a collection is
                    // simply skipped.
                    if (dataTable != null) {
                        infoTables.Add(dataTable);
                    }
                    try {
                        dataTable = wrapperDbConnection.GetSchema(views);
                        if (dataTable != null) {
                            infoTables.Add(dataTable);
                        }
                    } catch (Exception e) {
                        _logger.Warn($"Can`t get views for database {connection} \nException:{e.Message}");
                    }
                }

                foreach (var tablesSchema in infoTables) {
                    foreach (DataRow dataRow in tablesSchema.Rows) {
                        // The column is looked up by name: TABLE_SCHEMA, then TABLE_OWNER, then
                        // TABLE_SCHEM. When none exists, the name is empty, and every row in that
                        // table yields no schema.
                        var schemaColumnName = GetSchemaColumnName(tablesSchema);
                        string schemaName = string.Empty;
                        if (schemaColumnName != string.Empty) {
                            // Only spaces are trimmed, so "dbo " becomes "dbo".
                            schemaName = dataRow[schemaColumnName].ToString().Trim(' ');
                        }
                        // The List.Contains check keeps the first occurrence of each name and the
                        // order in which names were found. The comparison is case-sensitive.
                        if (!string.IsNullOrEmpty(schemaName) && !schemaNames.Contains(schemaName)) {
                            schemaNames.Add(schemaName);
                        }
                    }
                }
                // Matches DefaultSchemaName. Passing this value back to the table-name lookup
                // disables schema filtering.
                if (schemaNames.Count == 0) {
                    schemaNames.Add("Default Schema");
                }
            } finally {

                CloseConnection(connection, transaction);
            }
            return schemaNames.ToArray();
        }

        /// <summary>
        /// Runs a query whose rows carry the schema in column 0 and the table name in column 1.
        /// Each name is qualified as "schema.table", or left bare when the schema is empty. For
        /// example, ("dbo", "Orders") gives "dbo.Orders". A row is kept when schemas is null, lists
        /// the row's schema, or contains the placeholder.
        /// </summary>
        protected string[] GetDataBaseTableNames(ConnectionInformation information, string tablesQuery, List<string> schemas, IDbTransaction transaction)
        {
            var tableNames = new HashSet<string>();
            using (IDataReader dataReader = SqlDirectQueryExecutor.ExecuteReader(information, tablesQuery, transaction)) {
                while (dataReader.Read()) {
                    var tableName = dataReader.GetString(1).Trim(' ');
                    var schema = dataReader.GetString(0).Trim(' ');
                    if (!string.IsNullOrEmpty(schema)) {
                        tableName = $"{schema}.{tableName}";
                    }
                    // The HashSet drops duplicate qualified names. The order of the returned array
                    // follows the set, not necessarily the reader.
                    if ((schemas == null || schemas.Contains(schema) || schemas.Contains("Default Schema")) && !tableNames.Contains(tableName)) {
                        tableNames.Add(tableName);
                    }
                }
            }
            return tableNames.ToArray();
        }

        /// <summary>
        /// schemas must not be null, because ToList is called on it directly. useView is forwarded
        /// as getViews, and each resulting name becomes an empty DBTable.
        /// </summary>
        public List<DBTable> GetTables(ConnectionInformation connectionInfo, string[] schemas, IDbTransaction transaction, bool useView = true)
        {
            return GetDataBaseTableNames(connectionInfo, schemas.ToList(), useView, transaction).Select(delegate(string s) {
                return new DBTable(s);
            }).ToList();
        }

        /// <summary>
        /// A transaction's connection belongs to whoever began the transaction, so it is never
        /// closed here.
        /// </summary>
        protected void CloseConnection(IDbConnection connection, IDbTransaction transaction)
        {
            if (transaction == null && connection != null) {
                connection.Close();
            }
        }

        /// <summary>
        /// With a transaction, its connection is returned as is, and it is expected to be open
        /// already. Otherwise a new connection is created and opened, and the caller must release
        /// it through CloseConnection.
        /// </summary>
        protected IDbConnection GetConnection(ConnectionInformation information, IDbTransaction transaction)
        {
            IDbConnection result;
            if (transaction != null) {
                result = transaction.Connection;
            } else {
                IDbConnection dBConnection = ConnectionManager.GetDBConnection(information);
                ConnectionManager.OpenConnection(dBConnection, information);
                result = dBConnection;
            }
            return result;
        }

        /// <summary>
        /// Reads one column definition per row: name from column 0, type text from column 1, and an
        /// optional length from column 2. A row that fails is logged and skipped. A failure to run
        /// the query is logged and ends the fill. Nothing is rethrown, and the reader is always
        /// closed.
        /// </summary>
        protected virtual void FillEntityTable(ConnectionInformation information, IDbConnection connection, IDbTransaction transaction, DBTable table, string owner)
        {
            IDataReader dataReader = null;
            try {
                dataReader = GetTableFieldReader(information, connection, transaction, table.Name, owner);
                while (dataReader.Read()) {
                    try {
                        var columnLength = 0;
                        // The length is read only when a third column exists. DBNull leaves it at
                        // 0, so ("Price", "decimal", DBNull) adds Price with length 0.
                        if (dataReader.FieldCount > 2) {
                            var value = dataReader.GetValue(2);
                            if (!DBNull.Value.Equals(value)) {
                                columnLength = Convert.ToInt32(value);
                            }
                        }
                        var columnName = dataReader.GetString(0).Trim(' ');
                        var columnType = dataReader.GetValue(1).ToString().Trim(' ');
                        AddEntityColumn(transaction, table, columnName, columnType, columnLength);
                    } catch (Exception e) {
                        _logger.Error("Error while table column creating.", e);
                    }
                }
            } catch (Exception e) {
                _logger.Error("Error while getting table columns.", e);
            } finally {
                if (dataReader != null) {
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        /// Resolves the owner in priority order. The first choice is the name that
        /// DBManager.ParseTableName returns through its out parameter, used only when UseSchema is
        /// on. Next comes the owner argument, then GetOwnerFromConnection. The owner clause is
        /// appended only if one of these is non-empty. Both names are escaped and embedded as text,
        /// so no SQL parameters are passed.
        /// </summary>
        protected virtual IDataReader GetTableFieldReader(ConnectionInformation information, IDbConnection connection, IDbTransaction transaction, string table, string owner)
        {
            var tableName = DBManager.ParseTableName(information, table, out string databaseName);
            var query = TableFieldsListQuery;
            if (!information.UseSchema) {
                databaseName = string.Empty;
            }
            if (string.IsNullOrEmpty(databaseName)) {
                databaseName = owner;
            }
            if (string.IsNullOrEmpty(databaseName)) {
                databaseName = GetOwnerFromConnection(information);
            }
            tableName = EscapeName(tableName);
            if (!string.IsNullOrEmpty(databaseName)) {
                databaseName = EscapeName(databaseName);
                query += string.Format(OwnerCheckQuery, databaseName);
            }
            // The transaction's connection wins over the one passed in whenever a transaction
            // exists.
            return SqlDirectQueryExecutor.ExecuteReader(information, string.Format(query, tableName), transaction?.Connection ?? connection, transaction, new List<SqlParam>());
        }

        /// <summary>
        /// Doubles single quotes so the name can sit inside a quoted literal. A name already
        /// wrapped in quotes keeps its outer pair. For example, O'Brien becomes O''Brien, and
        /// 'O'Brien' becomes 'O''Brien'.
        /// </summary>
        protected virtual string EscapeName(string name)
        {
            if (name.StartsWith("'") && name.EndsWith("'")) {
                return string.Format("'{0}'", name.Substring(1, name.Length - 2).Replace("'", "''"));
            }
            return name.Replace("'", "''");
        }

        /// <summary>
        /// The base class returns no owner, so without an override the owner comes only from the
        /// table name or the argument.
        /// </summary>
        protected virtual string GetOwnerFromConnection(ConnectionInformation information)
        {
            return null;
        }

        /// <summary>
        /// Collects distinct non-empty values from SchemaQuery's first column. If the query returns
        /// none, the result is the single placeholder schema.
        /// </summary>
        protected string[] GetSchemas(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            var hashSet = new HashSet<string>();
            using (IDataReader dataReader = SqlDirectQueryExecutor.ExecuteReader(connectionInfo, SchemaQuery, transaction)) {
                while (dataReader.Read()) {
                    var @string = dataReader.GetString(0);
                    if (!string.IsNullOrEmpty(@string) && !hashSet.Contains(@string)) {
                        hashSet.Add(@string);
                    }
                }
            }
            if (hashSet.Count == 0) {
                hashSet.Add("Default Schema");
            }
            return hashSet.ToArray();
        }

        /// <summary>
        /// Checks the three common metadata column spellings in a fixed order and returns the first
        /// one present, or an empty string when there is none.
        /// </summary>
        protected virtual string GetSchemaColumnName(DataTable tablesSchema)
        {
            var columnName = "TABLE_SCHEMA";
            string result;
            if (tablesSchema.Columns.Contains(columnName)) {
                result = columnName;
            } else {
                columnName = "TABLE_OWNER";
                if (tablesSchema.Columns.Contains(columnName)) {
                    result = columnName;
                } else {
                    columnName = "TABLE_SCHEM";
                    if (tablesSchema.Columns.Contains(columnName)) {
                        result = columnName;
                    } else {
                        result = string.Empty;
                    }
                }
            }
            return result;
        }
    }
}
