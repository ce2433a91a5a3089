/*
 * Interval units where None is -1, so Minutes is 0 and Years is 5.
 */
namespace IxbeDor.Insight.Common.TypeUtils
{
    public enum EHistoryTimeInterval
    {
        None = -1,
        Minutes,
        Hours,
        Days,
        Weeks,
        Months,
        Years
    }
}
