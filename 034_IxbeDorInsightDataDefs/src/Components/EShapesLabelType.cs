/*
 * Chooses what a shape label shows: its code, its name or its value, each with display text.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    public enum EShapesLabelType
    {
        [EnumMember]
        [Description("Code")]
        Code,

        [EnumMember]
        [Description("Name")]
        Name,

        [EnumMember]
        [Description("Value")]
        Value
    }
}
