/*
 * Analyzer that keeps the dimension it is given but ignores every row and returns null as its
 * suggested optimization.
 */
using System.Data;

namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
    internal sealed class FakeDimensionAnalyzer : IDimensionAnalyzer
    {
        public FakeDimensionAnalyzer(DimensionMetadata dimension)
        {
            Dimension = dimension;
        }

        public DimensionMetadata Dimension { get; set; }

        public void AnalyzeRow(IDataRecord row)
        {
        }

        public SuggestedOptimization GetSuggestedOptimization()
        {
            return null;
        }
    }
}
