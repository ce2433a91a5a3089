/*
 * Checks every non-null double value of a dimension to find which narrower storage types could
 * still hold all of them. The constructor lists candidate integer and Boolean types before calling
 * InitialyzeTypes. AnalyzeValue then clears a candidate's flag as soon as one value falls outside
 * its range. A cleared flag is never re-evaluated, so it stays cleared for the rest of the data.
 * TryGetValue reads the dimension from column 0 of each row.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
    [SuppressMessage("ReSharper", "ClassWithVirtualMembersNeverInherited.Local", Justification = "Keeping things together")]
    internal sealed class DoubleDimensionAnalyzer : DimensionAnalyzer<double>
    {
        /// <summary>
        /// The integer candidates are re-checked only while this stays true; once it turns false
        /// they keep whatever flags they had at that point.
        /// </summary>
        private bool IsIntegerValue { get; set; } = true;

        public DoubleDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
            : base(dimention, storageAnalyzer)
        {
            PossibleTypes.AddRange(new[]
                       {
                           TypeCode.Int64, TypeCode.UInt64,
                           TypeCode.Int32, TypeCode.UInt32,
                           TypeCode.Int16, TypeCode.UInt16,
                           TypeCode.SByte, TypeCode.Byte,
                           TypeCode.Boolean
                       });

            InitialyzeTypes();
        }

        protected override void AnalyzeValue()
        {
            if (IsIntegerValue)
            {
                // Updated before the range checks below, so the current value still goes through
                // them.
                IsIntegerValue = CheckForDecimalPart(CurrentValue);

                if (ToInt64)
                {
                    ToInt64 = CurrentValue >= Int64.MinValue && CurrentValue <= Int64.MaxValue;
                }

                if (ToUInt64)
                {
                    ToUInt64 = CurrentValue >= UInt64.MinValue && CurrentValue <= UInt64.MaxValue;
                }

                if (ToInt32)
                {
                    ToInt32 = CurrentValue >= Int32.MinValue && CurrentValue <= Int32.MaxValue;
                }

                if (ToUInt32)
                {
                    ToUInt32 = CurrentValue >= UInt32.MinValue && CurrentValue <= UInt32.MaxValue;
                }

                if (ToInt16)
                {
                    ToInt16 = CurrentValue >= Int16.MinValue && CurrentValue <= Int16.MaxValue;
                }

                if (ToUInt16)
                {
                    ToUInt16 = CurrentValue >= UInt16.MinValue && CurrentValue <= UInt16.MaxValue;
                }

                if (ToByte)
                {
                    ToByte = CurrentValue >= Byte.MinValue && CurrentValue <= Byte.MaxValue;
                }

                if (ToSByte)
                {
                    ToSByte = CurrentValue >= SByte.MinValue && CurrentValue <= SByte.MaxValue;
                }
            }

            // Checked regardless of IsIntegerValue; for example values 0, 1, 1 keep it set, while
            // a single 0.5 or 2 clears it for good.
            if (ToBool)
            {
                ToBool = CurrentValue == 0.0 || CurrentValue == 1.0;
            }
        }

        protected override bool TryGetValue(IDataRecord row, out double value)
        {
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            // Reads column 0 as a nullable float and lets GetNullableValue turn it into the out
            // value and the returned flag.
            return GetNullableValue(row.GetTypedNullableFloat(0), out value);
        }
    }
}
