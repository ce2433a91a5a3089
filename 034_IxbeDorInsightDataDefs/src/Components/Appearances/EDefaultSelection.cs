/*
 * Chooses what a component selects by default, nothing or the first row; None is 0 and so the
 * default.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum EDefaultSelection
    {
        [EnumMember]
        None,
        [EnumMember]
        [Description("First row")]
        FirstRow
    }
}
