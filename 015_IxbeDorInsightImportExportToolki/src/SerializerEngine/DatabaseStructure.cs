using System;
using System.Data;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine
{
    /// <summary>
    /// The table structure of one database as the table serializer sees it: which tables exist,
    /// their columns, and the names and types a table file's columns get in this database.
    /// </summary>
    internal sealed class DatabaseStructure
    {
        private readonly ConnectionInformation _connectionInformation;

        public DatabaseStructure(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
                throw new ArgumentNullException("connectionInformation");
            _connectionInformation = connectionInformation;
        }

        public ConnectionInformation ConnectionInformation
        {
            get { return _connectionInformation; }
        }

        public bool IsTableExist(string table)
        {
            return ConnectionManager.IsTableExist(_connectionInformation, table);
        }

        /// <summary>
        /// The table's columns as the database schema reports them, in table order.
        /// </summary>
        public EntityTable GetTableEntity(string table)
        {
            var dbTable = ConnectionManager.GetSchema(_connectionInformation).GetTableFields(_connectionInformation, table);
            var entityTable = EntityTable.GetEntityTable(dbTable);
            for (int i = 0; i < entityTable.EntityColumns.Count; i++)
                entityTable.EntityColumns[i].ColumnIndex = i;
            return entityTable;
        }

        /// <summary>
        /// "owner.table" gives "table"; a name without owner is returned as it is.
        /// </summary>
        public string RemoveOwnerFromTableName(string table)
        {
            if (string.IsNullOrEmpty(table))
                return table;
            var index = table.LastIndexOf('.');
            return index < 0 ? table : table.Substring(index + 1);
        }

        /// <summary>
        /// The name a table of a file gets here: without identifier quotes.
        /// </summary>
        public string GetTableName(string table)
        {
            return table == null ? null : table.Replace("\"", "").Replace("`", "").Replace("[", "").Replace("]", "");
        }

        public string GetColumnName(string table, string column)
        {
            return column == null ? null : column.Replace("\"", "").Replace("`", "");
        }

        public string GetColumnName(EntityColumn column)
        {
            return GetColumnName(column.ParentTable == null ? null : column.ParentTable.TableName, column.ColumnName);
        }

        /// <summary>
        /// The type this database stores a column of the given type as; user-defined types stay
        /// Object.
        /// </summary>
        public DbType GetColumnType(string table, string column, DbType type)
        {
            if (type == DbType.Object)
                return type;
            return ConnectionManager.GetCompatibleDBType(type, _connectionInformation);
        }

        public DbType GetColumnType(EntityColumn column)
        {
            return GetColumnType(column.ParentTable == null ? null : column.ParentTable.TableName, column.ColumnName, column.DbType);
        }

        /// <summary>
        /// Fits a table read from a file to this database: columns numbered in file order and
        /// string lengths cut to the longest string the database stores.
        /// </summary>
        public EntityTable ConvertTable(EntityTable table)
        {
            var maxLength = ConnectionManager.GetMaxStringLength(_connectionInformation);
            for (int i = 0; i < table.EntityColumns.Count; i++)
            {
                var column = table.EntityColumns[i];
                column.ParentTable = table;
                column.ColumnIndex = i;
                if (column.Length > maxLength)
                    column.Length = maxLength;
            }
            return table;
        }
    }
}
