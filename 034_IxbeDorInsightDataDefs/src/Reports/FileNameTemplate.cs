/*
 * File name template parts that the data contract writes by member name. Values are implicit, from
 * FilterValue at 0 to YesterdayDate at 19. Only the first nine members, FilterValue through
 * PreviousYear, carry Description text, so the later ones have no display text of their own.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.Reports
{
  /// <summary>
  /// Represents a report file name template type.
  /// </summary>
  [DataContract]
  public enum FileNameTemplate
  {
    [EnumMember]
    [Description("Filter value")]
    FilterValue,
    [Description("Current day")]
    [EnumMember]
    CurrentDay,
    [Description("Previous day")]
    [EnumMember]
    PreviousDay,
    [Description("Current month")]
    [EnumMember]
    CurrentMonth,
    [EnumMember]
    [Description("Previous month")]
    PreviousMonth,
    /// <summary>
    /// EnumMember sets no Value here, so this member is written under its own name, CurrentQuater,
    /// and the Description holds the display text "Current quarter".
    /// </summary>
    [Description("Current quarter")]
    [EnumMember]
    CurrentQuater,
    [Description("Previous quarter")]
    [EnumMember]
    PreviousQuater,
    [Description("Current year")]
    [EnumMember]
    CurrentYear,
    [Description("Previous year")]
    [EnumMember]
    PreviousYear,

    // Names the service (012/035) reads
    [EnumMember]
    Date,
    [EnumMember]
    DimensionValue,
    [EnumMember]
    LastMonth,
    [EnumMember]
    LastQuarter,
    [EnumMember]
    LastYear,
    [EnumMember]
    Month,
    [EnumMember]
    PreviousDate,
    [EnumMember]
    Quarter,
    [EnumMember]
    ReportName,
    [EnumMember]
    Year,
    [EnumMember]
    YesterdayDate
  }
}
