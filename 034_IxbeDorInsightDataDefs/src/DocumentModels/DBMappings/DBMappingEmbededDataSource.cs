using System;
using System.Xml.Serialization;

using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DBCore;

using Newtonsoft.Json;


namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
  /*
   * With this class configure a 'database mapping' of an AIS query mapping that works directly on a database connection
   * 
   */
  [Serializable]
  [System.Runtime.Serialization.DataContract]
  public sealed class DBMappingEmbededDataSource : DBMappingSourceBase
  {
    private ConnectionInformation _connection;
    /// <summary>The connection description used to access the 'table'</summary>
    [System.Runtime.Serialization.DataMember]
    public ConnectionInformation Connection { get { return _connection; } [System.Diagnostics.DebuggerStepThrough] set { _connection = value; _dataSource = null; } }

    /// <summary>
    /// The setter gives every assigned table the same fixed Id the built DataSource uses.
    /// </summary>
    private EmbededDataSourceTable _table;
    /// <summary>The table (a query) used to read the data</summary>
    [System.Runtime.Serialization.DataMember]
    public EmbededDataSourceTable Table { get { return _table; } set { _table = value; _dataSource = null; if (_table != null) { _table.Id = new Guid("{ED8A15E5-BC09-4921-99AB-3EFA25EDCAC9}"); } } }

    /// <summary>(From WebDocument)The source document, for example DatabasSource, JsonDataSource, etc</summary>
    /// <remarks>the set is not implemented for the descendants</remarks>
    [XmlIgnore]
    public override DocumentReferenceBase SourceDocument { get { if (Table == null) { return null; } return new DocumentReference<DataSourceTable>(Table); } set { } }

    
    /// <summary>
    /// Built lazily by GetDataSource and reset by both setters.
    /// </summary>
    private DataSource _dataSource;
    /// <summary>
    /// Get the DataSource for this mapping, this can come from the mapping itself or for the 'Connection' can be loaded from the repository.
    /// </summary>
    public override DataSource GetDataSource()
    {
      // The object cast makes this a plain reference check, bypassing any == overload on
      // ConnectionInformation. Without a connection nothing is built or cached.
      if ((object)Connection == null)
      {
        return null;
      }

      // Only assigning Connection or Table clears this cache. Changes made inside the existing
      // objects leave the built source stale.
      if (_dataSource == null)
      {
        //NOTE: If we have a Table definition then we need to ALSO include a DataSourceTable within the DataSource
        _dataSource = (new DataSource()
        {
          Id = new Guid("{ED8A15E5-BC09-4921-99AB-3EFA25EDCAC9}"),
          Name = "__EmbededDataSource:" + Connection.ConnectionString
        });
        _dataSource.Connections.Add(new ConnectionContainer(Connection));
        if (Table != null)
        {
          // Only set when a table exists; otherwise Tables keeps its initial value.
          _dataSource.Tables = new DocumentReference<DataSourceTable>[] { new DocumentReference<DataSourceTable>(Table) };
        }
      }
      return _dataSource;
    }

    
    public DBMappingEmbededDataSource() : base() { }
  }
}
