/*
 * Represents one drill-down key of a result row: either a plain value with an optional
 * translation, or a timed entry whose Value holds a DateTime? and whose Frequency marks it as
 * timed. Equality, hashing and the by-value comparer all split on IsTimed first. Timed entries
 * match by time and then frequency, and plain ones match through DimensionComparers.
 * ByTranslationComparer instead orders by the translation when one is present and not equal to an
 * empty string, and otherwise by the value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing
{
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	[KnownType(typeof(DateTimeInterval))]
	public sealed class ResultDrillDown : IEquatable<ResultDrillDown>, IResultValue
	{
		private const int NullValueHashCode      = 13;
		private const int NullTranslationHashCode = 17;
		private static readonly IEqualityComparer<DateTime?> DateTimeEqualityComparer = DimensionComparers.GetEqualityComparer< DateTime?>();
		private static readonly IComparer<DateTime?>         DateTimeComparer = DimensionComparers.GetComparer<DateTime?>();

		static ResultDrillDown()
		{
			ByValueComparer       = new ByValueResultDrillDownComparer();
			ByTranslationComparer = new ByTranslationResultDrillDownComparer();
		}

		public ResultDrillDown(object value, object translation = null)
		{
			Value       = value;
			Translation = translation;
		}

		/// <summary>
		/// Leaves Translation null. A null time still makes the entry timed, because IsTimed
		/// depends only on Frequency.
		/// </summary>
		public ResultDrillDown(DateTime? time, ETimeInterval frequency)
		{
			Value       = time;
			Frequency   = frequency;
		}

		/// <summary>
		/// Gets a comparer that compares result by their value.
		/// </summary>
		public static Comparer<ResultDrillDown> ByValueComparer { get; private set; }

		/// <summary>
		/// Gets a comparer that compares result by their value but respect non-empty translation.
		/// </summary>
		public static Comparer<ResultDrillDown> ByTranslationComparer { get; private set; }

		public DateTime? Time
		{
			get
			{
				if(!IsTimed)
					return null;

				// The cast relies on timed entries carrying a DateTime? in Value, as the timed
				// constructor stores it.
				return (DateTime?)Value;
			}
		}

		[DataMember(EmitDefaultValue = false)]
		public ETimeInterval? Frequency   { get; private set; }
		public bool           IsTimed     { [DebuggerStepThrough]get => Frequency != null;}

		/// <inheritdoc />
		public override bool Equals(object obj) => Equals(obj as ResultDrillDown);

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Translation is left out of the timed hash, matching Equals, which ignores it for
			// timed entries.
			if(IsTimed)
				return DateTimeEqualityComparer.GetHashCode(Time) ^ Frequency.GetHashCode();

			// Null parts use the fixed values 13 and 17, so an entry whose value and translation
			// are both null hashes to 13 ^ 17 = 28.
			int valueHash       = Value       != null ? DimensionComparers.EqualityComparer.GetHashCode(Value)       : NullValueHashCode;
			int translationHash = Translation != null ? DimensionComparers.EqualityComparer.GetHashCode(Translation) : NullTranslationHashCode;
			return valueHash ^ translationHash;
		}

		/// <inheritdoc />
		public override string ToString() => ResultExtensions.ToString(this);

		[DataMember]
		public object Value       { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public object Translation { get; private set; }

		// IEquatable<ResultDrillDown> impl

		public bool Equals(ResultDrillDown other)
		{
			// A timed entry and a plain entry never compare equal, even when their Value objects
			// match.
			if(other == null || other.IsTimed != IsTimed)
				return false;

			if(IsTimed)
			{
				if(!DateTimeEqualityComparer.Equals(Time, other.Time)) return false;
				if(Frequency != other.Frequency                      ) return false;

				return true;
			}

			return
				DimensionComparers.EqualityComparer.Equals(Value      , other.Value      ) &&
				DimensionComparers.EqualityComparer.Equals(Translation, other.Translation);
		}

		/// <summary>
		/// The static object.Equals handles null and same-reference cases before it calls the
		/// override. That is why the other == null check inside Equals returns without recursing,
		/// and why two null operands are equal.
		/// </summary>
		public static bool operator ==( ResultDrillDown left, ResultDrillDown right ) => Equals(left, right);
		public static bool operator !=( ResultDrillDown left, ResultDrillDown right ) => !(left==right);

		#region ByValueResultDrillDownComparer
		[Serializable]
		private sealed class ByValueResultDrillDownComparer : Comparer<ResultDrillDown>
		{
			/// <inheritdoc />
			public override int Compare(ResultDrillDown x, ResultDrillDown y)
			{
				if(x == null) return y == null ?  0 : -1;
				if(y == null) return           +1;

				// Nulls sort first, then plain entries, then timed entries.
				if(x.IsTimed != y.IsTimed)
					return x.IsTimed ? +1 : -1;

				if(x.IsTimed)
				{
					int timeCompare = DateTimeComparer.Compare(x.Time, y.Time);
					if(timeCompare              != 0) return timeCompare;
					// Frequency.Value cannot throw here because both entries passed the IsTimed
					// check.
					return Comparer<ETimeInterval>.Default.Compare(x.Frequency.Value, y.Frequency.Value);
				}

				return DimensionComparers.Comparer.Compare(x.Value, y.Value);
			}

			/// <summary>
			/// Every instance of this comparer is equal to every other and shares hash 1, so all of
			/// them are interchangeable.
			/// </summary>
			public override int GetHashCode () => 1;
			public override bool Equals(object obj) => obj is ByValueResultDrillDownComparer;
		}
		#endregion ByValueResultDrillDownComparer

		#region ByTranslationResultDrillDownComparer
		[Serializable]
		private sealed class ByTranslationResultDrillDownComparer : Comparer<ResultDrillDown>
		{
			/// <inheritdoc />
			public override int Compare(ResultDrillDown x, ResultDrillDown y)
			{
				if(x == null)
					return y == null ? 0 : -1;
				if(y == null)
					return + 1;

				// A timed entry has no translation, so it is ordered by its DateTime value. No
				// separate timed branch is used here.
				Func<ResultDrillDown, object> GetActualValue = item => item.Translation != null && !DimensionComparers.EqualityComparer.Equals( item.Translation, string.Empty) ? item.Translation : item.Value;

				object xvalue = GetActualValue(x);
				object yvalue = GetActualValue(y);

				return DimensionComparers.Comparer.Compare(xvalue, yvalue);
			}

			public override int GetHashCode () => 1;
			public override bool Equals(object obj) => obj is ByTranslationResultDrillDownComparer;
		}
		#endregion ByTranslationResultDrillDownComparer
	}
}
