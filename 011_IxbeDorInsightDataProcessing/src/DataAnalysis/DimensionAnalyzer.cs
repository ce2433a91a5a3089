/*
 * Accumulates statistics for one dimension from grouped query rows and turns them into a
 * SuggestedOptimization. Each AnalyzeRow call reads a row laid out as value, row count and summed
 * length, and adds the count and length to running totals. A null value marks the dimension
 * nullable. A value not seen before raises the distinct count and estimated distinct size, then
 * calls the AnalyzeValue hook. Derived classes supply TryGetValue for their type and may clear
 * ToType flags through CheckForNumericValue and CheckForDecimalPart. GetSuggestedOptimization
 * reads the totals, so it reflects only the rows analyzed so far.
 */
namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	using System;
	using JetBrains.Annotations;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.Linq;
	using System.Runtime.InteropServices;
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.Common.TypeUtils;
	using IxbeDor.Insight.DataDefs.DocumentModels;

	internal class DimensionAnalyzer<TDimension> : IDimensionAnalyzer
	{
		protected const int ValueColumnIndex = 0;
		protected const int CountColumnIndex = 1;
		protected const int LengthColumnIndex = 2;

		/// <summary>
		/// One flag slot per TypeCode enum value; ToType is indexed by a type code's numeric value.
		/// </summary>
		private static readonly int TypesCount = Enum.GetValues(typeof(TypeCode)).Length;

		public DimensionAnalyzer(DimensionMetadata dimension, StorageOptimizationAnalyzer storageAnalyzer)
		{
			if (dimension == null)
			{
				throw new ArgumentNullException(nameof(dimension));
			}

			MaxDictionarySize = storageAnalyzer.MaxDictionarySize;
			Dimension = dimension;
			ToType = new bool[TypesCount];
			PossibleTypes = new List<TypeCode>();
			// IntegerTypes and NumericTypes are the groups cleared together by CheckForDecimalPart
			// and CheckForNumericValue; NumericTypes is the integer list plus Double.
			IntegerTypes = new List<TypeCode>(8)
			{
				TypeCode.Int64,
				TypeCode.UInt64,
				TypeCode.Int32,
				TypeCode.UInt32,
				TypeCode.Int16,
				TypeCode.UInt16,
				TypeCode.SByte,
				TypeCode.Byte,
			};
			NumericTypes = new List<TypeCode>(9)
			{
				TypeCode.Double,
				TypeCode.Int64,
				TypeCode.UInt64,
				TypeCode.Int32,
				TypeCode.UInt32,
				TypeCode.Int16,
				TypeCode.UInt16,
				TypeCode.SByte,
				TypeCode.Byte,
			};
			ItemSizeInBytes = GetDefaultSizeInBytes(dimension.Type.Kind);
			BytesPerSymbol = 1;
			UniqueValues = new HashSet<TDimension>();
		}

		private int MaxDictionarySize { get; }

		private int ItemSizeInBytes { get; }

		/// <summary>
		/// Gets analyzed dimension.
		/// </summary>
		/// <value>Analyzed dimension.</value>
		public DimensionMetadata Dimension { get; set; }

		protected TDimension CurrentValue { get; set; }

		protected int CurrentValueRowCount { get; set; }

		protected int CurrentValueFieldsLength { get; set; }

		protected bool IsNullValue { get; set; }

		protected int BytesPerSymbol { get; set; }

		protected HashSet<TDimension> UniqueValues { get; set; }

		protected int DistinctValuesSize { get; set; }

		protected int SummaryFieldLength { get; set; }

		protected int DistinctValuesCount { get; set; }

		protected int RowsCount { get; set; }

		protected List<TypeCode> PossibleTypes { get; set; }

		protected List<TypeCode> IntegerTypes { get; set; }

		protected List<TypeCode> NumericTypes { get; set; }

		protected bool IsNullable { get; set; }

		protected bool[] ToType { get; }

		protected bool ToDouble
		{
			get => ToType[(int)TypeCode.Double];
			set => ToType[(int)TypeCode.Double] = value;
		}

		protected bool ToInt64
		{
			get => ToType[(int)TypeCode.Int64];
			set => ToType[(int)TypeCode.Int64] = value;
		}

		protected bool ToUInt64
		{
			get => ToType[(int)TypeCode.UInt64];
			set => ToType[(int)TypeCode.UInt64] = value;
		}

		protected bool ToInt32
		{
			get => ToType[(int)TypeCode.Int32];
			set => ToType[(int)TypeCode.Int32] = value;
		}

		protected bool ToUInt32
		{
			get => ToType[(int)TypeCode.UInt32];
			set => ToType[(int)TypeCode.UInt32] = value;
		}

		protected bool ToInt16
		{
			get => ToType[(int)TypeCode.Int16];
			set => ToType[(int)TypeCode.Int16] = value;
		}

		protected bool ToUInt16
		{
			get => ToType[(int)TypeCode.UInt16];
			set => ToType[(int)TypeCode.UInt16] = value;
		}

		protected bool ToByte
		{
			get => ToType[(int)TypeCode.Byte];
			set => ToType[(int)TypeCode.Byte] = value;
		}

		protected bool ToSByte
		{
			get => ToType[(int)TypeCode.SByte];
			set => ToType[(int)TypeCode.SByte] = value;
		}

		protected bool ToBool
		{
			get => ToType[(int)TypeCode.Boolean];
			set => ToType[(int)TypeCode.Boolean] = value;
		}

		private static int GetDefaultSizeInBytes(ETypeKind typeKind)
		{
			switch (typeKind)
			{
				case ETypeKind.Bool:
					return 1;

				case ETypeKind.Int:
					return 4;

				case ETypeKind.Float:
					return 8;

				case ETypeKind.Guid:
					return Marshal.SizeOf<Guid>();

				case ETypeKind.DateTime:
					return Marshal.SizeOf<DateTime>();

				// Kinds without a case get 0, so their distinct size comes only from measured
				// length.
				default:
					return 0;
			}
		}

		public void AnalyzeRow(IDataRecord row)
		{
			if (row == null)
			{
				throw new ArgumentNullException(nameof(row));
			}

			LoadDataFromRow(row);

			// The totals include null rows, so the average field length in GetConversion is taken
			// over every row.
			RowsCount += CurrentValueRowCount;
			SummaryFieldLength += CurrentValueFieldsLength;
			// A null value only marks the dimension nullable; it never enters UniqueValues or the
			// distinct count.
			if (IsNullValue)
			{
				if (!IsNullable)
				{
					IsNullable = true;
				}

				return;
			}

			// A duplicate value was already counted, so only the row totals above change.
			if (!UniqueValues.Add(CurrentValue))
			{
				return;
			}

			DistinctValuesCount++;
			// Each new value adds the fixed item size plus its average length in this row, rounded
			// down. Example: an Unknown-kind value (item size 0) with count 4 and length 30 adds
			// 30 / 4 = 7. A zero count adds only the item size.
			DistinctValuesSize = DistinctValuesSize + (ItemSizeInBytes + ((CurrentValueRowCount == 0) ? 0 : BytesPerSymbol * (CurrentValueFieldsLength / CurrentValueRowCount)));

			AnalyzeValue();
		}

		private void LoadDataFromRow(IDataRecord row)
		{
			if (row == null)
			{
				throw new ArgumentNullException(nameof(row));
			}

			IsNullValue = row.IsDBNull(ValueColumnIndex);
			// A null value keeps default(TDimension). The result of TryGetValue is not checked, so
			// a failed read also leaves the default.
			var currentValue = default(TDimension);
			if (!IsNullValue)
			{
				TryGetValue(row, out currentValue);
			}

			CurrentValue = currentValue;
			CurrentValueRowCount = GetValuesCount(row);
			CurrentValueFieldsLength = GetFieldLength(row);
		}

		public SuggestedOptimization GetSuggestedOptimization()
		{
			// With no distinct non-null value, no types are suggested. Otherwise only
			// PossibleTypes whose ToType flag is still set are reported, so an empty PossibleTypes
			// reports none.
			var types = DistinctValuesCount > 0 ? GetTypes() : Enumerable.Empty<TypeCode>();
			return GetConversion(types);
		}

		protected virtual void AnalyzeValue()
		{
		}

		private IEnumerable<TypeCode> GetTypes()
		{
			foreach (var typeCode in PossibleTypes)
			{
				if (ToType[(int)typeCode])
				{
					yield return typeCode;
				}
			}
		}

		private SuggestedOptimization GetConversion([NotNull] [ItemCanBeNull] IEnumerable<TypeCode> typeCodes)
		{
			if (typeCodes == null)
			{
				throw new ArgumentNullException(nameof(typeCodes));
			}

			// A null adds one dictionary entry, and a size above MaxDictionarySize becomes 0.
			// Example: 5 distinct values plus null with a maximum of 5 gives 6, reported as 0. The
			// average length uses integer division, and is 0 when no rows were seen.
			var dictionaryLength = IsNullable ? DistinctValuesCount + 1 : DistinctValuesCount;
			dictionaryLength = dictionaryLength <= MaxDictionarySize ? dictionaryLength : 0;
			var averageFieldLength = RowsCount == 0 ? 0 : SummaryFieldLength / RowsCount;

			return new SuggestedOptimization(Dimension.Key, Dimension.Type, !IsNullable, typeCodes.AsItemCollection(), dictionaryLength, DistinctValuesSize, DistinctValuesCount, averageFieldLength);
		}

		/// <summary>
		/// Only codes in PossibleTypes at the time of the call are set; the Check methods then
		/// clear the flags that the values rule out.
		/// </summary>
		protected void InitialyzeTypes()
		{
			foreach (var typeCode in PossibleTypes)
			{
				ToType[(int)typeCode] = true;
			}
		}

		protected bool CheckForNumericValue(string stringValue, out double doubleValue)
		{
			// A string counts as numeric only if it parses in the invariant culture and prints
			// back to the same string, so "1.50" or "01" fail. Any failure clears every numeric
			// flag, Double included.
			var result = double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue);
			if (result)
			{
				result = stringValue.Equals(doubleValue.ToString(CultureInfo.InvariantCulture), StringComparison.InvariantCulture);
			}

			if (!result)
			{
				SetTypesToFalse(NumericTypes);
			}

			return result;
		}

		protected bool CheckForDecimalPart(double value)
		{
			// A fractional part clears all integer flags and makes the method return false. For
			// example, 2.5 % 1 = 0.5 gives false, while 3.0 gives true.
			var result = value % 1 != 0;
			if (result)
			{
				SetTypesToFalse(IntegerTypes);
			}

			return !result;
		}

		private void SetTypesToFalse([NotNull] [ItemNotNull] IEnumerable<TypeCode> types)
		{
			if (types == null)
			{
				throw new ArgumentNullException(nameof(types));
			}

			foreach (var type in types)
			{
				ToType[(int)type] = false;
			}
		}

		protected virtual bool TryGetValue([NotNull] IDataRecord row, out TDimension value)
		{
			value = default;
			return false;
		}

		/// <summary>
		/// Splits a nullable into its value, which is default when null, and whether a value was
		/// present.
		/// </summary>
		protected static bool GetNullableValue<T>(T? result, out T value)
			where T : struct
		{
			value = result.GetValueOrDefault();
			return result != null;
		}

		private int GetValuesCount(IDataRecord row)
		{
			if (row == null)
			{
				throw new ArgumentNullException(nameof(row));
			}

			// A null count in column 1 reads as 0, which AnalyzeRow treats as no rows.
			return TypedReader.GetTypedNullableInt(row, CountColumnIndex).GetValueOrDefault();
		}

		private int GetFieldLength(IDataRecord row)
		{
			if (row == null)
			{
				throw new ArgumentNullException(nameof(row));
			}

			// A null length in column 2 reads as 0.
			return TypedReader.GetTypedNullableInt(row, LengthColumnIndex).GetValueOrDefault();
		}
	}
}
