/*
 * Analyzes binary dimensions with the base row handling unchanged; its value hook does nothing, so
 * no per-value type checks run.
 */
namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    using IxbeDor.Insight.DataProcessing;

    internal class BinaryDimensionAnalyzer : DimensionAnalyzer<byte[]>
    {
        public BinaryDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer) : base(dimention, storageAnalyzer)
        {
        }

        protected override void AnalyzeValue()
        {
        }
    }
}
