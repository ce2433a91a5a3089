/*
 * Reads a dimension's values as DateTime, leaving all counting, null tracking and statistics to
 * the DimensionAnalyzer base class.
 */
namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataProcessing;
    using System;
    using System.Data;

    internal class DateTimeDimensionAnalyzer : DimensionAnalyzer<DateTime>
    {
        public DateTimeDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer) : base(dimention, storageAnalyzer)
        {
        }

        /// <summary>
        /// Reads column 0, the same column as ValueColumnIndex. When conversion yields null, the
        /// value is DateTime's default, MinValue, and false is returned.
        /// </summary>
        protected override bool TryGetValue(IDataRecord row, out DateTime value)
        {
            DateTime? nullable = TypeConversion.GetTypedNullableDateTime(row, 0);
            value = (nullable == null) ? new DateTime() : nullable.Value;
            return nullable != null;
        }
    }
}
