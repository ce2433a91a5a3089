namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    using System.Collections.Generic;
    using System.Data;

    using IxbeDor.Insight.Common.TypeUtils;

    using IxbeDor.Insight.DataProcessing;

    using TypeCode = System.TypeCode;

    /// <summary>
    /// The int column analyzer.
    /// </summary>
    internal class IntDimensionAnalyzer : DimensionAnalyzer<int>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntDimensionAnalyzer"/> class.
        /// </summary>
        /// <param name="dimention">
        /// The dimention metadata.
        /// </param>
        /// <param name="storageAnalyzer">
        /// The storage analyzer.
        /// </param>
        public IntDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
            : base(dimention, storageAnalyzer)
        {
            // Int32 is left out because it is already the stored type; only narrower types are
            // candidates.
            this.PossibleTypes.AddRange(
                new[] { TypeCode.Int16, TypeCode.UInt16, TypeCode.SByte, TypeCode.Byte, TypeCode.Boolean });
            this.InitialyzeTypes();
        }

        /// <summary>
        /// The analyze value.
        /// </summary>
        protected override void AnalyzeValue()
        {
            // Each candidate stays possible only while every value seen so far fits its range. For
            // example, 40000 clears Int16 but keeps UInt16.
            if (this.ToInt16)
            {
                this.ToInt16 = !(this.CurrentValue < short.MinValue) && !(this.CurrentValue > short.MaxValue);
            }

            if (this.ToUInt16)
            {
                // The lower bound is 0, which is the minimum of both byte and ushort, so any
                // negative value clears UInt16.
                this.ToUInt16 = !(this.CurrentValue < byte.MinValue) && !(this.CurrentValue > ushort.MaxValue);
            }

            if (this.ToByte)
            {
                this.ToByte = !(this.CurrentValue < byte.MinValue) && !(this.CurrentValue > byte.MaxValue);
            }

            if (this.ToSByte)
            {
                this.ToSByte = !(this.CurrentValue < sbyte.MinValue) && !(this.CurrentValue > sbyte.MaxValue);
            }

            if (this.ToBool)
            {
                // Only 0 and 1 keep the yes/no flag; any other value, such as 2, clears it for the
                // column.
                this.ToBool = this.CurrentValue == 0 || this.CurrentValue == 1;
            }
        }

        /// <summary>
        /// The try get value.
        /// </summary>
        /// <param name="row">
        /// The row.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected override bool TryGetValue(IDataRecord row, out int value)
        {
            int? val = TypeConversion.GetTypedNullableInt(row, 0);
            // A null is reported as false with value 0, so the 0 must not be read as data.
            value = val.HasValue ? val.Value : 0;
            return val.HasValue;
        }
    }
}
