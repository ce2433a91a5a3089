/*
 * Selection scope of a component: none, all rows, or only the rows of the last level; None is 0,
 * so an unset field means no selection.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum ESelection
    {
        [EnumMember]
        None,
        [EnumMember]
        [Description("All Rows")]
        AllRows,
        [EnumMember]
        [Description("Only Last Level")]
        OnlyLastLevel
    }
}
