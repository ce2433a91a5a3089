/*
 * Provides the base for classes whose attributed methods carry out database update steps, plus
 * helpers those steps share. prefix loads the stored containers for a version descriptor's
 * categories, and postfix takes that same list back and writes it out, so the list returned by
 * prefix is the one to change and pass on. Script0 routes the first step to InitDatabase, which
 * subclasses override. ChangeColumnType and ChangeColumnsType change column types by copying data
 * through temporary columns inside the given transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts.Helpers;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataBaseManager.Schemas;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.DBMetadata;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    /// <summary>
    /// Main class to for working with updating scripts.
    /// </summary>
    public class BaseScriptsContainer : IScriptContainer
    {
        protected EDBType _dbType;
        protected readonly UpdaterContext _context;

        /// <summary>
        /// Type of database for which update will be executed
        /// </summary>
        public EDBType DBType => _dbType;

        /// <summary>
        /// Context of updater.
        /// </summary>
        public UpdaterContext Context => _context;

        /// <summary>
        /// Protected, so only subclasses create a container; the database type and updater context
        /// they pass are kept for their scripts.
        /// </summary>
        protected BaseScriptsContainer(EDBType aDbType, UpdaterContext context)
        {
            _dbType = aDbType;
            _context = context;
        }
       
        public List<XMLContainer> prefix(ConnectionInformation connectionInformation, IDbTransaction transaction, DBVersionDescriptor descriptor)
        {
            // ToList runs the lazy Select before the using block disposes the repository that the
            // query reads from.
            using (var repo = new DBRepositoryWraper(connectionInformation, transaction))
            {
                return repo.GetContainers(descriptor.Categories).Select(cont => new XMLContainer(cont)).ToList();
            }
        }

        public void postfix(ConnectionInformation connectionInformation, IDbTransaction transaction, List<XMLContainer> containers)
        {
            using (var repo = new DBRepositoryWraper(connectionInformation, transaction))
            {
                // Flagged containers are deleted first, then every other one is saved even if
                // unchanged, so each container from prefix ends up either deleted or written back.
                foreach (var c in containers.Where(c => c.NeedRemove))
                {
                    repo.DeleteDocument(c.Container);
                }

                foreach (var c in containers.Where(c => !c.NeedRemove))
                {
                    repo.SaveDocument(c.Container);
                }
            }
        }


        /// <summary>
        /// Only hands off to InitDatabase, which does nothing here unless a subclass overrides it.
        /// </summary>
        [SQLUpdateScript("0", "5.0.0")]
        public void Script0(ConnectionInformation aConnectionInformation, IDbTransaction aTransaction)
        {
            InitDatabase(aConnectionInformation, aTransaction);
        }

        /// <summary>
        /// Initial database.
        /// It need only for first version, when database is created base on updating SQLs.
        /// </summary>
        /// <param name="information">Information about connection to database.</param>
        /// <param name="transaction">Using transaction.</param>
        protected virtual void InitDatabase(ConnectionInformation information, IDbTransaction transaction) { }

        /// <summary>
        /// Nothing happens if the column is absent (names compared exactly) or already has
        /// columnType. Example: changing PRICE from Int32 to Decimal adds a Decimal column under a
        /// temporary name, copies PRICE into it for every row, drops PRICE, then renames the
        /// temporary column to PRICE.
        /// </summary>
        protected static void ChangeColumnType(ConnectionInformation connectionInfo, IDbTransaction transaction, 
                                               string tableName, string columnName, DbType columnType)
        {
            var tableSchema = ConnectionManager.GetSchema(connectionInfo);
            var columns = tableSchema.GetTableFields(connectionInfo, tableName, transaction).Columns.OfType<DBColumn>();
            var columnSchema = columns.FirstOrDefault(c => c.ColumnName == columnName);
            if (columnSchema != null && columnSchema.Type != columnType)
            {
                // The temporary name is the first 30 of the 32 hex digits of a new GUID, which in
                // practice does not clash with existing column names.
                var tmpColumn = Guid.NewGuid().ToString("N").Substring(0, 30);
                SqlAlterTable alterTable = new SqlAlterTable(tableName, SqlColumnOperation.Add);
                alterTable.AddColumn(tmpColumn, columnType);
                SqlQueryExecutor.ExecuteNonQuery(connectionInfo, alterTable, transaction);

                try
                {
                    // The UPDATE has no condition, so every row gets the old column's value in the
                    // temporary column.
                    SqlUpdate update = new SqlUpdate(tableName);
                    // append to tmp column with owerwriting new type
                    update.AddColumn(new SqlColumn(update.Table, tmpColumn, DbType.Object, true), new SqlColumn(update.Table, columnName, DbType.Object, true));
                    SqlQueryExecutor.ExecuteNonQuery(connectionInfo, update, transaction);
                }
                finally
                {
                    // In a finally block, so the original column is dropped whether or not the
                    // copy succeeded.
                    var alterAfterData = new SqlAlterTable(tableName, SqlColumnOperation.Drop);
                    alterAfterData.AddColumn(columnName);
                    SqlQueryExecutor.ExecuteNonQuery(connectionInfo, alterAfterData, transaction);
                }

                // The rename has to come after the drop, since the original name is only free once
                // that column is gone.
                SqlRenameColumn rename = new SqlRenameColumn(tableName, tmpColumn, columnName, columnType, 1);
                SqlQueryExecutor.ExecuteNonQuery(connectionInfo, rename, transaction);
            }
        }

        /// <summary>
        /// Entries naming absent columns, or columns already of the wanted type, are skipped: {A:
        /// Int64, B: String} on a table where A is Int32 and B is String touches only A. All
        /// temporary columns are added first, one UPDATE copies them all, then the originals are
        /// dropped and renamed over.
        /// </summary>
        protected static void ChangeColumnsType(ConnectionInformation connectionInfo, IDbTransaction transaction, 
                                               string tableName, Dictionary<string, DbType> columnTypeByName)
        
        {
            var tableSchema = ConnectionManager.GetSchema(connectionInfo);
            var columns = tableSchema.GetTableFields(connectionInfo, tableName, transaction).Columns.OfType<DBColumn>();
            // ToDictionary throws if the schema reports two columns with the same name.
            var tableColumns = columns.ToDictionary(c => c.ColumnName);
            // find columns, which need rename
            var forRename = columnTypeByName.Where(c => tableColumns.ContainsKey(c.Key) && tableColumns[c.Key].Type != c.Value).ToArray();
            if (forRename.Length > 0)
            {
                // Keeps each original name's temporary name so the add, copy, drop and rename
                // steps all refer to the same column.
                var tmpNameColumns = new Dictionary<string, string>();
                foreach (var column in forRename)
                {
                    var tmpColumn = Guid.NewGuid().ToString("N").Substring(0, 30);
                    tmpNameColumns.Add(column.Key, tmpColumn);

                    SqlAlterTable alterTable = new SqlAlterTable(tableName, SqlColumnOperation.Add);
                    alterTable.AddColumn(tmpColumn, column.Value);
                    SqlQueryExecutor.ExecuteNonQuery(connectionInfo, alterTable, transaction);
                }

                SqlUpdate update = new SqlUpdate(tableName);
                foreach (var column in forRename)
                {
                    // append to tmp column with owerwriting new type
                    update.AddColumn(new SqlColumn(update.Table, tmpNameColumns[column.Key], DbType.Object, true), new SqlColumn(update.Table, column.Key, DbType.Object, true));
                }
                try
                {
                    SqlQueryExecutor.ExecuteNonQuery(connectionInfo, update, transaction);
                }
                finally
                {
                    foreach (var column in forRename)
                    {
                        var alterAfterData = new SqlAlterTable(tableName, SqlColumnOperation.Drop);
                        alterAfterData.AddColumn(column.Key);
                        SqlQueryExecutor.ExecuteNonQuery(connectionInfo, alterAfterData, transaction);
                    }
                }

                foreach (var column in forRename)
                {
                    SqlRenameColumn rename = new SqlRenameColumn(tableName, tmpNameColumns[column.Key], column.Key, column.Value, 1);
                    SqlQueryExecutor.ExecuteNonQuery(connectionInfo, rename, transaction);
                }
            }
        }


        /// <summary>
        /// Created from the base type, so subclasses log under this type's name.
        /// </summary>
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(BaseScriptsContainer));
    }
}
