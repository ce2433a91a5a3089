using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// A read-only view over a dictionary of TReal values that shows them as their base type
    /// TValue. Changes to the wrapped dictionary show through.
    /// </summary>
    [Serializable]
    public class ReadOnlyDictionary<TKey, TValue, TReal> : IReadOnlyDictionary<TKey, TValue>
        where TReal : TValue
    {
        private readonly IReadOnlyDictionary<TKey, TReal> _items;

        public ReadOnlyDictionary(IReadOnlyDictionary<TKey, TReal> items)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
        }

        /// <summary>
        /// The wrapped dictionary with its values as they are.
        /// </summary>
        protected IReadOnlyDictionary<TKey, TReal> Items => _items;

        public int Count => _items.Count;

        public TValue this[TKey key] => _items[key];

        public IEnumerable<TKey> Keys => _items.Keys;

        public IEnumerable<TValue> Values => _items.Values.Select(value => (TValue)value);

        public bool ContainsKey(TKey key) => _items.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (_items.TryGetValue(key, out var real))
            {
                value = real;
                return true;
            }

            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _items.Select(pair => new KeyValuePair<TKey, TValue>(pair.Key, pair.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
