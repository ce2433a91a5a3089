/*
 * Narrows the storage type of an int dimension by checking each value against the Int16, UInt16,
 * SByte, Byte and Boolean ranges. The constructor registers those candidates before calling
 * InitialyzeTypes. AnalyzeValue clears a flag as soon as one value falls outside that type's
 * range, and a cleared flag is never checked again.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
    [SuppressMessage("ReSharper", "ClassWithVirtualMembersNeverInherited.Local", Justification = "Keeping things together")]
    internal sealed class IntDimensionAnalyzer : DimensionAnalyzer<int>
    {
        public IntDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
            : base(dimention, storageAnalyzer)
        {
            PossibleTypes.AddRange(new[]
                                   {
                                       TypeCode.Int16, TypeCode.UInt16,
                                       TypeCode.SByte, TypeCode.Byte,
                                       TypeCode.Boolean
                                   });

            InitialyzeTypes();
        }

        /// <summary>
        /// For example, the values 5, -3 and 200 leave only Int16. The value 5 clears Boolean, -3
        /// clears UInt16 and Byte, and 200 clears SByte.
        /// </summary>
        protected override void AnalyzeValue()
        {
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

            if (ToBool)
            {
                ToBool = CurrentValue == 0 || CurrentValue == 1;
            }
        }

        protected override bool TryGetValue(IDataRecord row, out int value)
        {
            // Reads column 0 as a nullable int and lets GetNullableValue fill the out value and
            // the returned flag.
            return GetNullableValue(row.GetTypedNullableInt(0), out value);
        }
    }
}
