/*
 * Narrows down which smaller types could hold every value seen so far in a floating-point
 * dimension. Integer types stay possible while values pass the whole-number gate and fit their
 * range, and Boolean stays possible while values are only 0 or 1. CurrentValue and the To* flags
 * are used here but not declared, and each flag is only ever switched from true to false, so one
 * out-of-range value rules a type out for good.
 */
using System;
using System.Data;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common.TypeUtils;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
	internal class DoubleDimensionAnalyzer : DimensionAnalyzer<double>
	{
		#region Properties

		/// <summary>
		/// Gates the integer range checks. After CheckForDecimalPart returns false for any value,
		/// later values skip those checks and the integer flags keep their last state.
		/// </summary>
		bool IsIntegerValue { get; set; }

		#endregion

		#region Constructor

		public DoubleDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer)
			: base(dimention, storageAnalyzer)
		{
			IsIntegerValue = true;
			PossibleTypes.AddRange(new TypeCode[]
						{
							TypeCode.Int64, TypeCode.UInt64, TypeCode.Int32, TypeCode.UInt32, TypeCode.Int16, TypeCode.UInt16, TypeCode.SByte, TypeCode.Byte, TypeCode.Boolean
						}
						);
			InitialyzeTypes();
		}

		#endregion

		#region Protected methods

		protected override void AnalyzeValue()
		{
			if (IsIntegerValue)
			{
				IsIntegerValue = CheckForDecimalPart(CurrentValue);
				// Each flag clears the first time a value falls outside its type's range. For
				// example, 300 clears ToByte and ToSByte but leaves ToInt16 set.
				if (ToInt64) ToInt64 = CurrentValue >= Int64.MinValue && CurrentValue <= Int64.MaxValue;
				if (ToUInt64) ToUInt64 = CurrentValue >= UInt64.MinValue && CurrentValue <= UInt64.MaxValue;
				if (ToInt32) ToInt32 = CurrentValue >= Int32.MinValue && CurrentValue <= Int32.MaxValue;
				if (ToUInt32) ToUInt32 = CurrentValue >= UInt32.MinValue && CurrentValue <= UInt32.MaxValue;
				if (ToInt16) ToInt16 = CurrentValue >= Int16.MinValue && CurrentValue <= Int16.MaxValue;
				if (ToUInt16) ToUInt16 = CurrentValue >= UInt16.MinValue && CurrentValue <= UInt16.MaxValue;
				if (ToByte) ToByte = CurrentValue >= Byte.MinValue && CurrentValue <= Byte.MaxValue;
				if (ToSByte) ToSByte = CurrentValue >= SByte.MinValue && CurrentValue <= SByte.MaxValue;
			}
			// Runs whether or not the integer gate is open. For example, 0.5 or 2 clears ToBool.
			if (ToBool) ToBool = CurrentValue == 0 || CurrentValue == 1;
		}

		protected override bool TryGetValue(IDataRecord row, out double value)
		{
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}

			// Column 0 is read as a nullable float. A database null yields false with value 0,
			// signalling that the row has no value.
			var nullableFloat = TypeConversion.GetTypedNullableFloat(row, 0);
			value = nullableFloat.HasValue ? nullableFloat.Value : 0;

			return nullableFloat.HasValue;
		}

		#endregion
	}
}
