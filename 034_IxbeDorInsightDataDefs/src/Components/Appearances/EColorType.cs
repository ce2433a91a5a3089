/*
 * Chooses how a color is given: named, custom or automatic, with each member written by name in
 * data contracts.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum EColorType
    {
        [EnumMember]
        [Description("Named color")]
        Named,
        [Description("Custom color")]
        [EnumMember]
        Custom,
        [Description("Auto color")]
        [EnumMember]
        Auto
    }
}
