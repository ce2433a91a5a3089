using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Runtime.Serialization;


using log4net;

using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
  /// <summary>
  /// Represents Database Table info used by contolling engines
  /// </summary>
  [DebuggerDisplay(@"{TableName}")]
  [DataContract]
  public class EntityTable
  {
    #region Private Fields

    /// <summary>
    /// List of DataStorageColumn
    /// </summary>
    private List<EntityColumn> _entityColumns = new List<EntityColumn>();

    /// <summary>
    /// Name of the logical database table
    /// </summary>
    private string _tableName;
    #endregion

    #region Private Static Fields

    private static readonly ILog _logger = LogManager.GetLogger(typeof(EntityTable));
    #endregion

    #region Public Fields

    /// <summary>
    /// Not a DataMember, so the data contract serializer drops it; a deserialized table has no id
    /// and GetTable falls back to matching by name.
    /// </summary>
    public string DocumentID = null;
    #endregion

    #region Public Constructor

    /// <summary>
    /// Parameterless public Constructor
    /// </summary>
    public EntityTable()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityTable"/> class.
    /// </summary>
    /// <param name="tableName">Name of the table.</param>
    /// <param name="friendlyName">Name of the friendly.</param>
    public EntityTable(string tableName, string friendlyName)
    {
      _tableName = tableName;
      FriendlyName = friendlyName;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets the table with same name as given table.
    /// </summary>
    /// <typeparam name="TableType"></typeparam>
    /// <param name="tables">The tables.</param>
    /// <param name="aTable">A table.</param>
    /// <returns></returns>
    public static EntityTable GetTable<TableType>(IEnumerable<TableType> tables, TableType aTable) where TableType : EntityTable
    {
      if (aTable == null)
      {
        return null;
      }
      
      foreach (TableType table in tables)
      {
        if (table == null)
        {
          continue;
        }
        // This is decided by aTable on every pass. An id that is set and is not the empty GUID's
        // string form matches by id only, never by name; otherwise names are compared
        // case-sensitively. The first match wins, null entries are skipped, and tables itself must
        // not be null.
        if (!string.IsNullOrEmpty(aTable.DocumentID) && aTable.DocumentID != Guid.Empty.ToString())
        {
          if (aTable.DocumentID == table.DocumentID)
            return table;
        }
        else
        {
          if (table._tableName == aTable._tableName)
            return table;
        }
      }
      return null;
    }

    /// <summary>
    /// Gets the entity column.
    /// </summary>
    /// <param name="columnName">Name of the column.</param>
    /// <returns></returns>
    public EntityColumn GetEntityColumn(string columnName)
    {
      string colName = string.Empty;
      string field = string.Empty;
      foreach (EntityColumn column in _entityColumns)
      {
        // Double quotes are stripped from both sides, so a quoted name matches its unquoted form;
        // comparison stays case-sensitive and the first match is returned.
        colName = column.ColumnName.Replace("\"", "");
        field = columnName.Replace("\"", "");
        if (colName == field)
        {
          return column;
        }
      }
      return null;
    }

    /// <summary>
    /// Add and return column in current table.
    /// </summary>
    /// <param name="entityColumn">New column to be added.</param>
    /// <returns>Index of newly added column in column collection of current table.</returns>
    public virtual int AddColumn(EntityColumn entityColumn)
    {
      EntityColumns.Add(entityColumn);
      // Index of the appended column, e.g. 3 when three columns were already present.
      return EntityColumns.Count - 1;
    }

    /// <summary>
    /// Adds a column in the current table.
    /// </summary>
    /// <param name="name">Name of the new column.</param>
    /// <param name="dbType">Type of the column.</param>
    /// <returns>Created column.</returns>
    public virtual EntityColumn AddColumn(string name, DbType dbType)
    {
      return new EntityColumn(this, name, dbType, name);
    }


    /// <summary>
    /// Adds a column in the current table.
    /// </summary>
    /// <param name="name">Name of the new column.</param>
    /// <param name="dbType">Type of the column.</param>
    /// <param name="path"></param>
    /// <returns>Created column.</returns>
    public virtual EntityColumn AddColumn(string name, DbType dbType, string path)
    {
      // Path is set after construction, so the constructor sees only the name.
      return new EntityColumn(this, name, dbType, name) { Path = path };
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets EntityColumns
    /// </summary>

    [DataMember]
    public List<EntityColumn> EntityColumns
    {
      get
      {
        return _entityColumns;
      }
      // Replacing the list does not update the columns' ParentTable; call SetParent afterwards, as
      // after deserialization. A null list makes GetEntityColumn and SetParent throw.
      set
      {
        _entityColumns = value;
      }
    }

    /// <summary>
    /// Gets or sets TableName
    /// </summary>
    [DataMember]
    public string TableName
    {
      get
      {
        return _tableName;
      }
      set
      {
        _tableName = value;
      }
    }

    [DataMember]
    public string FriendlyName { get; set; }

    #endregion
    #region Other Public Methods And Functions

    public static EntityTable GetEntityTable(DBTable table)
    {
      // The database name serves as both table name and friendly name.
      EntityTable currentTable = new EntityTable(table.Name, table.Name);
      foreach (DBColumn column in table.Columns)
      {
        EntityColumn entityColumn;
        var eType = GetEType(column);
        if (column.Connection == null)
        {
          // Only columns without a connection carry a length; a UDT column is built as
          // DbType.Object with its type representation, ignoring eType.
          if (column.SQLDbType != System.Data.SqlDbType.Udt)
            entityColumn = new EntityColumn(currentTable, column.ColumnName, eType) { Length = column.ColumnLength };
          else
            entityColumn = new EntityColumn(currentTable, column.ColumnName, DbType.Object, column.TypeRepresentation) { UdtType = column.TypeRepresentation, Length = column.ColumnLength };
        }
        else
          entityColumn = new EntityColumn(currentTable, column.ColumnName, eType);
        // An unmapped type is only logged; building continues and the table is still returned.
        if (entityColumn.ColumnType == null)
        {
          _logger.ErrorFormat("Couldn't map Database type. (Table: {0}; Column: {1}; TypeNumber: {2};)", entityColumn.ParentTable.TableName, entityColumn.ColumnName, column.ColumnTypeIndex);
        }
      }
      return currentTable;
    }

    public static IxbeDor.Insight.Common.ETypeKind? GetEType(IxbeDor.Insight.DBCore.DBColumn column)
    {
      if (column.Connection == null)
      {
        // A known SqlDbType takes precedence in both branches; without one, a column with no
        // connection maps from its Type and a connected one from provider name and type index.
        if (column.SQLDbType == null)
          return TypeConversion.GetColumnTypeKind(column.Type);
        else if (column.SQLDbType == System.Data.SqlDbType.Udt)
        {
          return IxbeDor.Insight.Common.ETypeKind.Binary;
        }
        else
          return IxbeDor.Insight.Common.TypeUtils.TypeConversion.GetColumnTypeKind(IxbeDor.Insight.Common.TypeUtils.TypeConversion.ConvertSQLToDbType((SqlDbType)column.SQLDbType));
      }
      else
      {
        if (column.SQLDbType == null)
          return IxbeDor.Insight.Common.TypeUtils.TypeConversion.GetColumnType(column.Connection.ProviderName, column.ColumnTypeIndex);
        else
          return IxbeDor.Insight.Common.TypeUtils.TypeConversion.GetColumnTypeKind(IxbeDor.Insight.Common.TypeUtils.TypeConversion.ConvertSQLToDbType((SqlDbType)column.SQLDbType));
      }
    }



    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return TableName;
    }


    /// <summary>
    /// Set parent for all columns.
    /// </summary>
    public void SetParent()
    {
      foreach (var entityColumn in _entityColumns)
      {
        entityColumn.ParentTable = this;
      }
    }

    #endregion
  };
}
