using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.Common.Enums;
using IxbeDor.Insight.DataProcessing.Contracts;
using IxbeDor.Insight.DataDefs.ModelNS;


namespace WcfDataService.Code
{
    /// <summary>
    /// Layout sides; declaration order fixes the underlying values 0, 1 and 2.
    /// </summary>
    public enum EPosition
    {
        Left,
        Right,
        Top
    }
}
