/*
 * Chooses whether a legend is shown automatically, always or never; Auto is 0 and the default.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum ELegendDisplayMode
    {
        [EnumMember]
        Auto,
        [EnumMember]
        Always,
        [EnumMember]
        Never
    }
}
