/*
 * Holds one row's values for a row-set part and resolves fields by source and column through that
 * part. SetRow or SetNullRow must run before Concat or GetField, which read the stored items.
 */
using System;
using System.Linq;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
	internal sealed class RowSetsPartRow<TSource, TColumn>
	{
		private readonly RowSetsPart<TSource, TColumn> Part;
		private ItemCollection<object> Items;

		public RowSetsPartRow(RowSetsPart<TSource, TColumn> part)
		{
			if (part == null)
			{
				throw new ArgumentNullException("part");
			}

			Part = part;
		}

		public void SetRow(ItemCollection<object> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			Items = items;
		}

		public void SetNullRow(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			// Pads with nulls, e.g. count 3 gives three null items.
			Items = Enumerable.Repeat<object>(null, count).ToItemCollection();
		}

		public ItemCollection<object> Concat(RowSetsPartRow<TSource, TColumn> other)
		{
			if (other == null)
			{
				throw new ArgumentOutOfRangeException("other");
			}

			// This row's items come first, then the other's: 2 items plus 3 give 5.
			return Items.Concat(other.Items).ToItemCollection();
		}

		public bool HasSource(TSource source)
		{
			return Part.HasSource(source);
		}

		public object GetField(TSource alias, TColumn name)
		{
			if (alias == null)
			{
				throw new ArgumentOutOfRangeException("alias");
			}

			// The part turns source and column into a position within this row's items.
			var index = Part.Index(alias, name);
			return Items[index];
		}

		public object GetField(int index)
		{
			return Items[index];
		}
	}
}
