/*
 * Time units ordered from the largest, Days at 0, to the smallest, Seconds at 3.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
    [DataContract]
    public enum ETimeType
    {
        [EnumMember]
        Days,
        [EnumMember]
        Hours,
        [EnumMember]
        Minutes,
        [EnumMember]
        Seconds
    }
}
