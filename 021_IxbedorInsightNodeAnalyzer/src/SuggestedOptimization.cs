/*
 * Carries one dimension's analysis result: its key and source type, whether nulls were absent, the
 * candidate type codes, dictionary size, distinct value count and estimated size, and average
 * field length. Every value is set once in the constructor and cannot change.
 */
using System;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Analyzer
{
    public sealed class SuggestedOptimization
    {
        public SuggestedOptimization(string dimensionId, MetadataType sourceType, bool isNotNullable,
                                     ItemCollection<TypeCode> dimensionTypes, int dictionarySize, int distinctValuesSize, int distinctValuesCount,
                                     int averageFieldLength)
        {
            DimensionId = dimensionId;
            SourceType = sourceType;
            IsNotNullable = isNotNullable;

            // A null type list becomes an empty one, so readers never need a null check.
            DimensionTypes = dimensionTypes ?? new ItemCollection<TypeCode>();

            DictionarySize = dictionarySize;
            DistinctValuesSize = distinctValuesSize;
            DistinctValuesCount = distinctValuesCount;

            AverageFieldLength = averageFieldLength;
        }

        public string DimensionId { get; }

        public MetadataType SourceType { get; }

        public bool IsNotNullable { get; }

        public ItemCollection<TypeCode> DimensionTypes { get; }

        /// <summary>
        /// As built by DimensionAnalyzer, this counts one extra entry when nulls occur, and it is 0
        /// when the count exceeds the maximum dictionary size.
        /// </summary>
        public int DictionarySize { get; }

        public int DistinctValuesSize { get; }

        public int DistinctValuesCount { get; }

        public int AverageFieldLength { get; }
    }
}
