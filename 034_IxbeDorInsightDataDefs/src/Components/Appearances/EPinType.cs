/*
 * Each of the three pin looks carries display text in DescriptionAttribute and an EnumMember mark,
 * so data-contract serialization writes it by name.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    /// <summary>
    /// Defines the way pins are looked.
    /// </summary>
    [DataContract]
    public enum EPinType
    {
        [Description("Pin")]
        [EnumMember]
        Pin,
        [EnumMember]
        [Description("Bubble")]
        Bubble,
        [EnumMember]
        [Description("Custom")]
        Custom
    }
}
