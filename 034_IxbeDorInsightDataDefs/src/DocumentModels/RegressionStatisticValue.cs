/*
 * Pairs one regression statistic kind with its numeric value for data-contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [DataContract]
    public class RegressionStatisticValue
    {
        [DataMember]
        public ERegressionStatistic Statistic { get; set; }
        [DataMember]
        public double Value { get; set; }
    }
}
