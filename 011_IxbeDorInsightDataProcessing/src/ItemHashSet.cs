/*
 * A HashSet with data-contract serialization whose constructors treat a null source as empty. Its
 * bulk Add reports how many items were new, and Clone builds a set with the same equality
 * comparer, then fills it through CopyFrom with an optional per-item mapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing;

[Serializable]
[CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
public class ItemHashSet<T> : HashSet<T>, IReadOnlyCollection<T>
{
    public ItemHashSet()
    {
    }

    public ItemHashSet(IEnumerable<T>? items)
        : base(items ?? Enumerable.Empty<T>())
    {
    }

    public ItemHashSet(IEqualityComparer<T>? comparer)
        : base(comparer)
    {
    }

    public ItemHashSet(IEnumerable<T>? items, IEqualityComparer<T>? comparer)
        : base(items ?? Enumerable.Empty<T>(), comparer)
    {
    }

    protected ItemHashSet(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    /// <summary>
    /// Returns only the growth in Count, because duplicates are silently skipped: with {1, 2},
    /// adding [2, 3, 3] returns 1, and null returns 0.
    /// </summary>
    public int Add(IEnumerable<T>? items)
    {
        if (items == null)
            return 0;

        int size = Count;

        foreach(T item in items)
            base.Add(item);

        return Count - size;
    }

    protected virtual ItemHashSet<T> CloneCore(Func<T, T>? cloneItem = null)
    {
        ItemHashSet<T> instance = new(Comparer);

        instance.CopyFrom(this, cloneItem);

        return instance;
    }

    public ItemHashSet<T> Clone(Func<T, T>? cloneItem = null)
    {
        return CloneCore(cloneItem);
    }
}
