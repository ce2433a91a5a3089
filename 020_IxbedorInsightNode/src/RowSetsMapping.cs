/*
 * Maps each source to a read-only lookup from column to row position, so a field's index can be
 * resolved or its presence tested first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.Node
{
	public sealed class RowSetsMapping<TSource, TColumn>
	{
		private ReadOnlyDictionary<TSource, ReadOnlyDictionary<TColumn, int>> Links { get; set; }

		public RowSetsMapping(IDictionary<TSource, ReadOnlyDictionary<TColumn, int>> links)
		{
			if (links == null)
			{
				throw new ArgumentNullException("links");
			}

			Links = links.AsReadOnly();
		}

		public RowSetsMapping(IDictionary<TSource, Dictionary<TColumn, int>> links)
		{
			if (links == null)
			{
				throw new ArgumentNullException("links");
			}

			// Each inner dictionary is wrapped read-only before the outer one, so neither level
			// can be changed through this mapping.
			Links = links.Select(item => Pair.Create(item.Key, item.Value.AsReadOnly())).ToDictionary()
				.AsReadOnly();
		}

		public int Index(TSource sourceAliasOrName, TColumn fieldName)
		{
			// Throws if the source or column is absent; HasLink is the non-throwing check.
			return Links[sourceAliasOrName][fieldName];
		}

		public bool HasSource(TSource sourceAliasOrName)
		{
			return Links.ContainsKey(sourceAliasOrName);
		}

		public bool HasLink(TSource sourceAliasOrName, TColumn fieldName)
		{
			ReadOnlyDictionary<TColumn, int> fieldLinks;
			// Short-circuits, so the column is looked up only when the source exists.
			return Links.TryGetValue(sourceAliasOrName, out fieldLinks) && fieldLinks.ContainsKey(fieldName);
		}
	}
}
