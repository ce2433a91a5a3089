using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.Alerts
{
    /// <summary>
    /// An alert on a metric: its value (or its value against another metric setting or its own history) is compared with a limit at each check.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "MetricAlert", DocumentBuilder = typeof(EmptyDocumentBuilder))]
    public class MetricAlertDocument : BaseAlertDocument
    {
        [DataMember]
        public Guid SettingsId { get; set; }

        [DataMember]
        public EAlertCompareType CompareType { get; set; }

        [DataMember]
        public EFilterType Operator { get; set; }

        [DataMember]
        public double Value { get; set; }

        [DataMember]
        public double MarginValue { get; set; }

        [DataMember]
        public Guid AnotherSettingsId { get; set; }

        [DataMember]
        public DateTimeDuration TimeShift { get; set; } = DateTimeDuration.Empty;

        [DataMember]
        public ETimeInterval Interval { get; set; }

        [DataMember]
        public bool HasScope { get; set; }

        [DataMember]
        public string BrokenId { get; set; }

        /// <summary>
        /// The alert checks the last complete interval instead of the current one.
        /// </summary>
        [DataMember]
        public bool UsePreviousInterval { get; set; }

        public override EAlertType AlertType
        {
            get { return EAlertType.Metric; }
        }

        public override string Category
        {
            get { return "MetricAlert"; }
        }
    }
}
