/*
 * Chooses whether all shapes or only the actual ones are drawn; AllShapes is 0 and the default.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum EDrawShapes
    {
        [Description("All shapes")]
        [EnumMember]
        AllShapes,
        [EnumMember]
        [Description("Actual shapes")]
        ActualShapes
    }
}
