/*
 * A SortedDictionary with data-contract serialization, plus a bulk Add that reports how many
 * entries it inserted. Clone creates a dictionary with the same key comparer and fills it through
 * CopyFrom with optional key and value mappers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing;

[Serializable]
[CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
public class ItemSortedDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
{
    public ItemSortedDictionary()
    {
    }

    public ItemSortedDictionary(IDictionary<TKey, TValue> dictionary)
        : base(dictionary)
    {
    }

    public ItemSortedDictionary(IComparer<TKey>? comparer)
        : base(comparer)
    {
    }

    public ItemSortedDictionary(IDictionary<TKey, TValue> dictionary, IComparer<TKey>? comparer)
        : base(dictionary, comparer)
    {
    }

    /// <summary>
    /// Returns the sorted key collection, so read-only callers enumerate keys in comparer order.
    /// </summary>
    IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys
    {
        get { return Keys; }
    }

    IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values
    {
        get { return Values; }
    }

    public int Add(IEnumerable<KeyValuePair<TKey, TValue>>? items)
    {
        if (items == null)
            return 0;

        int size = Count;

        // Add(key, value) throws on a key already present, so a duplicate ends the loop with
        // earlier pairs kept and no count returned.
        foreach(KeyValuePair<TKey, TValue> item in items)
            Add(item.Key, item.Value);

        return Count - size;
    }

    protected virtual ItemSortedDictionary<TKey, TValue> CloneCore(Func<TKey, TKey>? cloneKey = null, Func<TValue, TValue>? cloneValue = null)
    {
        // Reusing Comparer keeps the clone's key ordering and key equality identical to the
        // source.
        ItemSortedDictionary<TKey, TValue> instance = new(Comparer);

        instance.CopyFrom(this, cloneKey, cloneValue);

        return instance;
    }

    public ItemSortedDictionary<TKey, TValue> Clone(Func<TKey, TKey>? cloneKey = null, Func<TValue, TValue>? cloneValue = null)
    {
        return CloneCore(cloneKey, cloneValue);
    }
}
