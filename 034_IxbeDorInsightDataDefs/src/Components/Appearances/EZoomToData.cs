/*
 * Chooses whether to zoom to the data, not at all or to the shapes; None is 0.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum EZoomToData
    {
        [EnumMember]
        [Description("None")]
        None,
        [EnumMember]
        [Description("Shapes")]
        Shapes
    }
}
