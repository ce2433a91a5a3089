/*
 * Layout of a single-selection menu: horizontal, vertical, or a drop-down list at value 2.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum ESingleSelectionMenuOrientation
    {
        [EnumMember]
        Horizontal,
        [EnumMember]
        Vertical,

        // Names the service (012/035) reads
        [EnumMember]
        DropDown
    }
}
