using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
  /// <summary>
  /// Represents a report distribution target option.
  /// </summary>
  [DataContract]
  public enum DistributionTarget
  {
    /// <summary>
    /// Shows an e-mail distribution target.
    /// </summary>
    [EnumMember]
    Email,
    /// <summary>
    /// Shows a file distribution target.
    /// </summary>
    [EnumMember]
    File,

    // Names the service (012/035) reads
    [EnumMember]
    EmailAndSaveToFile
  }
}
