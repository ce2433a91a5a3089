/*
 * Indexes node links by their Key, so the KeyedCollection base rejects a duplicate key when an
 * item is added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ixbedor.Insight.Node.Client {
  public sealed class NodeLinkCollection : KeyedCollection<String, NodeLink> {
    public int Add(IEnumerable<NodeLink> items) {
      if (items == null) {
        throw new ArgumentNullException("items");
      }

      var count = Count;

      foreach (var item in items) {
        Add(item);
      }

      // Returns how many items were added: with 3 before and 2 added, 5 - 3 gives 2. If an add
      // throws partway, the earlier items stay in the collection.
      return Count - count;
    }

    protected override String GetKeyForItem(NodeLink item) {
      if (item == null) {
        throw new ArgumentNullException("item");
      }

      return item.Key;
    }
  }
}
