using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
  /// <summary>
  /// Represents a report page orientation.
  /// </summary>
  [DataContract]
  public enum EPageOrientation
  {
    /// <summary>
    /// Portrait orientation.
    /// </summary>
    [EnumMember]
    Portrait,
    /// <summary>
    /// Landscape orientation.
    /// </summary>
    [EnumMember]
    Landscape,
  }
}
