/*
 * Per-dimension analyzer contract: fed query rows one by one, then asked for a suggested
 * optimization.
 */
using System.Data;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    internal interface IDimensionAnalyzer
    {
        DimensionMetadata Dimension { get; }

        void AnalyzeRow(IDataRecord row);

        SuggestedOptimization GetSuggestedOptimization();
    }
}
