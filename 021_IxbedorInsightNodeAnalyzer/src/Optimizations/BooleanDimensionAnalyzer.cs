/*
 * Reads a dimension's values as booleans, leaving all counting and statistics to the
 * DimensionAnalyzer base class.
 */
using System.Data;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    internal class BooleanDimensionAnalyzer : DimensionAnalyzer<bool>
    {
        public BooleanDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
            : base(dimention, storageAnalyzer)
        {
        }

        /// <summary>
        /// A value that converts to null gives false and returns false; the base caller ignores the
        /// return, so that row counts as the value false.
        /// </summary>
        protected override bool TryGetValue(IDataRecord row, out bool value)
        {
            var result = TypeConversion.GetTypedNullableBool(row, ValueColumnIndex);
            value = result ?? false;

            return result != null;
        }
    }
}
