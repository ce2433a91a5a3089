using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A metric calculated by a formula (Statement) over its source, with an optional formula
    /// for its time.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public abstract class StatementMetric : Metric
    {
        [DataMember]
        public MathExpression Statement { get; set; }

        [DataMember]
        public MathExpression TimeStatement { get; set; }
    }
}
