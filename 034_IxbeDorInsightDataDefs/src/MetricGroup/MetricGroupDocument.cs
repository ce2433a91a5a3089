/*
 * Document that stores a list of metric series, registered for XML document serialization under
 * the MetricGroup category with MetricGroupBuilder as its builder.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;


namespace IxbeDor.Insight.DataDefs.MetricGroup
{
    [DAL.DocumentSerialization(DocumentSerializationEngine.Xml, Category = "MetricGroup", DocumentType = EDocumentType.Data,
        DocumentBuilder = typeof(MetricGroupBuilder)),
    DisplayName("Metric group")]
    [DataContract]
    public class MetricGroupDocument : DocumentBase
    {
        [DataMember]
        public List<MetricSeries> Metrics
        {
            get { return _metrics; }
            set { _metrics = value; }
        }

        /// <summary>
        /// Starts as an empty list so a new document exposes a non-null Metrics collection.
        /// </summary>
        private List<MetricSeries> _metrics = new List<MetricSeries>();

        public MetricGroupDocument()
        {

        }
    }
}
