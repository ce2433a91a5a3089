/*
 * Forwards to the generic RowSetsPart factory so callers get type inference for the source and
 * column types.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
	internal static class RowSetsPart
	{
		public static RowSetsPart<TSource, TColumn> Create<TSource, TColumn>(TSource source,
			ICollection<TColumn> columns, IEnumerable<ItemCollection<object>> rows)
		{
			return RowSetsPart<TSource, TColumn>.Create(source, columns, rows);
		}
	}
}
