namespace IxbeDor.Insight.DataDefs.DataService
{
  using System.Runtime.Serialization;

  /// <summary>
  /// Represents a cell in a record data.
  /// </summary>
  [DataContract]
  public class RecordDataCell
  {
    /// <summary>
    /// Gets or sets the identifier of the cell.
    /// </summary>
    [DataMember]
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the value of the cell.
    /// </summary>
    [DataMember]
    public CellData Value { get; set; }
  }
}
