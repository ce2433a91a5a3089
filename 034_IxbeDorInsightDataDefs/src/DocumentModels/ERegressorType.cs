/*
 * Regressor kinds: calendar parts from hour to year, plus Metric at value 5.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DataContract]
    [Serializable]
    public enum ERegressorType
    {
        [EnumMember]
        Hour,
        [EnumMember]
        Day,
        [EnumMember]
        WeekDay,
        [EnumMember]
        Month,
        [EnumMember]
        Year,
        [EnumMember]
        Metric
    }
}
