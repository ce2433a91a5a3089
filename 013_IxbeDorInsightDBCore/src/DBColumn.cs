namespace IxbeDor.Insight.DBCore
{
  using IxbeDor.Insight.DBCore.DBMetadata;
  using System;
  using System.Data;

  /// <summary>
  /// This class is used in handling database tables and their columns. This is the base for any database that 
  /// allows columns of a table to be inherited from anothe column. 
  /// </summary>
  [Serializable]
  public class DBColumn : DBItem
  {
    #region	:=: Internal class variables.
    /// <summary>Name of column.</summary>
    public readonly string ColumnName;

    /// <summary>Indicates the connection information of this column.</summary>
    public readonly ConnectionInformation Connection;

    /// <summary>Indicates the index of this column's data type object.</summary>
    public readonly int ColumnTypeIndex;

    /// <summary>String representation of this column's data type.</summary>
    public readonly string TypeRepresentation;

    /// <summary>Maximum allowable length of this column.</summary>
    public readonly int ColumnLength;

    /// <summary>Describes the data type of column. This type is treated independently of any database,
    /// because finally data is transferred between databases using ADO.NET type and the conversion must
    /// take place only for values, which can't be transferred directly. ADO.NET doesn't contain types for
    /// all possibilities ... and we don't need extra types, which can be represented by another ADO.NET 
    /// type. So we needn't auxiliary types here.</summary>
    private DbType _type;

    /// <summary>Represents data type of column in SQL Server. If column is imported from another database, 
    /// user can add value of this field, or not. In the first case we will try to import domains data.</summary>
    public readonly SqlDbType? SQLDbType;
    #endregion

    /// <summary>Default constructor.</summary>
    public DBColumn()
    {
    }
    
    /// <summary>
  	/// Constructor. Here primary data for column object are initialized. Here primary data for column object are
  	/// initialized. <b><i> After creation of the object, one should call <see cref="DBItem.ItemInformation">ItemInformation</see> method to load the remaining 
  	/// details of this column. </i></b>
  	/// </summary>
  	/// <param name="columnName">Name of the database column.</param>
  	/// <param name="connection">Information about a database connection.</param>
  	/// <param name="columnTypeIndex">Datatype of this column.</param>
  	/// <param name="typeRepresentation">String representation of this column's datatype.</param>
  	/// <param name="columnLength">maximum allowable length of this column.</param>
      public DBColumn(string columnName, ConnectionInformation connection, int columnTypeIndex, string typeRepresentation, 
      	int columnLength)
      {
        // The column type is not set here, so Type keeps default(DbType), which is
        // DbType.AnsiString. SQLDbType stays null.
        ColumnName = columnName;
        Connection = connection;
        ColumnTypeIndex = columnTypeIndex;
        TypeRepresentation = typeRepresentation;
        ColumnLength = columnLength;
      }

      /// <summary>
      /// Constructor called from class Datatypes.
      /// </summary>
      /// <param name="columnName">Name of the database column.</param>
      /// <param name="type">ADO.NET type of column.</param>
      /// <param name="typeRepresentation">Representation of ADO.NET type used by the column's database.</param>
      /// <param name="columnLength">Maximum allowable length of this column. For variable size fields this value will be -1.</param>
      public DBColumn(string columnName, DbType type, string typeRepresentation, int columnLength)
      {
        // This constructor leaves Connection null and ColumnTypeIndex at 0. Callers that need them
        // must use the connection-based constructor.
        this.ColumnName = columnName;
        this._type = type;
        this.TypeRepresentation = typeRepresentation;
        this.ColumnLength = columnLength;
        // A null SQLDbType marks the column as described only by its ADO.NET type. Setting it to
        // null here is explicit, although a readonly nullable field would default to null anyway.
        SQLDbType = null;
      }

      /// <summary>
      /// This constructor supports MS SQL server specific type, which can differ from ADO.NET types.
      /// </summary>
      /// <param name="columnName">Name of the database column.</param>
      /// <param name="sqlDbType">MS SQL representation of this column's datatype.</param>
      /// <param name="typeRepresentation">String representation of ADO.NET type.</param>
      /// <param name="columnLength">Maximum allowable length of this column.</param>
      public DBColumn(string columnName, SqlDbType sqlDbType, string typeRepresentation, int columnLength)
      {
        // This constructor does not set the ADO.NET type, so Type reads as DbType.AnsiString
        // unless it is assigned afterwards through the property. Connection and ColumnTypeIndex
        // also keep their defaults.
        ColumnName = columnName;
        SQLDbType = sqlDbType;
        TypeRepresentation = typeRepresentation;
        ColumnLength = columnLength;
      }

    /// <summary>Describes the data type of column. This type is treated independently of any database,
    /// because finally data is transferred between databases using ADO.NET type and the conversion must
    /// take place only for values, which can't be transferred directly. ADO.NET doesn't contain types for
    /// all possibilities ... and we don't need extra types, which can be represented by another ADO.NET 
    /// type. So we needn't auxiliary types here.</summary>
    public DbType Type { get => _type; set => _type = value; }
  }
}
