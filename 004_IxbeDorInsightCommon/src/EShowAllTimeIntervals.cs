/*
 * Time-interval display modes: None is 0, Internal 1, All 2, then NonEmpty 3 and
 * UseForCurrentSelection 4, numbered by position.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum EShowAllTimeIntervals
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Internal,

        [EnumMember]
        All,

        // Names the service (012/035) reads
        [EnumMember]
        NonEmpty,
        [EnumMember]
        UseForCurrentSelection
    }
}
