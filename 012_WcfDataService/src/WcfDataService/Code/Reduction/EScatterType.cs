/*
 * Translatable scatter kinds; the explicit values fix each member's number even if the members are
 * reordered.
 */
using IxbeDor.Insight.Common.Attributes;

namespace WcfDataService.Code.Reduction
{
    [Translatable]
    public enum EScatterType
    {
        Numeric = 0,
        Mixed = 1,
        Nominal = 2
    }
}
