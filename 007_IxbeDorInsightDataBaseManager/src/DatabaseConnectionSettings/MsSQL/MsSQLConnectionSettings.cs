/*
 * Supplies the SQL Server specifics to the shared SQL settings: the accepted providers,
 * catalog-view queries for tables, indexes, database existence and size, and the statements that
 * create or drop a database and disable or rebuild indexes. Some methods only build SQL text for
 * the base class to run, while IsDatabaseExists, CreateEmptyDatabase and DropDatabase execute at
 * once on the given connection through SqlDirectQueryExecutor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DataBaseManager.Schemas.Implementation;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.MsSQL
{
    /// <summary>
    /// Microsoft SQL Server: catalog views for tables, indexes and databases.
    /// </summary>
    public class MsSQLConnectionSettings : BaseSqlConnectionSettings
    {
        /// <summary>
        /// Name returns this constant, so the display name and the public constant are the same
        /// string.
        /// </summary>
        public const string SchemaName = "MS SQL Server";

        /// <summary>
        /// Data and log pages of the current database, in kilobytes.
        /// </summary>
        private const string DatabaseSizeSelect = "SELECT SUM(CAST(size AS BIGINT)) * 8 FROM sys.database_files";

        public MsSQLConnectionSettings()
        {
            _supportedproviderNames.Add(DBProvider.MSSqlProvider);
            _supportedproviderNames.Add(DBProvider.MSSqlODBCProvider);
            _supportedproviderNames.Add(DBProvider.MSSqlOLEDBProvider);
            _supportedproviderNames.Add(DBProvider.DSNProvider);
        }

        public override string Name
        {
            get { return SchemaName; }
        }

        public override EDatabaseType DatabaseType
        {
            get { return EDatabaseType.MS_SQL_Server; }
        }

        public override IDataBaseSchema GetDataBaseSchema()
        {
            return new DefaultDataBaseSchema();
        }

        public override string IsTableExist(string name, ConnectionInformation info)
        {
            // Single quotes in the name are doubled so it stays one SQL string literal: a'b
            // becomes 'a''b'. Only TABLE_NAME is matched, so a table of that name in any schema
            // counts.
            return string.Format("select count(*) from INFORMATION_SCHEMA.TABLES where TABLE_NAME = '{0}'", name == null ? null : name.Replace("'", "''"));
        }

        /// <summary>
        /// Index name, column, table, CLUSTERED or NONCLUSTERED and the filter of every index
        /// column in the current database.
        /// </summary>
        protected override string GetAllIndexQuery(ConnectionInformation information)
        {
            // Heaps have a null name in sys.indexes and are filtered out; rows come ordered by
            // table, index and key position, so each index's columns arrive together in key order.
            return @"SELECT i.name, c.name, t.name, i.type_desc, i.filter_definition
FROM sys.indexes i
JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id
JOIN sys.tables t ON t.object_id = i.object_id
WHERE i.name IS NOT NULL
ORDER BY t.name, i.name, ic.key_ordinal";
        }

        public override bool IsDatabaseExists(ConnectionInformation information, string name)
        {
            // The name travels as a parameter, not as formatted text, so it needs no quoting; any
            // count above zero means the database exists.
            var parameters = new List<SqlParam> { new SqlParam("name", name, DbType.String) };
            return Convert.ToInt32(SqlDirectQueryExecutor.ExecuteScalar(information, "SELECT count(*) FROM sys.databases WHERE name = @name", null, null, parameters)) > 0;
        }

        public override string[] GetDatabaseSizeQuery(ConnectionInformation information)
        {
            // sys.database_files reports size in 8 KB pages, hence the factor 8: 1,280 pages in
            // total give 10,240 KB. The cast to BIGINT keeps the sum from overflowing int. The
            // array holds this one statement.
            return new[] { DatabaseSizeSelect };
        }

        public override void CreateEmptyDatabase(ConnectionInformation connection, string dbName)
        {
            // Closing brackets are doubled so the whole name stays one bracketed identifier: a]b
            // becomes [a]]b]. A null name throws NullReferenceException before any SQL runs.
            SqlDirectQueryExecutor.ExecuteNonQuery(connection, string.Format("CREATE DATABASE [{0}]", dbName.Replace("]", "]]")));
        }

        public override void DropDatabase(ConnectionInformation connection, string text)
        {
            // Uses the same bracket quoting as CreateEmptyDatabase, and the statement runs at once
            // on the given connection.
            SqlDirectQueryExecutor.ExecuteNonQuery(connection, string.Format("DROP DATABASE [{0}]", text.Replace("]", "]]")));
        }

        protected override IEnumerable<string> GetIndexOnQuery(IEnumerable<string> indexName, string tableName, ConnectionInformation information)
        {
            // Builds one REBUILD statement per index name; rebuilding a disabled index enables it
            // again, which is how indexes switched off by GetIndexOffQuery come back. The sequence
            // is lazy, so the strings are built only when enumerated.
            return indexName.Select(index => string.Format("ALTER INDEX [{0}] ON [{1}] REBUILD", index, tableName));
        }

        protected override IEnumerable<string> GetIndexOffQuery(IEnumerable<string> indexName, string tableName, ConnectionInformation information)
        {
            // DISABLE keeps the index definition but drops its data, so the index is not
            // maintained until it is rebuilt.
            return indexName.Select(index => string.Format("ALTER INDEX [{0}] ON [{1}] DISABLE", index, tableName));
        }

        /// <summary>
        /// Enabling an index already rebuilds it, so there is nothing more to do.
        /// </summary>
        public override void RebuildIndex(string tableName, IEnumerable<string> indexNames, IDbConnection connection, ConnectionInformation information)
        {
        }
    }
}
