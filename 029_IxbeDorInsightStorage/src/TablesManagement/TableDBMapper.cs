/*
 * Turns EntityTable definitions into SQL query objects, either a create table with its indexes or
 * a drop table. It runs them through SQLQueryExecutor inside the caller's transaction. It then
 * keeps ConnectionManager's table-name list in step, inserting names after creating and deleting
 * them after dropping. When asked to overwrite, the create path checks whether the table exists
 * and drops it first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using log4net;

namespace IxbeDor.Insight.Storage.TablesManagement
{
    public class TableDBMapper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TableDBMapper));

        /// <summary>
        /// Only leading and trailing quote and bracket characters are removed, e.g. "[Sales]"
        /// becomes "Sales" and "'Orders'" becomes "Orders".
        /// </summary>
        private static string GetRawTableName(string tableName)
        {
            return tableName.Trim(new[] { '\"', '\'', '[', ']' });
        }

        public static bool IsTableExist(IDbTransaction transaction, string tableName, ConnectionInformation info)
        {
            tableName = GetRawTableName(tableName);
            return ConnectionManager.IsTableExist(info, tableName, null, transaction);
        }

        /// <summary>
        /// If the table exists and overwriteExisted is false, nothing runs. If it is true, the drop
        /// and the new create share the given transaction.
        /// </summary>
        public static void CreateTable(EntityTable tableRoot, IDbTransaction transaction, IDbConnection connection, bool overwriteExisted, ConnectionInformation databaseName)
        {
            var tableExist = IsTableExist(transaction, tableRoot.TableName, databaseName);

            if (!tableExist || overwriteExisted)
            {
                if (tableExist)
                {
                    DropTable(tableRoot.TableName, connection, transaction, databaseName);
                }
                CreateTable(tableRoot, transaction, databaseName);
            }
        }

        /// <summary>
        /// Builds all queries first, executes them in order, and only then registers the table
        /// name; the executed list is returned to the caller.
        /// </summary>
        public static IEnumerable<ISQLQuery> CreateTable(EntityTable tableRoot, IDbTransaction transaction, ConnectionInformation information)
        {
            var tablesCreate = new List<ISQLQuery>();
            var tablesName = new List<string>();
            CreateTable(tableRoot, ref tablesCreate, ref tablesName);
            tablesCreate.ForEach(query => SQLQueryExecutor.ExecuteNonQuery(information, query, transaction));
            ConnectionManager.InsertTableName(tablesName, information, transaction);
            return tablesCreate;
        }

        /// <summary>
        /// Builds the queries without running them: the create-table query comes first, then
        /// indexes in column order.
        /// </summary>
        public static List<ISQLQuery> CreateSingleTable(EntityTable table)
        {
            var queries = new List<ISQLQuery>();

            var create = new CreateTable(table.TableName, true);
            queries.Add(create);
            CreateIndex createIndex = null;
            foreach (EntityColumn col in table.EntityColumns)
            {
                var c = create.AddColumn(col.ColumnName, (DbType)col.DbType);
                if (!string.IsNullOrEmpty(col.SpecialType))
                {
                    c.SpecialType = col.SpecialType;
                }
                c.Length = col.Length;
                bool isClusterIndex = col.IsClusterIndex;
                if (col.IsKeyField)
                {
                    // All key columns share one index, named by GetKeyName from the table name.
                    // Its clustered flag comes from the first key column. Example: key columns Id
                    // and Date give one index on (Id, Date).
                    if (createIndex == null)
                    {
                        createIndex = new CreateIndex(StorageSchemaDefinition.GetKeyName(table.TableName), table.TableName);
                        queries.Add(createIndex);
                        createIndex.IsClustered = isClusterIndex;
                    }

                    createIndex.Columns.Add(new SQLColumn(createIndex.Table, col.ColumnName));
                }
                // Each indexed column gets its own single-column index, named from IndexName or,
                // when that is empty, from the column name. So a column that is both key and
                // indexed appears in two indexes.
                if (col.IsIndexedField)
                {
                    string indexName = col.ColumnName;
                    if (!string.IsNullOrEmpty(col.IndexName))
                    {
                        indexName = col.IndexName;
                    }

                    var index = new CreateIndex(StorageSchemaDefinition.GetKeyName(indexName, table.TableName), table.TableName);
                    queries.Add(index);
                    index.AddColumn(col.ColumnName);
                    index.IsClustered = isClusterIndex;
                }
                // UdtType is copied only for DbType.Object columns; Length is copied for every
                // column.
                if (col.DbType == DbType.Object)
                {
                    c.UdtType = col.UdtType;
                }
            }
            return queries;
        }

        /// <summary>
        /// The ref lists are never replaced, only appended to, so the caller can gather queries and
        /// names for several tables.
        /// </summary>
        public static void CreateTable(EntityTable table, ref List<ISQLQuery> tablesCreate, ref List<string> tablesName)
        {
            tablesName.Add(table.TableName);
            tablesCreate.AddRange(CreateSingleTable(table));
        }

        public static void DropTable(string table, IDbConnection connection, IDbTransaction transaction, ConnectionInformation aConnectionInformation)
        {
            var tablesDrop = new List<ISQLQuery>();
            var names = new List<string>();

            List<ISQLQuery> drop = tablesDrop;
            // The ref call fills tablesDrop through the local alias drop, so tablesDrop holds the
            // drop query when it is executed next.
            DropTable(table, ref drop, aConnectionInformation, ref names);

            tablesDrop.ForEach(query => SQLQueryExecutor.ExecuteNonQuery(aConnectionInformation, query, transaction));

            ConnectionManager.DeleteTableName(names, aConnectionInformation, transaction);
        }

        /// <summary>
        /// The name is stripped before it is recorded and put into the DropTable query, so the name
        /// given to DeleteTableName has no quotes or brackets.
        /// </summary>
        internal static void DropTable(string table, ref List<ISQLQuery> tablesDrop, ConnectionInformation aConnectionInformation, ref List<string> names)
        {
            string name = GetRawTableName(table);
            names.Add(name);
            var dropTableCommand = new DropTable(name);
            tablesDrop.Add(dropTableCommand);
        }
    }
}
