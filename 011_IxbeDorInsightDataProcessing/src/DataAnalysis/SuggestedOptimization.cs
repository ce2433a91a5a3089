/*
 * Holds one dimension's analysis result as read-only values set once in the constructor.
 * StorageOptimizationAnalyzer returns these from GetResult keyed by dimension and prints them when
 * verbose logging is on.
 */
using System;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	public sealed class SuggestedOptimization
	{
		public SuggestedOptimization(
			string dimensionId,
			MetadataType sourceType,
			bool isNotNullable,
			ItemCollection<TypeCode> dimensionTypes,
			int dictionarySize,
			int distinctValuesSize,
			int distinctValuesCount,
			int averageFieldLength)
		{
			DimensionId = dimensionId;
			SourceType = sourceType;
			IsNotNullable = isNotNullable;
			// A null type list becomes an empty collection, so readers can enumerate
			// DimensionTypes without a null check.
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
		public int DictionarySize { get; }
		public int DistinctValuesSize { get; }
		public int DistinctValuesCount { get; }
		public int AverageFieldLength { get; }
	}
}
