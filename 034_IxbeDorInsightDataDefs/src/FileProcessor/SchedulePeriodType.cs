/*
 * Same units as SchedulePeriod, minutes to days, but with no display text.
 */
namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum SchedulePeriodType
    {
        Minutes,
        Hours,
        Days
    }
}
