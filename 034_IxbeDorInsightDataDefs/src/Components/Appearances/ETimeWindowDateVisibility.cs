/*
 * Chooses which dates of a time window are shown: both, only the from date, or only the to date;
 * Both is 0 and the default.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum ETimeWindowDateVisibility
    {
        [Description("Both")]
        [EnumMember]
        Both,
        [EnumMember]
        [Description("From only")]
        FromOnly,
        [EnumMember]
        [Description("To only")]
        ToOnly
    }
}
