/*
 * Reads a dimension's values as Guid, leaving all counting, null tracking and statistics to the
 * DimensionAnalyzer base class.
 */
using System;
using System.Data;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    internal class GuidDimensionAnalyzer : DimensionAnalyzer<Guid>
    {
        public GuidDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
            : base(dimention, storageAnalyzer)
        {
        }

        /// <summary>
        /// Reads the value column as a nullable Guid. When conversion yields null, the value is the
        /// default Guid and false is returned, which the base caller does not check.
        /// </summary>
        protected override bool TryGetValue(IDataRecord row, out Guid value)
        {
            var result = TypeConversion.GetTypedNullableGuid(row, ValueColumnIndex);
            value = result ?? new Guid();

            return result != null;
        }
    }
}
