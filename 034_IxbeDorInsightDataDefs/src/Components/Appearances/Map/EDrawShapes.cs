/*
 * Chooses between drawing all shapes and only actual shapes; the values are pinned to 0 and 1.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances.Map
{
    [DataContract]
    public enum EDrawShapes
    {
        [EnumMember]
        [Description("All shapes")]
        AllShapes = 0,

        [EnumMember]
        [Description("Actual shapes")]
        ActualShapes = 1
    }
}
