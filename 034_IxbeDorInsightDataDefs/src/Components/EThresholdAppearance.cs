/*
 * Chooses whether a threshold appears as a rectangle or a line; the type is marked for
 * translation.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [Translatable]
    public enum EThresholdAppearance
    {
        [EnumMember]
        Rectangle,

        [EnumMember]
        Line
    }
}
