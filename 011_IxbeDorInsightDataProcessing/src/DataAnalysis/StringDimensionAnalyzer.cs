/*
 * Works out which narrower types a string dimension's values could be stored as. The constructor
 * lists candidate integer and boolean types. For each value, AnalyzeValue clears every candidate
 * flag that the value rules out. A cleared flag is never set back here, so one unsuitable value
 * rules a type out for the whole dimension.
 */
using System;
using System.Data;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore;
using static System.StringComparer;

namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	internal sealed class StringDimensionAnalyzer : DimensionAnalyzer<string>
	{
		private const string DefaultFalseValue = "0";
		private const string DefaultTrueValue = "1";

		private bool IsNumericValue { get; set; } = true;
		private bool IsIntegerValue { get; set; } = true;

		public StringDimensionAnalyzer(DimensionMetadata dimention, StorageOptimizationAnalyzer storageAnalyzer) : base(dimention, storageAnalyzer)
		{
			PossibleTypes.AddRange(new[]
			{
				TypeCode.Int64,
				TypeCode.UInt64,
				TypeCode.Int32,
				TypeCode.UInt32,
				TypeCode.Int16,
				TypeCode.UInt16,
				TypeCode.SByte,
				TypeCode.Byte,
				TypeCode.Boolean,
			});
			InitialyzeTypes();

			BytesPerSymbol = 2;
			IsNullable = true;
		}

		protected override void AnalyzeValue()
		{
			if (IsNumericValue)
			{
				IsNumericValue = ToDouble = CheckForNumericValue(CurrentValue, out double parsedValue);
				if (ToDouble && IsIntegerValue)
				{
					IsIntegerValue = CheckForDecimalPart(parsedValue);
					// Range checks narrow the integer candidates: "300" clears Byte and SByte but
					// keeps Int16, and "-5" clears every unsigned type.
					if (ToInt64)
					{
						ToInt64 = parsedValue >= (double)Int64.MinValue && parsedValue <= (double)Int64.MaxValue;
					}

					if (ToUInt64)
					{
						ToUInt64 = parsedValue >= (double)UInt64.MinValue && parsedValue <= (double)UInt64.MaxValue;
					}

					if (ToInt32)
					{
						ToInt32 = parsedValue >= (double)Int32.MinValue && parsedValue <= (double)Int32.MaxValue;
					}

					if (ToUInt32)
					{
						ToUInt32 = parsedValue >= (double)UInt32.MinValue && parsedValue <= (double)UInt32.MaxValue;
					}

					if (ToInt16)
					{
						ToInt16 = parsedValue >= (double)Int16.MinValue && parsedValue <= (double)Int16.MaxValue;
					}

					if (ToUInt16)
					{
						ToUInt16 = parsedValue >= (double)UInt16.MinValue && parsedValue <= (double)UInt16.MaxValue;
					}

					if (ToByte)
					{
						ToByte = parsedValue >= (double)Byte.MinValue && parsedValue <= (double)Byte.MaxValue;
					}

					if (ToSByte)
					{
						ToSByte = parsedValue >= (double)SByte.MinValue && parsedValue <= (double)SByte.MaxValue;
					}
				}
			}

			if (ToBool)
			{
				// Only "0" or "1" keep Boolean possible; a value such as "true" clears it.
				ToBool = OrdinalIgnoreCase.Equals(CurrentValue, DefaultFalseValue) || OrdinalIgnoreCase.Equals(CurrentValue, DefaultTrueValue);
			}
		}

		protected override bool TryGetValue(IDataRecord row, out string value)
		{
			if (row == null)
			{
				throw new ArgumentNullException(nameof(row));
			}

			// Reads column 0 of the row; a database null yields a null value and false.
			value = row.IsDBNull(0) ? null : row.GetTypedString(0);

			return value != null;
		}
	}
}
