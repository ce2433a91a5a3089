/*
 * Chooses how a time driver is laid out: as a popup, horizontally or vertically, with display text
 * for each member.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum ETimeDriverLayout
    {
        [EnumMember]
        [Description("Popup")]
        Popup,

        [EnumMember]
        [Description("Horizontal")]
        Horizontal,

        [EnumMember]
        [Description("Vertical")]
        Vertical,
    }
}
