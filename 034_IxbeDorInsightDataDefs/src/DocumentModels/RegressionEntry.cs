/*
 * Records one regression term as references to a metric and a parameter, together with a Factor
 * and a PValue. All four are plain data-contract members with no logic.
 */
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [DataContract]    
    public class RegressionEntry
    {
        [DataMember]
        public DocumentReference<Metric> Metric{ get; set; }
        [DataMember]
        public DocumentReference<Parameter> Parameter { get; set; }
        [DataMember] 
        public double Factor{ get; set; }
        [DataMember]
        public double PValue { get; set; }

    }
}
