/*
 * Three placement values, Left, Right and Top, whose implicit values are 0, 1 and 2 in declaration
 * order.
 */
using IxbeDor.Insight.Common.Attributes;


namespace WcfDataService.Code
{
    public enum EPosition
    {
        Left,
        Right,
        Top
    }
}
