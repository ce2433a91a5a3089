using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
  /// <summary>
  /// Represents a filter value source.
  /// </summary>
  [DataContract]
  public enum FilterValueSource
  {
    /// <summary>
    /// Shows that it is necessary to select a value list.
    /// </summary>
    [EnumMember]
    SpecificValues,
    /// <summary>
    /// Shows that it is necessary to build a report for each value from a list.
    /// </summary>
    [EnumMember]
    ReportForEachValue,

    // Names the service (012/035) reads
    [EnumMember]
    AccessControl,
    [EnumMember]
    BasedOnFilterProperties,
    [EnumMember]
    BasedOnRecordValue,
    [EnumMember]
    FromSetupTime,
    [EnumMember]
    FromUserList,
    [EnumMember]
    Manual,
    [EnumMember]
    StaticValues
  }
}
