using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// A dictionary that also keeps insertion order, so entries can be reached by key or by
    /// position. Keys and Values are read-only, and changes go through the dictionary.
    /// </summary>
    public interface IOrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IList<KeyValuePair<TKey, TValue>>
    {
        new ReadOnlyCollection<TKey> Keys { get; }
        new ReadOnlyCollection<TValue> Values { get; }

        /// <summary>
        /// Insert entry to collection by index
        /// </summary>
        /// <param name="index">0..n</param>
        /// <param name="key">key</param>
        /// <param name="value">value</param>
        void Insert(Int32 index, TKey key, TValue value);

        /// <summary>
        /// Gets the index of key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        Int32 IndexOf(TKey key);
    }
}
