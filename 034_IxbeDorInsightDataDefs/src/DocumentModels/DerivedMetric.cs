using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A metric computed from other metrics by a formula; for each metric operand of the
    /// formula it keeps which of that metric's dimensions are used.
    /// </summary>
    [XmlRoot("Metric")]
    [DataContract(IsReference = true)]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "MetricDerived", DocumentBuilder = typeof(DerivedMetricBuilder))]
    public class DerivedMetric : Metric, IIdentifiable, IDocumentMarker
    {
        private DerivedMetricDimensionInfoCollection _allDimensionsInfo = new DerivedMetricDimensionInfoCollection();

        [XmlIgnore]
        public override EKPIKind MetricKind
        {
            get { return EKPIKind.AnotherKPI; }
        }

        [XmlIgnore]
        public override bool StoreDataToDatabase
        {
            get { return false; }
        }

        /// <summary>
        /// The formula.
        /// </summary>
        [DataMember]
        public MathExpression Statement { get; set; }

        /// <summary>
        /// Formula of the metric's time, when it is not taken from the operands.
        /// </summary>
        [DataMember]
        public MathExpression TimeStatement { get; set; }

        [XmlArray, DataMember]
        public DerivedMetricDimensionInfoCollection AllDimensionsInfo
        {
            get { return _allDimensionsInfo; }
            set { _allDimensionsInfo = value ?? new DerivedMetricDimensionInfoCollection(); }
        }
    }
}
