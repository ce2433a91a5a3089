/*
 * Sets how values over time combine into one: regular, first, last, average, minimum, maximum or
 * sum, with Regular as the 0 default and Sum as 6.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DataContract]
    [Serializable]
    public enum TimeAggregationKind
    {
        [EnumMember]
        Regular,
        [EnumMember]
        First,
        [EnumMember]
        Last,
        [EnumMember]
        Average,
        [EnumMember]
        Min,
        [EnumMember]
        Max,
        [EnumMember]
        Sum
    }
}
