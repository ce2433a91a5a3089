/*
 * Creates and drops temporary data load tables, and keeps a registry table called
 * InsightDataLoadTables that records each one by name, batch id and creation time.
 * CreateDataLoadTable picks an unused name, inserts the registry row and then creates the table
 * through TableUpdaterUtil. DropDataLoadTable drops the table first and then deletes its registry
 * row. GetExistingDataLoadTables reads every registry row back as DataLoadTable objects, which the
 * DataLoadTable overload of the drop method accepts. Each SQL statement takes its table and column
 * objects from a new DataLoadTables instance.
 */
using System;
using System.Collections.Generic;
using System.Data;

using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DashboardServer.Common
{
  public static class DataLoadTableProvider
  {
    #region CreateDataLoadTable

    public static TableDescription CreateDataLoadTable(IDimensionItemsHolder holder, IReadDocumentStorage storage, Guid sessionId,
      ConnectionInformation connectionInformation, IDbConnection connection = null, bool createIdColumn = false)
    {
      if (holder == null)
        throw new ArgumentNullException("holder");

      if (connectionInformation == null)
        throw new ArgumentNullException("connectionInformation");

      // Uses the first 8 characters of the session Guid's default string, which are hex digits
      // before the first hyphen. For example, session 1a2b3c4d-... with DBName "Sales" gives
      // "DL_1a2b3c4d_Sales".
      string core = string.Format("DL_{0}_{1}", sessionId.ToString().Substring(0, 8), holder.DBName);
      string tableName;

      // Generates a name from the same core again until IsTableExist reports that no table of that
      // name exists. The optional connection is passed through to that check.
      do
      {
        tableName = QueryExtensions.GenerateTableName(connectionInformation.DatabaseType, core);
      } while (ConnectionManager.IsTableExist(connectionInformation, tableName, connection));

      var ret = new TableDescription(tableName);

      // The registry row is written before the table itself is created. The session id is stored
      // as its BatchId.
      AddTableToList(ret.TableName, sessionId, connectionInformation, connection);
      TableUpdaterUtil.CreateTableWithoutIndexes(holder, storage, connectionInformation, ret, connection, createIdColumn);
      return ret;
    }


    static void AddTableToList(string tableName, Guid sessionId, ConnectionInformation connectionInformation,
      IDbConnection connection = null)
    {
      var table = new DataLoadTables();
      // CreationTime is given as a SqlFunction rather than a .NET DateTime value.
      var now = new SqlFunction("CURRENT_DATETIME");

      // AddValue calls must follow this column order: table name, batch id, creation time.
      var insert = new SqlInsert(table.Table, table.TableName, table.BatchId, table.CreationTime);
      insert.AddValue(tableName);
      insert.AddValue(sessionId);
      insert.AddValue(now);
      SqlQueryExecutor.ExecuteNonQuery(connectionInformation, insert, connection, null);
    }

    #endregion CreateDataLoadTable

    #region DropDataLoadTable

    public static void DropDataLoadTable(string tableName, ConnectionInformation connectionInformation,
      IDbConnection connection = null)
    {
      if (string.IsNullOrEmpty(tableName))
        throw new ArgumentNullException("tableName");

      if (connectionInformation == null)
        throw new ArgumentNullException("connectionInformation");

      // Teradata uses a different DropTable overload from every other database type. The other
      // types pass null for the third argument.
      if (connectionInformation.DatabaseType == EDatabaseType.Teradata)
        TableUpdaterUtil.DropTable(tableName, connection, connectionInformation);
      else
        TableUpdaterUtil.DropTable(connectionInformation, tableName, null, connection);

      // This runs only after DropTable returns. If the drop throws, the registry row is kept.
      RemoveTableFromList(tableName, connectionInformation, connection);
    }

    static void RemoveTableFromList(string tableName, ConnectionInformation connectionInformation,
      IDbConnection connection = null)
    {
      var table = new DataLoadTables();
      // The operands read in order as column, operator and constant, which forms the filter
      // TableName = tableName.
      ISqlOperand[] criteriaOperands = new ISqlOperand[]
      {
        table.TableName,
        SqlOperator.Equal,
        new SqlConstant(tableName)
      };

      var delete = new SqlDelete(table.Table, criteriaOperands);
      SqlQueryExecutor.ExecuteNonQuery(connectionInformation, delete, connection, null);
    }

    #endregion DropDataLoadTable

    #region Auxiliary structures

    /// <summary>
    /// Maps the InsightDataLoadTables registry table and its three columns for the SQL builders.
    /// </summary>
    class DataLoadTables
    {
      public DataLoadTables()
      {
        Table = new SqlTable("InsightDataLoadTables");
        TableName = new SqlColumn(Table, "TableName", DbType.Object);
        BatchId = new SqlColumn(Table, "BatchId", DbType.Object);
        CreationTime = new SqlColumn(Table, "CreationTime", DbType.Object);
      }

      public SqlTable Table { get; }
      public SqlColumn TableName { get; }
      public SqlColumn BatchId { get; }
      public SqlColumn CreationTime { get; }
    }
    #endregion Auxiliary structures

    #region DataLoadTables
    /// <summary>
    /// Has no filter, so it returns every registered table. The list is empty if the registry has
    /// no rows.
    /// </summary>
    public static List<DataLoadTable> GetExistingDataLoadTables(ConnectionInformation connectionInformation)
    {
      if (connectionInformation == null)
        throw new ArgumentNullException("connectionInformation");

      var table = new DataLoadTables();
      var query = new SqlSelect(table.Table, new SqlColumn[] { table.TableName, table.BatchId, table.CreationTime });

      // The using block disposes the reader even if a read throws.
      using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(connectionInformation, query))
      {
        var retval = new List<DataLoadTable>();
        while (reader.Read())
        {
          // The ordinals 0, 1 and 2 match the column order of the select above.
          var tableName = reader.GetString(0);
          var batchId = reader.GetGuid(1);
          var creationTime = reader.GetDateTime(2);

          retval.Add(new DataLoadTable(tableName, batchId, creationTime));
        }

        return retval;
      }
    }

    public static void DropDataLoadTable(DataLoadTable table, ConnectionInformation connectionInformation)
    {
      if (table == null)
        throw new ArgumentNullException("table");

      // Passes no connection. The null check on connectionInformation happens in the called
      // overload.
      DropDataLoadTable(table.TableName, connectionInformation, null);
    }
    #endregion DataLoadTables
  }
}
