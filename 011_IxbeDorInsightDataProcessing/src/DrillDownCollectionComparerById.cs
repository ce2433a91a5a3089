/*
 * Equality for drill-down value lists where only values matter. Two lists match when they have the
 * same count and their items match pairwise in enumeration order. The hash mixes the count with
 * each item's hash, in order, from the same fields Equals compares.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Compares drill-down value lists item by item by value only, so rows that differ just in
	/// their translations match; timed items by time and frequency.
	/// </summary>
	internal sealed class DrillDownCollectionComparerById : IEqualityComparer<ICollection<ResultDrillDown>>
	{
		public bool Equals(ICollection<ResultDrillDown> x, ICollection<ResultDrillDown> y)
		{
			if (ReferenceEquals(x, y)) return true;
			// Counts are compared first, so the pairwise loop below cannot stop early because one
			// list ran out.
			if (x == null || y == null || x.Count != y.Count) return false;

			using (var left = x.GetEnumerator())
			using (var right = y.GetEnumerator())
			{
				while (left.MoveNext() && right.MoveNext())
				{
					if (!ItemEquals(left.Current, right.Current)) return false;
				}
			}

			return true;
		}

		public int GetHashCode(ICollection<ResultDrillDown> obj)
		{
			if (obj == null) return 0;

			int hash = obj.Count;
			foreach (var item in obj)
			{
				// Order matters: a list of two items hashing to 5 and 7 gives (2*31+5)*31+7 =
				// 2084.
				hash = unchecked(hash * 31 + ItemHashCode(item));
			}

			return hash;
		}

		private static bool ItemEquals(ResultDrillDown x, ResultDrillDown y)
		{
			if (ReferenceEquals(x, y)) return true;
			// A timed item never matches an untimed one.
			if (x == null || y == null || x.IsTimed != y.IsTimed) return false;

			if (x.IsTimed)
			{
				return x.Time == y.Time && x.Frequency == y.Frequency;
			}

			return DimensionComparers.EqualityComparer.Equals(x.Value, y.Value);
		}

		private static int ItemHashCode(ResultDrillDown item)
		{
			if (item == null) return 0;

			// Timed items hash only time and frequency; a null value hashes to 0.
			return item.IsTimed
				? item.Time.GetHashCode() ^ item.Frequency.GetHashCode()
				: (item.Value != null ? DimensionComparers.EqualityComparer.GetHashCode(item.Value) : 0);
		}
	}
}
