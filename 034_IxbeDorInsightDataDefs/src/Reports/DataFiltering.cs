using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
  /// <summary>
  /// Represents a report filtering options.
  /// </summary>
  [DataContract]
  public enum DataFiltering
  {
    /// <summary>
    /// Shows no data filters.
    /// </summary>
    [EnumMember]
    NoFiltering,
    /// <summary>
    /// Shows that it is necessary to filter of the each value from the list.
    /// </summary>
    [EnumMember]
    FilterBy,

    // Names the service (012/035) reads
    [EnumMember]
    DimensionValuesBased,
    [EnumMember]
    Filtered,
    [EnumMember]
    NoDataBasedFilter,
    [EnumMember]
    NoFilter,
    [EnumMember]
    On,
    [EnumMember]
    SpecificValues,
    [EnumMember]
    SpecificValuesFilter
  }
}
