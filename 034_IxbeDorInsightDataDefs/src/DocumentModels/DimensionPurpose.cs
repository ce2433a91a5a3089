/*
 * Sets the role a dimension plays: a plain dimension, time, value or weight, plus argument, record
 * time, usage time and usage weight. It is marked both [DataContract] and [Serializable], and the
 * values run from 0 to 7 in declared order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DataContract]
    [Serializable]
    public enum DimensionPurpose
    {
        [EnumMember]
        Dimension,
        [EnumMember]
        Time,
        [EnumMember]
        Value,
        [EnumMember]
        Weight,

        // Names the service (012/035) reads
        [EnumMember]
        Argument,
        [EnumMember]
        RecordTime,
        [EnumMember]
        UsageTime,
        [EnumMember]
        UsageWeight
    }
}
