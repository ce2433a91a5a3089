using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Compares drill-down value lists item by item, each by its value and its translation (the
	/// title shown); timed items by time and frequency.
	/// </summary>
	internal sealed class DrillDownCollectionComparerByTitle : IEqualityComparer<ICollection<ResultDrillDown>>
	{
		public bool Equals(ICollection<ResultDrillDown> x, ICollection<ResultDrillDown> y)
		{
			if (ReferenceEquals(x, y)) return true;
			if (x == null || y == null || x.Count != y.Count) return false;

			return x.SequenceEqual(y);
		}

		public int GetHashCode(ICollection<ResultDrillDown> obj)
		{
			if (obj == null) return 0;

			int hash = obj.Count;
			foreach (var item in obj)
			{
				hash = unchecked(hash * 31 + (item?.GetHashCode() ?? 0));
			}

			return hash;
		}
	}
}
