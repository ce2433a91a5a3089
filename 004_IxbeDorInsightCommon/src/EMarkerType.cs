/*
 * Marker kinds as bit flags 1, 2 and 4 that can be combined, e.g. Info | Alert is 5. No member is
 * 0, so a value with no flag set has no name.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    [Translatable]
    [Flags]
    public enum EMarkerType
    {
        [EnumMember]
        [Description("Info")]
        Info = 1,

        [EnumMember]
        [Description("Issue")]
        Issue = 2,

        [EnumMember]
        [Description("Alert")]
        Alert = 4,
    }
}
