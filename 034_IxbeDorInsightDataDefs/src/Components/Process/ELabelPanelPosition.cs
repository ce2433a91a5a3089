/*
 * Sets the side of the label panel, or None, the 0 default.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
    [DataContract]
    public enum ELabelPanelPosition
    {
        [EnumMember]
        None,
        [EnumMember]
        Left,
        [EnumMember]
        Right
    }
}
