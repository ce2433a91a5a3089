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
    /// An alert on the rows of a record that match its conditions; rows with the same values in SameFields count as one.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "RecordAlert", DocumentBuilder = typeof(EmptyDocumentBuilder))]
    public class RecordAlertDocument : BaseAlertDocument
    {
        [DataMember]
        public Guid RecordId { get; set; }

        [DataMember]
        public List<string> SameFields { get; set; } = new List<string>();

        /// <summary>
        /// Conditions on the record's fields a record must meet to raise the alert.
        /// </summary>
        [DataMember]
        public List<FieldCondition> Conditions { get; set; } = new List<FieldCondition>();

        public override EAlertType AlertType
        {
            get { return EAlertType.Record; }
        }

        public override string Category
        {
            get { return "RecordAlert"; }
        }
    }
}
