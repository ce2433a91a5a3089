/*
 * Keyed collection of node clients in which each client's key is its link key. AsReadOnly wraps
 * this instance in a read-only keyed view.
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

        public NodeClientCollection(IEnumerable<NodeClientValue> items) : base(items, null)
        {
        }

        /// <summary>
        /// A null item throws instead of producing a null key.
        /// </summary>
        protected override string GetKeyForItem(NodeClientValue item)
        {
            if(item == null) throw new ArgumentNullException(nameof(item));
            return item.Link.Key;
        }

        public ReadOnlyKeyedItemCollection<string, NodeClientValue> AsReadOnly() => new ReadOnlyKeyedItemCollection<string, NodeClientValue>(this);
    }
}
