/*
 * Values match DateTime.Month, so (EMonths)date.Month works directly; default(EMonths) is 0, which
 * names no month.
 */
namespace IxbeDor.Insight.DataDefs.Calendars
{
    /// <summary>
    /// Index of months (1-12) for readability
    /// </summary>
    public enum EMonths
    {
        January = 1,
        February = 2,
        March = 3,
        April = 4,
        May = 5,
        June = 6,
        July = 7,
        August = 8,
        September = 9,
        October = 10,
        November = 11,
        December = 12
    }
}
