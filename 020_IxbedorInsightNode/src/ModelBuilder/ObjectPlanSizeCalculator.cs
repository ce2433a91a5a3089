using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	/// <summary>
	/// Data objects memory calculation class.
	/// </summary>
	public static class ObjectPlanSizeCalculator
	{
		static ObjectPlanSizeCalculator()
		{
			// Sizes are byte estimates that depend on pointer width, so they are fixed once per
			// process from Environment.Is64BitProcess and never change afterwards.
			IndexRangeSize = Environment.Is64BitProcess ? 24 : 16;
			IndexInfoInt32Size = Environment.Is64BitProcess ? 32 : 20;
			ReferenceSize = (uint)(Environment.Is64BitProcess ? 8 : 4);
			DictionaryItemHypoteticSize = 64;
			BaseByteArraySize = (uint)(Environment.Is64BitProcess ? 24 : 16);
			BaseStringSize = (uint)(Environment.Is64BitProcess ? 26 : 18);
			RowSetBaseSize = 32;

			// Keys must cover every field type a dimension can have; GetIndexInfoSizeInArray
			// throws for any type missing here.
			IndexInfoInArraySizes = new Dictionary<Type, int>
			{
				{ typeof(int), 12 },
				{ typeof(UInt32), 12 },
				{ typeof(Int16), 12 },
				{ typeof(Int16?), 12 },
				{ typeof(UInt16), 12 },
				{ typeof(UInt16?), 12 },
				{ typeof(byte), 12 },
				{ typeof(byte?), 12 },
				{ typeof(bool), 12 },
				{ typeof(bool?), 12 },
				{ typeof(sbyte), 12 },
				{ typeof(sbyte?), 12 },
				{ typeof(int?), GetSize(18, 12) },
				{ typeof(UInt32?), GetSize(18, 16) },
				{ typeof(string), GetSize(16, 12) },
				{ typeof(byte[]), GetSize(16, 12) },
				{ typeof(DateTime?), GetSize(24, 20) },
				{ typeof(DateTime), 16 },
				{ typeof(double), 16 },

				// ReSharper disable once BuiltInTypeReferenceStyle
				{ typeof(Int64), 16 },
				// ReSharper disable once BuiltInTypeReferenceStyle
				{ typeof(UInt64), 16 },
				{ typeof(double?), 24 },

				// ReSharper disable once BuiltInTypeReferenceStyle
				{ typeof(Int64?), 24 },
				// ReSharper disable once BuiltInTypeReferenceStyle
				{ typeof(UInt64?), 24 }
			};
		}

		/// <summary>
		/// Helper method for getting size.
		/// </summary>
		private static int GetSize(int x64Size, int x86Size)
		{
			// Picks the 64-bit figure in a 64-bit process, else the 32-bit one; for example
			// GetSize(18, 12) gives 18 or 12.
			return Environment.Is64BitProcess ? x64Size : x86Size;
		}

		/// <summary>
		/// Gets index range size in bytes.
		/// </summary>
		public static int IndexRangeSize { get; private set; }

		/// <summary>
		/// Gets size of <see cref="IndexInfo{T}"/> enclosing <see cref="IndexInfo{Int32}"/> in bytes.
		/// </summary>
		public static int IndexInfoInt32Size { get; private set; }

		/// <summary>
		/// Gets sizes of an index info item in an array, by its generic argument type.
		/// </summary>
		private static Dictionary<Type, int> IndexInfoInArraySizes { get; set; }

		/// <summary>
		/// Gets item size for a dictionary.
		/// </summary>
		public static uint DictionaryItemHypoteticSize { get; private set; }

		/// <summary>
		/// Gets hypotetic base size of a byte array.
		/// </summary>
		public static uint BaseByteArraySize { get; private set; }

		/// <summary>
		/// Gets hypotetic base size of a string.
		/// </summary>
		public static uint BaseStringSize { get; private set; }

		/// <summary>
		/// Gets size of a single reference.
		/// </summary>
		public static uint ReferenceSize { get; private set; }

		/// <summary>
		/// Gets size of <see cref="RowSet"/>.
		/// </summary>
		public static uint RowSetBaseSize { get; private set; }

		/// <summary>
		/// Gets <see cref="IndexInfo{T}"/> size in bytes for <see cref="IndexInfo{TRange}"/> when enclosing <see cref="IndexRangeEnumerator{T}.Progression"/>.
		/// </summary>
		/// <param name="genericArgument">Type of <see cref="IndexInfo{TRange}"/>'s generic argument.</param>
		public static int GetIndexInfoSizeInArray(Type genericArgument)
		{
			int result;
			// Unknown types are not given a default size, so an unlisted field type fails the
			// whole estimate instead of undercounting it.
			if (IndexInfoInArraySizes.TryGetValue(genericArgument, out result))
			{
				return result;
			}
			else
			{
				string genericArgumentName = genericArgument.Name;
				if (genericArgument.IsGenericType)
				{
					var genericArgs = genericArgument.GetGenericArguments();
					if (genericArgs.Length > 0)
					{
						// Adds the first generic argument so a nullable shows as "Nullable`1
						// [Decimal]" rather than only "Nullable`1".
						genericArgumentName = string.Format("{0} [{1}]", genericArgumentName, genericArgs[0].Name);
					}
				}
				throw new NotImplementedException("GetIndexInfoSizeInArray for " + genericArgumentName);
			}
		}

		/// <summary>
		/// Gets hypotetic size of all <see cref="RowSet"/>s contained in a <see cref="ResultTable"/>. 
		/// </summary>
		/// <param name="plans">List of <see cref="ObjectPlan"/>s</param>
		/// <param name="dimensions">Dictionary of dimensions.</param>
		/// <param name="modelCount">Count of models per object.</param>
		/// <param name="modelSize">Size of a model.</param>
		/// <param name="minValue">Minimum value of a row time in a <see cref="ResultTable"/>.</param>
		/// <param name="maxValue">Maximum value of a row time in a <see cref="ResultTable"/>.</param>
		public static ulong GetHypoteticUsedMemory(
			IReadOnlyList<ObjectPlan> plans,
			IReadOnlyDictionary<string, DimensionInfo> dimensions,
			int modelCount,
			int modelSize,
			DateTime? minValue,
			DateTime? maxValue)
		{
			if (plans == null)
			{
				throw new ArgumentNullException("plan");
			}
			if (plans.Count == 0)
			{
				throw new ArgumentException("Plan should not be empty");
			}
			if (dimensions == null)
			{
				throw new ArgumentNullException("dimensions");
			}

			// Starts from the model storage itself, e.g. 1000 models of 200 bytes give 200000
			// before any index cost.
			ulong result = ((ulong)modelCount * (ulong)modelSize);
			foreach (var plan in plans)
			{
				foreach (var timeField in plan.TimeFields)
				{
					// Without both bounds a single row set is assumed; otherwise the count follows
					// the plan frequency over maxValue minus minValue.
					var rowSetCount = (ulong)(minValue.HasValue && maxValue.HasValue ? GetRowSetsCount(plan, maxValue.Value - minValue.Value) : 1);
					result += rowSetCount * RowSetBaseSize;
					// Only the first IndexingDepth dimensions are indexed, so deeper dimensions
					// add no range or index cost.
					for (int dimIndex = 0; dimIndex < plan.IndexingDepth; dimIndex++)
					{
						string dimension = plan.Dimensions[dimIndex].Key;
						var rangesCount = GetRangesSize(plan, dimensions, dimIndex, rowSetCount, modelCount);
						result += rangesCount * (ulong)IndexInfoInt32Size;

						// Throws KeyNotFoundException if a plan dimension is missing from the
						// dimensions dictionary.
						var dimensionIndicesSize = (ulong)dimensions[dimension].DistinctValuesCount * (ulong)GetIndexInfoSizeInArray(dimensions[dimension].FieldType);
						result += dimensionIndicesSize;
					}

					// One reference per model for every time field of every plan.
					result += ((ulong)modelCount * ReferenceSize);
				}
			}

			// String storage is counted once, from the first plan only, since it is shared across
			// plans rather than repeated per plan.
			result += GetStringSizes(plans.First(), dimensions, modelCount);
			return result;
		}

		/// <summary>
		/// Gets hypotetic size of strings held by string dimensions. 
		/// </summary>
		/// <param name="plan"><see cref="ObjectPlan"/></param>
		/// <param name="dimensions">Dictionary of dimensions.</param>
		/// <param name="modelCount">Count of models per object.</param>
		private static ulong GetStringSizes(ObjectPlan plan, IReadOnlyDictionary<string, DimensionInfo> dimensions, int modelCount)
		{
			ulong stringSize = 0;
			foreach (var dimension in dimensions.Where(dim => dim.Value.FieldType == typeof(string)))
			{
				// Every string dimension in the dictionary must also exist in the plan, or the
				// lookup fails.
				var dimPlan = plan.Dimensions[dimension.Key];
				var dimOptimization = dimPlan.Optimization;
				if (dimOptimization != null && dimOptimization.DictionarySize > 0)
				{
					// Dictionary strings are stored once per distinct value at two bytes per char,
					// e.g. 100 values of 10 chars give 100 * (20 + 64) = 8400.
					stringSize += (ulong)dimension.Value.DistinctValuesCount * ((ulong)(dimension.Value.AverageCharCount * 2) + DictionaryItemHypoteticSize);
				}
				else if (dimOptimization != null && dimOptimization.IsAsciiString)
				{
					// ASCII strings take one byte per char plus the byte-array header, for every
					// model.
					stringSize += ((ulong)dimension.Value.AverageCharCount + BaseByteArraySize) * (ulong)modelCount;
				}
				else
				{
					//	We'll calculate it twice since we don't know exactlyh how previously given string was shared.
					stringSize += ((ulong)dimension.Value.AverageCharCount + BaseStringSize) * (ulong)modelCount * 2;
				}
			}
			return stringSize;
		}

		/// <summary>
		/// Gets hypotetic number of index ranges for a dimension of a plan. 
		/// </summary>
		/// <param name="plan"><see cref="ObjectPlan"/></param>
		/// <param name="dimensions">Dictionary of dimensions.</param>
		/// <param name="dimIndex">Index of a dimision in a <paramref name="plan"/> .</param>
		/// <param name="rowSetsCount">Number of <see cref="RowSet"/>s in a <see cref="ResultTable"/>.</param>
		/// <param name="modelCount">Count of models per object.</param>
		private static ulong GetRangesSize(
			ObjectPlan plan,
			IReadOnlyDictionary<string, DimensionInfo> dimensions,
			int dimIndex,
			ulong rowSetsCount,
			int modelCount)
		{
			// Each deeper dimension scales the combined count down by 0.7; e.g. dimIndex 1, 10 row
			// sets, 5 and 4 distinct values give 0.7 * 10 * 5 * 4 = 140.
			double result = (Math.Pow(DistributionMultiplier, dimIndex) * rowSetsCount);
			var indicesMax = (double)(modelCount * MaxRangesMultiplier);
			for (int dim = 0; dim <= dimIndex; dim++)
			{
				var dimension = dimensions[plan.Dimensions[dim].Key];
				result *= dimension.DistinctValuesCount;
				// The count is capped at 0.36 of the model count, and the loop stops as soon as
				// the cap is reached.
				if (result >= indicesMax)
				{
					return (ulong)indicesMax;
				}
			}
			return (ulong)result;
		}

		/// <summary>
		/// Calculates number of row sets in a period of time for the plan.
		/// </summary>
		private static ulong GetRowSetsCount(ObjectPlan plan, TimeSpan interval)
		{
			switch (plan.Frequency)
			{
				case Frequency.Hours:
					// Counts are rounded up so a partial period still gets its own row set; 90
					// minutes at hourly frequency gives 2.
					return (ulong)Math.Ceiling(interval.TotalHours);
				case Frequency.Minutes:
					return (ulong)Math.Ceiling(interval.TotalMinutes);
				case Frequency.Months:
					// Months, quarters and years use fixed 30, 90 and 365 day lengths, so the
					// result is approximate.
					return (ulong)Math.Ceiling(interval.TotalDays / 30d);
				case Frequency.Quarters:
					return (ulong)Math.Ceiling(interval.TotalDays / 90d);
				case Frequency.Seconds:
					return (ulong)Math.Ceiling(interval.TotalSeconds);
				case Frequency.Weeks:
					return (ulong)Math.Ceiling(interval.TotalDays / 7d);
				case Frequency.Years:
					return (ulong)Math.Ceiling(interval.TotalDays / 365d);
				default:
					// Any other frequency, including daily, is counted in days.
					return (ulong)Math.Ceiling(interval.TotalDays);
			}
		}


		/// <summary>
		/// Provides calculation of memory used by dimensions. 
		/// </summary>
		public sealed class DimensionInfo
		{
			public DimensionInfo(Type fieldType, int distinctValuesCount, int dictionarySizeInBytes, int averageCharCount)
			{
				this.FieldType = fieldType;
				this.DistinctValuesCount = distinctValuesCount;
				this.DictionarySizeInBytes = dictionarySizeInBytes;
				this.AverageCharCount = averageCharCount;
			}

			/// <summary>
			/// Indicates the dimension's field type.
			/// </summary>
			public Type FieldType { get; private set; }

			/// <summary>
			/// Indicates the distinct values count.
			/// </summary>
			public int DistinctValuesCount { get; private set; }

			/// <summary>
			/// Indicates the approximate dictionary size in bytes.
			/// </summary>
			public int DictionarySizeInBytes { get; private set; }

			/// <summary>
			/// Indicates the average char count.
			/// </summary>
			public int AverageCharCount { get; private set; }
		}

		public const double DistributionMultiplier = 0.7;
		public const double MaxRangesMultiplier = 0.36;
	}
}
