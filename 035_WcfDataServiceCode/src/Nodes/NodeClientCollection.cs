/*
 * Keeps node clients keyed by their link key, so each key stands for one client; GetKeyForItem
 * supplies that key and AsReadOnly wraps this same collection in a read-only keyed view.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace WcfDataService.Code.Nodes
{
	[Serializable]
	internal sealed class NodeClientCollection : KeyedItemCollection<string, NodeClientValue>
	{
		public NodeClientCollection()
		{
		}

		public NodeClientCollection(IEnumerable<NodeClientValue> items)
			: base(items)
		{
		}

		/// <summary>
		/// The key is read from the item's link, so an item must have a non-null Link.
		/// </summary>
		protected override string GetKeyForItem(NodeClientValue item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			return item.Link.Key;
		}

		public ReadOnlyKeyedItemCollection<string, NodeClientValue> AsReadOnly()
		{
			return new ReadOnlyKeyedItemCollection<string, NodeClientValue>(this);
		}
	}
}
