/*
 * Carries, as a serializable data contract, figures about one dimension's values: nullability, the
 * type codes they fit, dictionary and distinct-value sizes and counts, and average lengths. It has
 * no logic of its own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    [Serializable]
    public class SuggestedOptimizationObject
    {
        /// <summary>
        /// Until they are set, every int figure reads 0, the flag reads false and DimensionTypes
        /// reads null.
        /// </summary>
        [DataMember]
        public bool IsNotNullable { get; set; }

        /// <summary>
        /// Type codes the dimension's values can be stored as.
        /// </summary>
        [DataMember]
        public TypeCode[] DimensionTypes { get; set; }

        [DataMember]
        public int DictionarySize { get; set; }

        [DataMember]
        public int DictionaryByteSize { get; set; }

        [DataMember]
        public int DistinctValuesSize { get; set; }

        [DataMember]
        public int DistinctValuesCount { get; set; }

        [DataMember]
        public int AverageFieldLength { get; set; }

        [DataMember]
        public int AverageCharCount { get; set; }
    }
}
