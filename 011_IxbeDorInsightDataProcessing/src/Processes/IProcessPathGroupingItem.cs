/*
 * A grouped process path, held as an int list, together with a Count.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	public interface IProcessPathGroupingItem
	{
		IReadOnlyList<int> Path { get; }
		int Count { get; }
	}
}
