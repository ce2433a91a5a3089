using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A dimension of a project the node optimization plan keeps values of, with the figures the
    /// analysis measured for it.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GlobalPlanDimension
    {
        [DataMember]
        public Guid ProjectId { get; set; }

        [DataMember]
        public string DimensionId { get; set; }

        [DataMember]
        public long DistinctValuesCount { get; set; }

        /// <summary>
        /// Bytes the dimension's value dictionary takes.
        /// </summary>
        [DataMember]
        public long DictionaryByteSize { get; set; }

        [DataMember]
        public int AverageCharCount { get; set; }

        [DataMember]
        public bool IsNotNullable { get; set; }
    }
}
