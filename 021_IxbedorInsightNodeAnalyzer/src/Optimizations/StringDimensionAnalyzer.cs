/*
 * Narrows down which numeric or boolean types could store every value of a string column seen so
 * far. Each AnalyzeValue call tests CurrentValue and can only clear flags, so a flag that goes
 * false stays false for all later values. The possible types are added before InitialyzeTypes
 * runs. TryGetValue reads column 0 and reports whether it held a value.
 */
namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using IxbeDor.Insight.Common.TypeUtils;

    using IxbeDor.Insight.DataProcessing;

    using TypeCode = System.TypeCode;

    /// <summary>
    /// The string column analyzer.
    /// </summary>
    internal class StringDimensionAnalyzer : DimensionAnalyzer<string>
    {
        private const string DefaultFalseValue = "0";
        private const string DefaultTrueValue = "1";

        /// <summary>
        /// Initializes a new instance of the <see cref="StringDimensionAnalyzer"/> class.
        /// </summary>
        /// <param name="dimention">
        /// The dimention metadata.
        /// </param>
        /// <param name="storageAnalyzer">
        /// The storage analyzer.
        /// </param>
        public StringDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
            : base(dimention, storageAnalyzer)
        {
            // Both start true so the first value is tested; each is cleared for good once any
            // value fails its test.
            this.IsNumericValue = true;
            this.IsIntegerValue = true;
            this.PossibleTypes.AddRange(
                new[]
                    {
                        TypeCode.Int64, TypeCode.UInt64, TypeCode.Int32, TypeCode.UInt32, TypeCode.Int16, TypeCode.UInt16
                    , TypeCode.SByte, TypeCode.Byte, TypeCode.Boolean
                    });
            this.InitialyzeTypes();
            this.BytesPerSymbol = 2;
            this.IsNullable = true;
        }

        private bool IsNumericValue { get; set; }

        private bool IsIntegerValue { get; set; }

        /// <summary>
        /// The analyze value.
        /// </summary>
        protected override void AnalyzeValue()
        {
            if (this.IsNumericValue)
            {
                double number;
                this.IsNumericValue = this.ToDouble = this.CheckForNumericValue(CurrentValue, out number);
                if (this.ToDouble && this.IsIntegerValue)
                {
                    // A value with a fractional part, such as "12.5", clears IsIntegerValue, so
                    // later values skip all the integer range checks below.
                    this.IsIntegerValue = this.CheckForDecimalPart(number);
                    if (this.ToInt64)
                    {
                        // Each range check compares against the target type's bounds, e.g. "70000"
                        // clears ToInt16 (max 32767) and ToUInt16 (max 65535) but keeps ToInt32
                        // and ToUInt32.
                        this.ToInt64 = number >= long.MinValue && number <= long.MaxValue;
                    }

                    if (this.ToUInt64)
                    {
                        // Unsigned types have a minimum of 0, so a value like "-5" clears every
                        // unsigned flag.
                        this.ToUInt64 = number >= ulong.MinValue && number <= ulong.MaxValue;
                    }

                    if (this.ToInt32)
                    {
                        this.ToInt32 = number >= int.MinValue && number <= int.MaxValue;
                    }

                    if (this.ToUInt32)
                    {
                        this.ToUInt32 = number >= uint.MinValue && number <= uint.MaxValue;
                    }

                    if (this.ToInt16)
                    {
                        this.ToInt16 = number >= short.MinValue && number <= short.MaxValue;
                    }

                    if (this.ToUInt16)
                    {
                        this.ToUInt16 = number >= ushort.MinValue && number <= ushort.MaxValue;
                    }

                    if (this.ToByte)
                    {
                        this.ToByte = number >= byte.MinValue && number <= byte.MaxValue;
                    }

                    if (this.ToSByte)
                    {
                        this.ToSByte = number >= sbyte.MinValue && number <= sbyte.MaxValue;
                    }
                }
            }

            // Only the exact strings "0" and "1" keep ToBool, so a value such as "true" clears it.
            if (this.ToBool)
            {
                // Special case for "0" and "1"
                this.ToBool = StringComparer.OrdinalIgnoreCase.Equals(CurrentValue, DefaultFalseValue)
                              || StringComparer.OrdinalIgnoreCase.Equals(CurrentValue, DefaultTrueValue);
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
        protected override bool TryGetValue(IDataRecord row, out string value)
        {
            // A database null becomes null and the method returns false; any other value is read
            // as a string.
            value = row.IsDBNull(0) ? null : TypeConversion.GetTypedString(row, 0);
            return value != null;
        }
    }
}
