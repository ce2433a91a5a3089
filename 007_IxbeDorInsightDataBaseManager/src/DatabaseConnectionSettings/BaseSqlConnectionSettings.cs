using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.DBProviders;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DBCore;
using log4net;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings
{
    /// <summary>
    /// Settings of one database type (DBMS): its providers, schema reader and the SQL it needs for
    /// tables, indexes and databases. ConnectionManager keeps one instance per type Name.
    /// </summary>
    public abstract class BaseSqlConnectionSettings
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(BaseSqlConnectionSettings));

        /// <summary>
        /// Providers offered for this database type, in display order.
        /// </summary>
        protected List<DBProvider> _supportedproviderNames = new List<DBProvider>();

        /// <summary>
        /// Database type name, the key ConnectionInformation.DatabaseTypeName is looked up by.
        /// </summary>
        public abstract string Name { get; }

        public abstract EDatabaseType DatabaseType { get; }

        /// <summary>
        /// Schema reader for this database type.
        /// </summary>
        public abstract IDataBaseSchema GetDataBaseSchema();

        /// <summary>
        /// A copy of the supported providers.
        /// </summary>
        public DBProvider[] AllSupportedProviders
        {
            get { return _supportedproviderNames.ToArray(); }
        }

        /// <summary>
        /// Provider of the connection, matched by ShortName ignoring case.
        /// </summary>
        public DBProvider GetProvider(ConnectionInformation information)
        {
            if (information == null)
            {
                throw new ArgumentNullException(nameof(information));
            }
            return GetProvider(information.ProviderName);
        }

        private DBProvider GetProvider(string providerName)
        {
            foreach (DBProvider provider in _supportedproviderNames)
            {
                if (string.Equals(provider.ShortName, providerName, StringComparison.OrdinalIgnoreCase))
                {
                    return provider;
                }
            }
            throw new ArgumentException(string.Format("Provider `{0}` is not supported by database type `{1}`.", providerName, Name));
        }

        /// <summary>
        /// Creates a connection (not opened) by the connection's provider; with UseProxy the
        /// connection is made in the bridge service process.
        /// </summary>
        public IDbConnection CreateConnection(IConnectionProvider connectionProvider)
        {
            if (connectionProvider == null)
            {
                throw new ArgumentNullException(nameof(connectionProvider));
            }
            DBProvider provider = GetProvider(connectionProvider.ProviderName);
            if (connectionProvider.UseProxy)
            {
                return new DBWrapper(false).CreateConnection(provider, connectionProvider);
            }
            return provider.GetConnection(connectionProvider.ConnectionInfo);
        }

        #region Values and types

        /// <summary>
        /// Value as bound to a parameter: booleans become 1 or 0, null becomes DBNull.
        /// </summary>
        public virtual object ConvertValue(object value)
        {
            if (value is bool)
            {
                value = (bool)value ? 1 : 0;
            }
            return value ?? DBNull.Value;
        }

        public virtual DbType GetCompatibleDBType(DbType type)
        {
            return type;
        }

        /// <summary>
        /// Value as written into the query text, see IsInsertParametersIntoquery.
        /// </summary>
        public virtual object ConvertToSQLValue(object value)
        {
            return value;
        }

        public virtual bool IsInsertParametersIntoquery(object value)
        {
            return false;
        }

        /// <summary>
        /// A string literal: the text in single quotes, inner quotes doubled.
        /// </summary>
        public virtual string QuoteParam(string param)
        {
            return param == null ? "NULL" : "'" + param.Replace("'", "''") + "'";
        }

        public virtual string AddSchemaNameToTableName(string name, ConnectionInformation info)
        {
            return name;
        }

        #endregion

        #region Tables, columns and indexes

        /// <summary>
        /// Query returning a count greater than zero when the table exists; null or empty when the
        /// type has none.
        /// </summary>
        public virtual string IsTableExist(string name, ConnectionInformation info)
        {
            return null;
        }

        public virtual bool ColumnExists(ConnectionInformation information, string tableName, string columnName, IDbTransaction transaction = null)
        {
            DBTable table = ConnectionManager.GetSchema(information).GetTableFields(information, tableName, transaction);
            return table != null && table.Columns.Any(column => string.Equals(column is DBColumn dbColumn ? dbColumn.ColumnName : column.Name, columnName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Query listing the indexes: index name, column name, table name, type and expression,
        /// one row per index column; null or empty when the type has none.
        /// </summary>
        protected virtual string GetAllIndexQuery(ConnectionInformation information)
        {
            return null;
        }

        public virtual IndexCollection GetAllIndexName(ConnectionInformation information, IDbTransaction transaction = null)
        {
            string query = GetAllIndexQuery(information);
            if (string.IsNullOrEmpty(query))
            {
                return new IndexCollection(information);
            }
            using (IDataReader reader = SqlDirectQueryExecutor.ExecuteReader(information, query, transaction?.Connection, transaction))
            {
                return IndexCollection.CreateIndexCollection(information, reader);
            }
        }

        public virtual bool IsIndexExist(ConnectionInformation information, string tableName, string indexname, IDbTransaction transaction = null)
        {
            return GetAllIndexName(information, transaction).IsIndexExists(tableName, indexname);
        }

        protected virtual IEnumerable<string> GetIndexOnQuery(IEnumerable<string> indexName, string tableName, ConnectionInformation information)
        {
            return Enumerable.Empty<string>();
        }

        protected virtual IEnumerable<string> GetIndexOffQuery(IEnumerable<string> indexName, string tableName, ConnectionInformation information)
        {
            return Enumerable.Empty<string>();
        }

        public virtual void IndexOn(IEnumerable<string> indexName, string tableName, IDbConnection connection, ConnectionInformation information, IDbTransaction transaction = null)
        {
            ExecuteQueries(GetIndexOnQuery(indexName, tableName, information), connection, information, transaction);
        }

        public virtual void IndexOff(IEnumerable<string> indexName, string tableName, IDbConnection connection, ConnectionInformation information, IDbTransaction transaction = null)
        {
            ExecuteQueries(GetIndexOffQuery(indexName, tableName, information), connection, information, transaction);
        }

        private static void ExecuteQueries(IEnumerable<string> queries, IDbConnection connection, ConnectionInformation information, IDbTransaction transaction)
        {
            foreach (string query in queries)
            {
                SqlDirectQueryExecutor.ExecuteNonQuery(information, query, transaction?.Connection ?? connection, transaction);
            }
        }

        public virtual void RebuildIndex(string tableName, IEnumerable<string> indexNames, IDbConnection connection, ConnectionInformation information)
        {
        }

        #endregion

        #region Databases

        /// <summary>
        /// Database name from the "Database" key of the connection string.
        /// </summary>
        public virtual string GetDatabaseName(ConnectionInformation information)
        {
            string database;
            if (!ConnectionManager.ParseConnectionString(information).TryGetValue("Database", out database))
            {
                _logger.Error("Can not find database name in connection string.");
                throw new InvalidOperationException("Connection information doesn`t contain database name");
            }
            return database;
        }

        /// <summary>
        /// As GetDatabaseName, but null when the name can't be read.
        /// </summary>
        public virtual string TryGetDatabaseName(ConnectionInformation information)
        {
            try
            {
                return GetDatabaseName(information);
            }
            catch (Exception exception) when (!CriticalExceptions.IsCriticalSystemException(exception))
            {
                _logger.Debug("Can not get database name.", exception);
                return null;
            }
        }

        public virtual bool IsDatabaseExists(ConnectionInformation information, string name)
        {
            throw new NotSupportedException(string.Format("Database type `{0}` can't check a database.", Name));
        }

        public virtual bool IsDatabaseExists(ConnectionInformation information, string name, bool oldbehaviour)
        {
            return IsDatabaseExists(information, name);
        }

        /// <summary>
        /// Queries returning the database size; ConnectionManager takes the first positive one.
        /// </summary>
        public virtual string[] GetDatabaseSizeQuery(ConnectionInformation information)
        {
            return new string[0];
        }

        public virtual void CreateDBFromScript(string dbName, bool createDatabase, ConnectionInformation info, bool isMeta)
        {
            throw new NotSupportedException(string.Format("Database type `{0}` can't create a database.", Name));
        }

        public virtual void CreateInsightDBFromScript(string dbName, bool createDatabase, ConnectionInformation info)
        {
            throw new NotSupportedException(string.Format("Database type `{0}` can't create a database.", Name));
        }

        public virtual void CreateMultiTenantDBFromScript(string dbName, bool createDatabase, ConnectionInformation info)
        {
            throw new NotSupportedException(string.Format("Database type `{0}` can't create a database.", Name));
        }

        public virtual void CreateEmptyDatabase(ConnectionInformation connection, string dbName)
        {
            throw new NotSupportedException(string.Format("Database type `{0}` can't create a database.", Name));
        }

        public virtual void DropDatabase(ConnectionInformation connection, string text)
        {
            throw new NotSupportedException(string.Format("Database type `{0}` can't drop a database.", Name));
        }

        public virtual void DropAllTables(string dbName, ConnectionInformation info)
        {
            throw new NotSupportedException(string.Format("Database type `{0}` can't drop tables.", Name));
        }

        #endregion

        #region Exceptions

        public virtual bool IsDeadLockException(Exception exception, ConnectionInformation connectionInformation)
        {
            return GetProvider(connectionInformation).IsDeadlockException(exception, connectionInformation);
        }

        public virtual bool IsTransientException(Exception exception, ConnectionInformation connectionInformation)
        {
            return GetProvider(connectionInformation).IsTransient(exception);
        }

        #endregion
    }
}
