using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DocumentModels {
	/// <summary>
	/// This collection holds dimension items keyed by their identifiers.
	/// </summary>
	[Serializable]
	public class DimensionItemCollection : KeyedItemCollection<string, DimensionItem> {

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="DimensionItemCollection" /> class that is empty and has
		/// the default initial capacity.
		/// </summary>
		public DimensionItemCollection() {
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="DimensionItemCollection" /> class that contains items
		/// copied from the specified collection.
		/// </summary>
		/// <param name="items">
		/// The collection whose items are copied to the new list
		/// <see cref="DimensionItemCollection" />
		/// .
		/// </param>
		public DimensionItemCollection(System.Collections.Generic.IEnumerable<DimensionItem> items) :
			base(items, null) {
		}

		/// <summary>
		/// Extracts the key from the specified element.
		/// </summary>
		/// <param name="item">The element from which to extract the key.</param>
		/// <exception cref="ArgumentNullException">The <i>item</i> parameter is null.</exception>
		/// <returns>The key for the specified element.</returns>
		protected override string GetKeyForItem(DimensionItem item) {
			if (item == null) {
				throw new ArgumentNullException("item");
			}

			// A null Id is keyed as the empty string, so at most one item without an Id can be
			// held without a duplicate-key clash.
			return item.Id ?? string.Empty;
		}

		protected virtual void AttachItem(DimensionItem item) {
			if (item == null) {
				throw new ArgumentNullException("item");
			}

			// The collection subscribes before the Id changes so it can re-key the item while the
			// old key is still the one stored.
			item.IdChanging += OnItemIdChanging;
		}

		protected virtual void DetachItem(DimensionItem item) {
			if (item == null) {
				throw new ArgumentNullException("item");
			}

			item.IdChanging -= OnItemIdChanging;
		}

		/// <summary>
		/// Runs before the item's Id is replaced; e.Data carries the new Id, which becomes the
		/// item's key in the lookup.
		/// </summary>
		protected virtual void OnItemIdChanging(object sender, DataEventArgs<string> e) {
			if (sender == null) {
				throw new ArgumentNullException("sender");
			}

			if (e == null) {
				throw new ArgumentNullException("e");
			}

			DimensionItem item = (DimensionItem)sender;
			ChangeItemKey(item, e.Data);
		}

		/// <summary>
		/// Inserts an element into the collection at the specified index. 
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The object to insert. The value can be null for reference types. </param>
		protected override void InsertItem(int index, DimensionItem item) {
			// Attaching only after the base insert succeeds keeps a rejected item, such as one
			// with a duplicate key, from staying subscribed.
			base.InsertItem(index, item);
			AttachItem(item); // Hook into the item's Id changes
		}

		/// <summary>
		/// Replaces the element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to replace.</param>
		/// <param name="item">The new value for the element at the specified index. The value can be null for reference types.</param>
		protected override void SetItem(int index, DimensionItem item) {
			// The outgoing item is read before replacement so its handler can be removed
			// afterwards.
			DimensionItem originalItem = this[index];
			base.SetItem(index, item);

			DetachItem(originalItem);
			AttachItem(item); // Hook into the item's Id changes
		}

		/// <summary>
		/// Removes the element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to remove.</param>
		protected override void RemoveItem(int index) {
			DimensionItem item = this[index];
			base.RemoveItem(index);
			// Detaching after removal keeps a removed item's later Id changes from re-keying a
			// collection that no longer holds it.
			DetachItem(item); // Unhook from the item's Id changes
		}

		protected override void ClearItems() {
			// Unhook from the items' Id changes
			foreach (DimensionItem item in Items) {
				// Handlers are removed before the base clear, while Items still lists every item.
				DetachItem(item);
			}

			base.ClearItems();
		}
	}
}
