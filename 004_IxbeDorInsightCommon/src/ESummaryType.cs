/*
 * Period-to-date summary kinds: month is 0, quarter 1 and year 2. According to its Description,
 * each runs from the start of the current period to today.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum ESummaryType
    {
        [EnumMember]
        [Description("Current month to today’s date")]
        MonthToDate = 0,

        [EnumMember]
        [Description("Current quarter to today’s date")]
        QuarterToDate,

        [EnumMember]
        [Description("Current year to today’s date")]
        YearToDate
    }
}
