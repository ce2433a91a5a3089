/*
 * Orders values by a list of comparers in turn. Nulls sort first, and two nulls are equal. The
 * first comparer that returns a non-zero result decides the order, and if none does the result is
 * 0.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.Node.Services.Processes
{
	internal sealed class ProcessComparer<T> : Comparer<T>
	{
		public ProcessComparer(IEnumerable<IComparer<T>> comparers)
		{
			if (comparers == null)
				throw new ArgumentNullException("comparers");

			Comparers = comparers.ToReadOnlyList();
		}

		public IReadOnlyList<IComparer<T>> Comparers { get; private set; }

		public override int Compare(T x, T y)
		{
			if (x == null)
			{
				if (y != null)
					return -1;
				return 0;
			}

			if (y == null)
				return 1;

			var result = 0;
			foreach (IComparer<T> comparer in Comparers)
			{
				result = comparer.Compare(x, y);
				if (result != 0)
				{
					break;
				}
			}
			return result;
		}
	}
}
