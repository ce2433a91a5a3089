/*
 * Lists the user events that can trigger a component action; members take implicit values from 0
 * upwards, so SingleClick is 0 and OnValueChanged is 5.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum EEventType
    {
        [Description("Single click")]
        [EnumMember]
        SingleClick,
        [EnumMember]
        [Description("Double click")]
        DoubleClick,
        [Description("Mouse over")]
        [EnumMember]
        MouseOver,

        // Names the service (012/035) reads
        [EnumMember]
        Click,
        [EnumMember]
        MouseClick,
        [EnumMember]
        OnValueChanged
    }
}
