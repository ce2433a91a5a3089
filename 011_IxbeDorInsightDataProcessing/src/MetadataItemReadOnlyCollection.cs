namespace IxbeDor.Insight.DataProcessing
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Linq;

	/// <summary>
	/// Represents a read-only collection of metadata items.
	/// </summary>
	/// <typeparam name="TItem">
	/// The type of the items in the collection.
	/// </typeparam>
	[Serializable]
	public class MetadataItemReadOnlyCollection<TKey, TItem> : ReadOnlyCollection<TItem> where TItem : MetadataItem<TKey>
	{
		/// <summary>
		/// Empty is created once per closed generic type, so every combination of TKey and TItem
		/// has its own shared empty instance.
		/// </summary>
		static MetadataItemReadOnlyCollection()
		{
			Empty = new MetadataItemReadOnlyCollection<TKey, TItem>();
		}

		internal MetadataItemReadOnlyCollection()
			: base(new MetadataItemCollection<TKey, TItem>())
		{
		}

		internal MetadataItemReadOnlyCollection(MetadataItemCollection<TKey, TItem> items)
			: base(items)
		{
		}

		/// <summary>
		/// Gets the empty metadata item collection.
		/// </summary>
		public static MetadataItemReadOnlyCollection<TKey, TItem> Empty { get; private set; }

		/// <summary>
		/// The cast holds because every constructor passes a MetadataItemCollection to the base
		/// class, which is what gives keyed lookup on top of the list.
		/// </summary>
		MetadataItemCollection<TKey, TItem> Items
		{
			[DebuggerStepThrough]
			get => (MetadataItemCollection<TKey, TItem>)base.Items;
		}

		/// <summary>
		/// Gets the item with the name of the item.
		/// </summary>
		/// <param name="key">
		/// The name of the item.
		/// </param>
		/// <returns>
		/// An item with the specified name.
		/// </returns>
		public TItem this[TKey key]
		{
			[DebuggerStepThrough]
			get => this.Items[key];
		}

		/// <summary>
		/// Determines whether the collection contains the name of the item.
		/// </summary>
		/// <param name="key">
		/// The name of the item.
		/// </param>
		/// <returns>
		/// True if an item with the specified name exists within the collection; otherwise, false.
		/// </returns>
		public bool Contains(TKey key)
		{
			return this.Items.Contains(key);
		}

		/// <summary>
		/// Retrieves an item with the name of the item.
		/// </summary>
		/// <param name="key">
		/// The name of the item.
		/// </param>
		/// <param name="item">
		/// An item with the specified name.
		/// </param>
		/// <returns>
		/// True if the item value is resolved; otherwise, false.
		/// </returns>
		public bool TryGetItem(TKey key, out TItem item)
		{
			return this.Items.TryGetItem(key, out item);
		}

		public TItem GetItemOrDefault(TKey key, TItem @default = default)
		{
			return this.Items.GetItemOrDefault(key, @default);
		}

		/// <summary>
		/// A null input returns the shared Empty instance, so callers can rely on a non-null
		/// result.
		/// </summary>
		public static MetadataItemReadOnlyCollection<TKey, TItem> Create(IEnumerable<TItem>? items)
		{
			if (items is null)
			{
				return Empty;
			}

			// An existing read-only collection is returned as is, and an existing keyed collection
			// is wrapped without copying; only other sequences are copied into a new keyed
			// collection.
			return items as MetadataItemReadOnlyCollection<TKey, TItem> ?? new MetadataItemReadOnlyCollection<TKey, TItem>(items as MetadataItemCollection<TKey, TItem> ?? new MetadataItemCollection<TKey, TItem>(items));
		}
	}
}
