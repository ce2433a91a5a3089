/*
 * Gathers statistics about one dimension from rows of value, row count and total field length, and
 * turns them into a SuggestedOptimization. Each call to AnalyzeRow adds the row's count and length
 * to the totals. It records whether a null was seen, and counts each new distinct value with an
 * estimated stored size. Subclasses supply TryGetValue to read typed values and may override
 * AnalyzeValue to narrow the candidate types held in ToType. GetSuggestedOptimization should be
 * called after all rows are fed, since it reads the running totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    internal class DimensionAnalyzer<TDimension> : IDimensionAnalyzer
    {
        /// <summary>
        /// Expected row layout: the value, how many rows hold that value, and the summed length of
        /// those fields.
        /// </summary>
        protected const int ValueColumnIndex = 0;
        protected const int CountColumnIndex = 1;
        protected const int LengthColumnIndex = 2;

        public DimensionAnalyzer(DimensionMetadata dimension, StorageOptimizationAnalyzer storageAnalyzer)
        {
            if (dimension == null)
            {
                throw new ArgumentNullException("dimention");
            }

            // Dictionary sizes above this limit are reported as 0 in GetConversion.
            MaxDictionarySize = storageAnalyzer.MaxDictionarySize;

            Dimension = dimension;
            var enumValues = Enum.GetValues(typeof(TypeCode));
            // One flag per TypeCode, indexed by the enum's integer value; all flags start false.
            ToType = new bool[enumValues.Length];

            // Starts empty; only types a subclass adds here can be switched on by InitialyzeTypes
            // and reported by GetTypes.
            PossibleTypes = new List<TypeCode>();

            IntegerTypes = new List<TypeCode>(new[]
            {
                TypeCode.Int64, TypeCode.UInt64, TypeCode.Int32, TypeCode.UInt32,
                TypeCode.Int16, TypeCode.UInt16, TypeCode.SByte, TypeCode.Byte,
            });

            NumericTypes = new List<TypeCode>(new[]
            {
                TypeCode.Double, TypeCode.Int64, TypeCode.UInt64, TypeCode.Int32, TypeCode.UInt32,
                TypeCode.Int16, TypeCode.UInt16, TypeCode.SByte, TypeCode.Byte,
            });

            // Fixed bytes per distinct value by kind; variable kinds get 0 and are sized from
            // field length alone.
            ItemSizeInBytes = GetDefaultSizeInBytes(Dimension.Type.Kind);

            // Multiplies average field length into bytes; 1 means one byte per symbol.
            BytesPerSymbol = 1;

            UniqueValues = new HashSet<TDimension>();
        }

        private int MaxDictionarySize { get; set; }

        private int ItemSizeInBytes { get; set; }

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

        protected bool[] ToType { get; private set; }

        protected bool IsNullable { get; set; }

        protected bool ToDouble
        {
            get { return ToType[(int)TypeCode.Double]; }
            set { ToType[(int)TypeCode.Double] = value; }
        }

        protected bool ToInt64
        {
            get { return ToType[(int)TypeCode.Int64]; }
            set { ToType[(int)TypeCode.Int64] = value; }
        }

        protected bool ToUInt64
        {
            get { return ToType[(int)TypeCode.UInt64]; }
            set { ToType[(int)TypeCode.UInt64] = value; }
        }

        protected bool ToInt32
        {
            get { return ToType[(int)TypeCode.Int32]; }
            set { ToType[(int)TypeCode.Int32] = value; }
        }

        protected bool ToUInt32
        {
            get { return ToType[(int)TypeCode.UInt32]; }
            set { ToType[(int)TypeCode.UInt32] = value; }
        }

        protected bool ToInt16
        {
            get { return ToType[(int)TypeCode.Int16]; }
            set { ToType[(int)TypeCode.Int16] = value; }
        }

        protected bool ToUInt16
        {
            get { return ToType[(int)TypeCode.UInt16]; }
            set { ToType[(int)TypeCode.UInt16] = value; }
        }

        protected bool ToByte
        {
            get { return ToType[(int)TypeCode.Byte]; }
            set { ToType[(int)TypeCode.Byte] = value; }
        }

        protected bool ToSByte
        {
            get { return ToType[(int)TypeCode.SByte]; }
            set { ToType[(int)TypeCode.SByte] = value; }
        }

        protected bool ToBool
        {
            get { return ToType[(int)TypeCode.Boolean]; }
            set { ToType[(int)TypeCode.Boolean] = value; }
        }


        private int GetDefaultSizeInBytes(ETypeKind typeKind)
        {
            switch (typeKind)
            {
                case ETypeKind.Bool:
                    return 1;
                case ETypeKind.Int:
                    return 4;
                case ETypeKind.Long:
                    return 8;
                case ETypeKind.Guid:
                    return 16;
                case ETypeKind.DateTime:
                    return 8;
                case ETypeKind.Double:
                case ETypeKind.String:
                case ETypeKind.Binary:
                default:
                    return 0;
            }
        }


        /// <summary>
        /// Call once per value row. Null rows still add their count and length to the totals, but
        /// only mark the dimension nullable.
        /// </summary>
        public void AnalyzeRow(IDataRecord row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            LoadDataFromRow(row);

            RowsCount += CurrentValueRowCount;
            SummaryFieldLength += CurrentValueFieldsLength;

            if (!IsNullValue)
            {
                // Add returns false for a value already seen, so a repeated value updates only the
                // totals.
                if (UniqueValues.Add(CurrentValue))
                {
                    DistinctValuesCount += 1;
                    // Example: an Int value (4 bytes) in 5 rows with total length 20 adds 4 + 1 *
                    // (20 / 5) = 8. A zero count skips the division.
                    DistinctValuesSize += ItemSizeInBytes + ((CurrentValueRowCount == 0) ? 0 : BytesPerSymbol * (CurrentValueFieldsLength / CurrentValueRowCount));

                    // Called only for the first sighting of each value, so subclass checks run
                    // once per distinct value.
                    AnalyzeValue();
                }
            }
            else if (!IsNullable)
            {
                IsNullable = true;
            }
        }

        private void LoadDataFromRow(IDataRecord row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // Null is decided from the column itself, before any typed read, so TryGetValue never
            // sees a DB null.
            IsNullValue = row.IsDBNull(ValueColumnIndex);

            TDimension value = default(TDimension);
            if (!IsNullValue)
            {
                // The return value is not used; on a failed read, value holds whatever the
                // override set, usually the default.
                TryGetValue(row, out value);
            }

            CurrentValue = value;

            // A missing count or length is taken as 0.
            CurrentValueRowCount = GetValuesCount(row);
            CurrentValueFieldsLength = GetFieldLength(row);
        }

        public SuggestedOptimization GetSuggestedOptimization()
        {
            // With no distinct values, no candidate types are reported even if flags are set.
            var typeCodes = (DistinctValuesCount > 0) ? GetTypes() : Enumerable.Empty<TypeCode>();
            return GetConversion(typeCodes);
        }

        protected virtual void AnalyzeValue()
        {
        }

        /// <summary>
        /// Yields in PossibleTypes order only the types whose flag is still true.
        /// </summary>
        private IEnumerable<TypeCode> GetTypes()
        {
            foreach (var type in PossibleTypes)
            {
                if (ToType[(int)type])
                {
                    yield return type;
                }
            }
        }

        private SuggestedOptimization GetConversion(IEnumerable<TypeCode> typeCodes)
        {
            // Add 1 to the number of unique values due to NULLs, if applicable.
            int dictionarySize = IsNullable ? DistinctValuesCount + 1 : DistinctValuesCount;
            // Example: 255 distinct values plus a null give 256. With a limit of 255 that becomes
            // 0, meaning no dictionary is suggested.
            dictionarySize = dictionarySize <= MaxDictionarySize ? dictionarySize : 0;

            // Integer division: total length 50 over 4 rows gives 12.
            var averageFieldLength = (RowsCount == 0) ? 0 : SummaryFieldLength / RowsCount;

            return new SuggestedOptimization(Dimension.Key, Dimension.Type, !IsNullable, typeCodes.AsItemCollection(), dictionarySize,
                DistinctValuesSize, DistinctValuesCount, averageFieldLength);
        }

        /// <summary>
        /// Switches every type in PossibleTypes on; later checks can only switch them off.
        /// </summary>
        protected void InitialyzeTypes()
        {
            foreach (var type in PossibleTypes)
            {
                ToType[(int)type] = true;
            }
        }

        /// <summary>
        /// Numeric only if the text parses as a double in invariant culture and prints back
        /// unchanged. Example: "1.50" parses to 1.5, which prints as "1.5". The texts differ, so
        /// all numeric types are cleared. "007" fails the same way.
        /// </summary>
        protected bool CheckForNumericValue(string stringValue, out double doubleValue)
        {
            var isNumeric = double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue);
            if (isNumeric)
            {
                isNumeric = stringValue.Equals(doubleValue.ToString(CultureInfo.InvariantCulture), StringComparison.InvariantCulture);
            }

            if (!isNumeric)
            {
                SetTypesToFalse(NumericTypes);
            }

            return isNumeric;
        }

        /// <summary>
        /// Returns true for whole numbers. Example: 2.5 % 1 is 0.5, so every integer type is
        /// cleared and false is returned. 3.0 keeps them.
        /// </summary>
        protected bool CheckForDecimalPart(double value)
        {
            bool result = (value % 1) != 0;
            if (result)
            {
                SetTypesToFalse(IntegerTypes);
            }

            return !result;
        }

        private void SetTypesToFalse(IEnumerable<TypeCode> types)
        {
            foreach (var type in types)
            {
                ToType[(int)type] = false;
            }
        }

        /// <summary>
        /// Base version reads nothing and yields the default value; typed subclasses override it.
        /// </summary>
        protected virtual bool TryGetValue(IDataRecord row, out TDimension value)
        {
            value = default(TDimension);
            return false;
        }

        private int GetValuesCount(IDataRecord row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // Count and length columns go through the same nullable int conversion; null gives 0.
            int? count = TypeConversion.GetTypedNullableInt(row, CountColumnIndex);
            if (count == null)
            {
                return 0;
            }

            return count.Value;
        }

        private int GetFieldLength(IDataRecord row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            int? length = TypeConversion.GetTypedNullableInt(row, LengthColumnIndex);
            if (length == null)
            {
                return 0;
            }

            return length.Value;
        }
    }
}
