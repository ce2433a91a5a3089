/*
 * Data formats numbered by position from Text 0 to REST 4. Each has a Description that repeats its
 * member name, and REST sits among them as a fifth format.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum EWSDataType
    {
        [Description("Text")]
        [EnumMember]
        Text = 0,

        [Description("JSON")]
        [EnumMember]
        JSON,

        [Description("XML")]
        [EnumMember]
        XML,

        [Description("HTML")]
        [EnumMember]
        HTML,

        [Description("REST")]
        [EnumMember]
        REST,
    }
}
