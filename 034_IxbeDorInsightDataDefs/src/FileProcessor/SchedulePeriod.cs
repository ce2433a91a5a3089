/*
 * Schedule period units with display text; same members and values as SchedulePeriodType.
 */
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum SchedulePeriod
    {
        [Description("Minutes")]
        Minutes,
        [Description("Hours")]
        Hours,
        [Description("Days")]
        Days
    }
}
