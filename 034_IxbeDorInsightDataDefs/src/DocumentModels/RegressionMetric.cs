/*
 * Defines a metric derived by regression against a target metric: a time interval to analyze, a
 * list of entries, a free coefficient, an aggregation dimension and result statistics. Entries,
 * AnalyzeTimeInterval and AggregateDimension start as new empty instances, and their setters
 * reject null. TargetMetric and Statistics accept any value, including null. The document is
 * written as XML with root element Metric under the MetricRegression category, grouped with Metric
 * documents.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [XmlRoot("Metric")]
    [DataContract(IsReference = true)]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "MetricRegression", GroupCategory = nameof(Metric),
        DocumentBuilder = typeof(Builders.RegressionMetricBuilder), DocumentType = EDocumentType.Data)]
    public class RegressionMetric : DerivedMetric
    {
        /// <summary>
        /// These three fields start populated, so a freshly constructed metric can be filled in
        /// place without first assigning the collections.
        /// </summary>
        private List<RegressionEntry> _entries = new List<RegressionEntry>();
        private DateTimeInterval _analyzeTimeInterval = new DateTimeInterval();
        private RegressionDimension _aggregateDimension =  new RegressionDimension();

        [DataMember]
        public DocumentReference<Metric> TargetMetric { get; set; }

        [DataMember]
        public DateTimeInterval AnalyzeTimeInterval
        {
            get
            {
                return _analyzeTimeInterval;
            }

            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("value");
                _analyzeTimeInterval = value;
            }
        }

        [DataMember]
        public List<RegressionEntry> Entries
        {
            get
            {
                return _entries;
            }

            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("value");
                _entries = value;
            }
        }

        /// <summary>
        /// A plain float with no range check; it is 0 until assigned.
        /// </summary>
        [DataMember]
        public float FreeCoefficient { get; set; }

        [DataMember]
        public RegressionDimension AggregateDimension
        {
            get
            {
                return _aggregateDimension;
            }

            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("value");
                _aggregateDimension = value;
            }
        }

        /// <summary>
        /// Newtonsoft writes the array items without $type information, so they are read back as
        /// the declared RegressionStatisticValue type rather than any subtype.
        /// </summary>
        [DataMember]
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.None)]
        public RegressionStatisticValue[] Statistics { get; set; }

    }
}
