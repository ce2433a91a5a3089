using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A metric made on the fly from a record: the record (the referenced document), the field
    /// whose values are rolled up and how they are aggregated.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AutoMetricReference : DocumentReference<RecordDocument>
    {
        public AutoMetricReference()
        {
        }

        public AutoMetricReference(Guid recordId, string recordName, string fieldId, AggregationType aggregation)
            : base(recordId, recordName)
        {
            FieldId = fieldId;
            Aggregation = aggregation;
        }

        /// <summary>
        /// Id of the record field the metric rolls up.
        /// </summary>
        [DataMember]
        public string FieldId { get; set; }

        [DataMember]
        public AggregationType Aggregation { get; set; }

        protected override DocumentReferenceBase InternalClone()
        {
            return new AutoMetricReference(Id, Name, FieldId, Aggregation) { Document = Document };
        }
    }
}
