/*
 * A per-dimension analyzer contract: rows go in through AnalyzeRow, and GetSuggestedOptimization
 * reports a suggestion.
 */
using System.Data;

namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	internal interface IDimensionAnalyzer
	{
		DimensionMetadata Dimension { get; }
		void AnalyzeRow(IDataRecord row);
		SuggestedOptimization GetSuggestedOptimization();
	}
}
