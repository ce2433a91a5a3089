/*
 * Sets where a process grid sits: right, bottom, in a popup, or None at 0.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
    [DataContract]
    public enum EGridPosition
    {
        [EnumMember]
        None,
        [EnumMember]
        Right,
        [EnumMember]
        Bottom,
        [EnumMember]
        Popup
    }
}
