/*
 * Sub-aggregation functions as bit flags. None is 0, and Average through Spread each own one bit
 * from 1 to 64, so several combine, e.g. Average | Sum | Max is 1 + 8 + 32 = 41.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    [Flags]
    public enum ESubAggregationMode
    {
        [EnumMember]
        None = 0,
        
        [EnumMember]
        [Description("Average")]
        Average = 1,
        
        [EnumMember]
        [Description("StdDev")]
        StdDev = 2,
        
        [EnumMember]
        [Description("Count")]
        Count = 4,

        [EnumMember]
        [Description("Sum")]
        Sum = 8,
        
        [EnumMember]
        [Description("Min")]
        Min = 16,
        
        [EnumMember]
        [Description("Max")]
        Max = 32,
        
        [EnumMember]
        [Description("Spread")]
        Spread = 64,

        // Names the service (012/035) reads
        [EnumMember]
        Key,
        /// <summary>
        /// The unnumbered members after Spread count on from 64 by one, so Key is 65, Metric 66,
        /// and Value, the last member, is 70.
        /// </summary>
        [EnumMember]
        Metric,
        [EnumMember]
        Record,
        [EnumMember]
        SpecialKey,
        [EnumMember]
        Total,
        [EnumMember]
        Value
    }
}
