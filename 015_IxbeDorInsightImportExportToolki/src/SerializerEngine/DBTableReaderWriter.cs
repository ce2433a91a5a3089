using System;
using System.Data;
using System.Linq;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine
{
    /// <summary>
    /// Reads the rows of a table for export and creates and fills tables on import, through the
    /// SQL layer of the connection's database.
    /// </summary>
    internal sealed class DBTableReaderWriter
    {
        public DBTableReaderWriter(ConnectionInformation connectionInformation)
        {
            if (connectionInformation == null)
                throw new ArgumentNullException("connectionInformation");
            ConnectionInformation = connectionInformation;
        }

        public ConnectionInformation ConnectionInformation { get; }

        public int GetTableRowsCount(string table)
        {
            var select = new SqlSelect(table, new SqlFunction("COUNT", SqlConstant.Star));
            return Convert.ToInt32(ConnectionInformation.ExecuteScalar(select));
        }

        /// <summary>
        /// The table's rows with the entity's columns in the entity's order; the reader holds its
        /// own connection until disposed.
        /// </summary>
        public ReaderWrapper ReadData(string table, EntityTable entityTable)
        {
            var select = new SqlSelect(table, entityTable.EntityColumns.Select(column => column.ColumnName).ToArray());
            return ConnectionInformation.ExecuteReaderDirect(select);
        }

        /// <summary>
        /// Creates the table; an existing one is dropped first when overwrite is set and kept
        /// (rows are added to it) otherwise.
        /// </summary>
        public void CreateTable(EntityTable table, IDbTransaction transaction, bool overwrite)
        {
            var create = new SqlCreateTable(table.TableName, overwrite) { CreateIfNotExists = !overwrite };
            foreach (var entityColumn in table.EntityColumns)
            {
                var column = create.AddColumn(entityColumn.ColumnName, entityColumn.DbType, entityColumn.Length);
                column.UdtType = entityColumn.UdtType;
                column.SpecialType = entityColumn.SpecialType;
            }
            ConnectionInformation.ExecuteNonQuery(create, transaction);
        }

        public void InsertData(SqlInsert insert, IDbTransaction transaction)
        {
            ConnectionInformation.ExecuteNonQuery(insert, transaction);
        }

        public void InsertData(SqlFastInsert insert, IDbTransaction transaction)
        {
            if (insert.RowsCount == 0)
                return;
            ConnectionInformation.ExecuteNonQuery(insert, transaction);
        }
    }
}
