/*
 * Wraps a KeyedItemCollection as a read-only list while still offering key-based lookups, each of
 * which delegates to the wrapped collection. The parameterless constructor wraps an empty private
 * collection, so its lookups see no items.
 */
using System;
using System.Collections.ObjectModel;

namespace IxbeDor.Insight.Common
{
    [Serializable()]
    public class ReadOnlyKeyedItemCollection<TKey, TItem> : ReadOnlyCollection<TItem>
    {
        public ReadOnlyKeyedItemCollection() : base(new EmptyKeyedItemCollection()) { }

        public ReadOnlyKeyedItemCollection(KeyedItemCollection<TKey, TItem> items) : base(items) { }

        /// <summary>
        /// The cast holds because both constructors hand a KeyedItemCollection to the base.
        /// </summary>
        protected new KeyedItemCollection<TKey, TItem> Items => (KeyedItemCollection<TKey, TItem>)base.Items;

        public TItem this[TKey key] => Items[key];

        public bool Contains(TKey key) => Items.Contains(key);

        public bool TryGetItem(TKey key, out TItem item) => Items.TryGetItem(key, out item);

        public TItem GetItemOrDefault(TKey key, TItem @default = default) => Items.GetItemOrDefault(key, @default);

        public ReadOnlyCollection2<TKey> GetKeys() => Items.Keys();

        public ReadOnlyDictionary<TKey, TItem> AsDictionary() => Items.AsDictionary();

        [Serializable()]
        private sealed class EmptyKeyedItemCollection : KeyedItemCollection<TKey, TItem>
        {
            /// <summary>
            /// Returns the default key for any item; this collection starts empty when the
            /// parameterless constructor creates it.
            /// </summary>
            protected override TKey GetKeyForItem(TItem item) => default;
        }
    }
}
