/*
 * Reads Sybase catalog metadata: table and view names come from sysobjects queries filtered by
 * object type and an optional LIKE mask, and columns come from a query that returns no rows, read
 * through the reader's schema table. Schemas are not queried, so a single empty schema name is
 * reported and the owner part of a mask is dropped. AddEntityColumn separately maps numeric type
 * code strings to DbType values.
 */
namespace IxbeDor.Insight.DataBaseManager.Schemas.Implementation
{
  using System;
  using System.Collections.Generic;
  using System.Data;

  using log4net;

  using IxbeDor.Insight.DBCore;

  public class SyBaseSchema : BaseSchema
  {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(SyBaseSchema));

    /// <summary>
    /// The getViews flag chooses between these two queries: the first also accepts type 'V', the
    /// second only type 'U'.
    /// </summary>
    private string TableAndViewListQuery = "select '', name from sysobjects where type='U' or type='V'";
    private string TablesOnlyListQuery = "select '', name from sysobjects where type='U'";
    /// <summary>
    /// Lists name, type and length of each syscolumns row joined to the sysobjects entry whose name
    /// fills {0}; it backs TableFieldsListQuery.
    /// </summary>
    private string tablesOnlyListQuery = "select a1.name, a1.type, a1.length from syscolumns as a1 inner join (select * from sysobjects where name ='{0}') as a2 on a1.id=a2.id";

    /// <summary>
    /// The masked lookup always includes both object types, unlike the flag-driven list queries
    /// above.
    /// </summary>
    private string TableListMaskQuery = "select '', name from sysobjects where (type='U' or type='V') and name LIKE '{0}'";

    protected override string TableFieldsListQuery => this.tablesOnlyListQuery;

    protected override string OwnerCheckQuery => "";

    protected override string SchemaQuery => "";

    public override string[] GetDataBaseSchemas(ConnectionInformation information, IDbTransaction transaction)
    {
        // Returns a one-element array holding an empty name without querying; SchemaQuery is empty
        // as well.
        return new[] { "" };
    }

    public override string[] GetDataBaseTableNames(ConnectionInformation connectionInfo, List<string> schemas, bool getViews, IDbTransaction transatcion)
    {
        string q = getViews ? this.TableAndViewListQuery : this.TablesOnlyListQuery;
        return this.GetDataBaseTableNames(connectionInfo, q, schemas, transatcion);
    }

    public override string[] GetDataBaseTableNames(string tableMask, ConnectionInformation connectionInfo, IDbTransaction transaction)
    {
        tableMask = tableMask.Replace('*', '%');
        string owner;
        // The owner returned by ParseTableName is ignored; only the escaped name part reaches the
        // LIKE filter.
        tableMask = this.EscapeName(DBManager.ParseTableName(connectionInfo, tableMask, out owner));
        string q = string.Format(this.TableListMaskQuery, tableMask);
        return this.GetDataBaseTableNames(connectionInfo, q, null, transaction);
    }

    protected override void AddEntityColumn(IDbTransaction connection, DBTable entityTable, string columnName, string columnType, int columnLength)
    {
          // Int32.Parse throws on a non-numeric code, which ends the call before any column is
          // added.
          int t = Int32.Parse(columnType);
          // Codes not listed below keep this String default; e.g. "15" matches no case and yields
          // a String column.
          DbType dataType = DbType.String;
        switch (t)
        {
            case 50:
                dataType = DbType.Boolean;
                break;
            case 39:
            case 47:
            case 135:
            case 155:
                dataType = DbType.String;
                break;
            case 49:
            case 51:
            case 58:
            case 61:
            case 111:
            case 123:
            case 147:
            case 187:
            case 188:
            case 189:
            case 190:
                dataType = DbType.DateTime;
                break;
            case 34:
            case 37:
            case 45:
                dataType = DbType.Binary;
                break;
            case 55:
            case 59:
            case 60:
            case 62:
            case 106:
            case 109:
            case 110:
            case 122:
                dataType = DbType.Double;
                break;
            case 38:
            case 48:
            case 52:
            case 56:
            case 63:
            case 65:
            case 66:
            case 67:
            case 68:
            case 108:
            case 191:
                dataType = DbType.Int32;
                break;
            case 35:
            case 174:
                dataType = DbType.Xml;
                break;
        }

      DBColumn column = new DBColumn(columnName, dataType, columnName, columnLength);

      entityTable.Columns.Add(column);
    }

    public override DBTable GetTableFields(ConnectionInformation information, string tableName, IDbTransaction transaction, string owner = null)
    {
      // The owner argument is not used, so the table is looked up by name alone; any failure
      // leaves the returned table with the columns read so far, possibly none.
      DBTable res = new DBTable(tableName);
      this.GetTableFields(information, transaction, res);
      return res;
    }

    protected virtual void GetTableFields(ConnectionInformation connectionInfo, IDbTransaction connection, DBTable entityTable)
    {
      IDataReader rdr = null;
      try
      {

        var queryTemplate = QueryTemplateLoader.Instance.QueryTemplate(connectionInfo.DatabaseTypeName);
        string formattedTableName = queryTemplate.GetFormattedTableName(new ExternalQueryTemplateValue(connectionInfo, EscapeName(entityTable.Name), null, null, false));

        // The always-false condition makes the reader return no rows, so only the column schema is
        // fetched.
        var query = $"SELECT * FROM {formattedTableName} WHERE 0 = 1";
        rdr = SqlDirectQueryExecutor.ExecuteReader(connectionInfo, query, connection, null);

        DataTable schemaTable = rdr.GetSchemaTable();

        if (schemaTable != null)
        {
              foreach (DataRow schemaRow in schemaTable.Rows)
              {
                  // ColumnName, ColumnSize and ProviderType are standard columns of a reader's
                  // schema table; spaces are trimmed from each before use.
                  string columnName = schemaRow["ColumnName"].ToString().Trim(new[] { ' ' });

                  string length = schemaRow["ColumnSize"].ToString().Trim(new[] { ' ' });

                  int columnDataType = Convert.ToInt32(schemaRow["ProviderType"].ToString().Trim(new[] { ' ' }));

                  DBColumn line = new DBColumn(columnName, connectionInfo, columnDataType,
                      ConnectionManager.GetProvider(connectionInfo).GetColumnTypeName(columnDataType), Convert.ToInt32(length));

                  entityTable.Columns.Add(line);
              }
        }
      }
      catch (Exception e)
      {
            // Errors are logged and swallowed so the caller still receives the table object.
            _logger.Error("Could not get table fields", e);
      }
      finally
      {
        // The reader is closed on both success and failure; it is still null if the query itself
        // threw.
        if (rdr != null)
        {
          rdr.Close();
        }
      }
    }
  }
}
