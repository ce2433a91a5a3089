/*
 * Keeps metadata items keyed by each item's own Key, on top of the base KeyedCollection, and adds
 * bulk adding, lookup that does not throw, and a read-only view. Lookups all go through
 * TryGetItem. It uses the base lookup dictionary when one exists and otherwise scans the items
 * with the collection's key comparer. The indexer and GetItemOrDefault both build on it.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;

    [Serializable]
    public sealed class MetadataItemCollection<TKey, TItem> : KeyedCollection<TKey, TItem> where TItem : MetadataItem<TKey>
    {
        public MetadataItemCollection() { }

        /// <summary>
        /// Items are added one at a time, so a null item or a duplicate key makes the base Add
        /// throw partway through the sequence.
        /// </summary>
        public MetadataItemCollection(IEnumerable<TItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Stands in for the base key indexer so that a missing key raises KeyNotFoundException
        /// with the key in the message.
        /// </summary>
        public TItem this[TKey key]
        {
            [DebuggerStepThrough]
            get
            {
                if (!TryGetItem(key, out var itemFound))
                {
                    throw new KeyNotFoundException($"Item with key value \"{key}\" is not found in a collection.");
                }

                return itemFound;
            }
        }

        /// <summary>
        /// Returns how many items were added: 3 before and 7 after gives 4. If an item throws, the
        /// items added before it stay in the collection.
        /// </summary>
        public int Add(IEnumerable<TItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            var count = Count;

            foreach (var item in items)
            {
                Add(item);
            }

            return Count - count;
        }


        public bool TryGetItem(TKey key, out TItem item)
        {
            // The base dictionary can be null, for example while the collection is empty, so the
            // scan below covers that case.
            if (Dictionary != null)
            {
                return Dictionary.TryGetValue(key, out item);
            }

            foreach (var checkItem in Items)
            {
                var checkKey = GetKeyForItem(checkItem);

                if (Comparer.Equals(key, checkKey))
                {
                    item = checkItem;

                    return true;
                }
            }

            item = default;

            return false;
        }

        public TItem GetItemOrDefault(TKey key, TItem @default = default)
        {
            if (!TryGetItem(key, out var item))
            {
                return @default;
            }

            return item;
        }

        /// <summary>
        /// Rejecting null here makes adding or setting a null item fail before Key is read from it.
        /// </summary>
        protected override TKey GetKeyForItem(TItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return item.Key;
        }

        public MetadataItemReadOnlyCollection<TKey, TItem> AsReadOnly() => new MetadataItemReadOnlyCollection<TKey, TItem>(this);
    }
}
