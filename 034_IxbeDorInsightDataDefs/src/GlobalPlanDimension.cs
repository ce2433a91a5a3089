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
        public int DistinctValuesCount { get; set; }

        /// <summary>
        /// Bytes the dimension's value dictionary takes.
        /// </summary>
        [DataMember]
        public int DictionaryByteSize { get; set; }

        [DataMember]
        public int AverageCharCount { get; set; }

        [DataMember]
        public bool IsNotNullable { get; set; }

        /// <summary>
        /// Whether the node keeps the dimension's values in a dictionary, and its entry count.
        /// </summary>
        [DataMember]
        public bool IsDictionary { get; set; }

        [DataMember]
        public int DictionarySize { get; set; }

        /// <summary>
        /// Value type seen in the statistics; null when unknown.
        /// </summary>
        [DataMember]
        public TypeCode? Type { get; set; }

        /// <summary>
        /// Average stored length of the field's values (0: unknown).
        /// </summary>
        [DataMember]
        public int AverageFieldLength { get; set; }
    }
}
