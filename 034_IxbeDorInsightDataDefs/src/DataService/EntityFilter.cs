using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// The metric and record an entity driver selected for a driver group (Guid.Empty: none).
    /// </summary>
    [DataContract]
    [Serializable]
    public class EntityFilter
    {
        [DataMember]
        public Guid MetricId { get; set; }

        [DataMember]
        public Guid RecordId { get; set; }

        /// <summary>
        /// The first filter with the ids the second one names put over it.
        /// </summary>
        public static EntityFilter Merge(EntityFilter first, EntityFilter second)
        {
            var result = new EntityFilter();
            if (first != null)
            {
                result.MetricId = first.MetricId;
                result.RecordId = first.RecordId;
            }
            if (second != null)
            {
                if (second.MetricId != Guid.Empty) result.MetricId = second.MetricId;
                if (second.RecordId != Guid.Empty) result.RecordId = second.RecordId;
            }
            return result;
        }
    }
}
