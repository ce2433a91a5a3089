/*
 * An enumerable with an optional TotalCount; the nullable type allows no count at all.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IPagedEnumerable<out T> : IEnumerable<T>
	{
		int? TotalCount { get; }
	}
}
