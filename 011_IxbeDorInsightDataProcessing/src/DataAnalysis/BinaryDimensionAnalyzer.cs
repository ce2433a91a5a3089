/*
 * Analyzes binary dimensions using the base TryGetValue, which yields default, and an AnalyzeValue
 * hook that does nothing.
 */
namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.DataDefs.DocumentModels;

	internal sealed class BinaryDimensionAnalyzer : DimensionAnalyzer<byte[]>
	{
		public BinaryDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
			: base(dimention, storageAnalyzer)
		{
		}

		protected override void AnalyzeValue()
		{
		}
	}
}
