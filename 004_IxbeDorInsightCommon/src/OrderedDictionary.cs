/*
 * Pairs a hash dictionary holding the values with a list holding the keys in order. Every mutator
 * updates both, so Count, enumeration and index access follow the list, while lookups by key go to
 * the dictionary. ReadOnlyOrderedDictionary wraps any IOrderedDictionary without copying it,
 * forwards ordered reads, and throws NotSupportedException from the mutators it implements itself.
 * Create builds a fresh OrderedDictionary from pairs and wraps that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// A dictionary that keeps its entries in insertion order: an index by key beside a list of
    /// entries.
    /// </summary>
    [Serializable]
    public class OrderedDictionary<TKey, TValue> : IOrderedDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _dictionary;
        /// <summary>
        /// Holds the same keys as _dictionary, each once, in position order.
        /// </summary>
        private readonly List<TKey> _keys;

        public OrderedDictionary() : this(0, null) { }

        public OrderedDictionary(IEqualityComparer<TKey> comparer) : this(0, comparer) { }

        public OrderedDictionary(int capacity) : this(capacity, null) { }

        public OrderedDictionary(int capacity, IEqualityComparer<TKey> comparer)
        {
            _dictionary = new Dictionary<TKey, TValue>(capacity, comparer);
            _keys = new List<TKey>(capacity);
        }

        public IEqualityComparer<TKey> Comparer => _dictionary.Comparer;

        public int Count => _keys.Count;

        public bool IsReadOnly => false;

        public TValue this[TKey key]
        {
            get => _dictionary[key];
            set
            {
                // A new key is appended at the end. An existing key keeps its position, and only
                // its value changes.
                if (!_dictionary.ContainsKey(key))
                    _keys.Add(key);
                _dictionary[key] = value;
            }
        }

        public KeyValuePair<TKey, TValue> this[int index]
        {
            get => new KeyValuePair<TKey, TValue>(_keys[index], _dictionary[_keys[index]]);
            // Replaces the pair at index. With {a, b}, setting [0] to (c, 1) gives {c, b}, setting
            // [0] to (a, 9) changes only a's value, and setting it to (b, 1) throws.
            set
            {
                var oldKey = _keys[index];
                if (!_dictionary.Comparer.Equals(oldKey, value.Key))
                {
                    if (_dictionary.ContainsKey(value.Key))
                        throw new ArgumentException("An item with the same key has already been added.");
                    _dictionary.Remove(oldKey);
                    _keys[index] = value.Key;
                }
                _dictionary[value.Key] = value.Value;
            }
        }

        public ReadOnlyCollection<TKey> Keys => _keys.AsReadOnly();

        /// <summary>
        /// Built as a new list on each call, so it does not follow later changes; Keys, in
        /// contrast, is a live view of _keys.
        /// </summary>
        public ReadOnlyCollection<TValue> Values => _keys.Select(key => _dictionary[key]).ToList().AsReadOnly();

        ICollection<TKey> IDictionary<TKey, TValue>.Keys => Keys;

        ICollection<TValue> IDictionary<TKey, TValue>.Values => Values;

        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;

        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;

        public void Add(TKey key, TValue value)
        {
            // The dictionary goes first, so a duplicate key throws before the key list is touched.
            _dictionary.Add(key, value);
            _keys.Add(key);
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        /// <summary>
        /// Adds every pair in enumeration order; lets a collection initializer take a sequence.
        /// </summary>
        public void Add(IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            // If a duplicate key throws, the pairs added before it stay in place.
            foreach (var item in items)
                Add(item.Key, item.Value);
        }

        public void Insert(int index, TKey key, TValue value)
        {
            _dictionary.Add(key, value);
            // Keys at and after index move one place right.
            _keys.Insert(index, key);
        }

        public void Insert(int index, KeyValuePair<TKey, TValue> item) => Insert(index, item.Key, item.Value);

        /// <summary>
        /// The hash check answers -1 for a missing key without scanning. A present key is then
        /// found by a linear search with the dictionary's comparer, so a case-insensitive comparer
        /// matches here too.
        /// </summary>
        public int IndexOf(TKey key) => _dictionary.ContainsKey(key) ? _keys.FindIndex(k => _dictionary.Comparer.Equals(k, key)) : -1;

        /// <summary>
        /// Returns -1 unless the key is present with an equal value.
        /// </summary>
        public int IndexOf(KeyValuePair<TKey, TValue> item) => Contains(item) ? IndexOf(item.Key) : -1;

        public bool ContainsKey(TKey key) => _dictionary.ContainsKey(key);

        public bool Contains(KeyValuePair<TKey, TValue> item) =>
            _dictionary.TryGetValue(item.Key, out var value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);

        public bool TryGetValue(TKey key, out TValue value) => _dictionary.TryGetValue(key, out value);

        public bool Remove(TKey key)
        {
            var index = IndexOf(key);
            if (index < 0)
                return false;
            // RemoveAt keeps the two structures in step, and later keys move one place left.
            RemoveAt(index);
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public void RemoveAt(int index)
        {
            _dictionary.Remove(_keys[index]);
            _keys.RemoveAt(index);
        }

        public void Clear()
        {
            _dictionary.Clear();
            _keys.Clear();
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Writes Count pairs in key order, starting at arrayIndex.
            foreach (var item in this)
                array[arrayIndex++] = item;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Adding or removing keys during enumeration makes the key list's enumerator throw.
            // Changing the value of an existing key through this[key] does not.
            foreach (var key in _keys)
                yield return new KeyValuePair<TKey, TValue>(key, _dictionary[key]);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A read-only view over an ordered dictionary; changes to the wrapped dictionary show through.
    /// It is a <see cref="ReadOnlyDictionary{TKey, TValue}"/> too, enumerating in the wrapped order.
    /// </summary>
    [Serializable]
    public class ReadOnlyOrderedDictionary<TKey, TValue> : ReadOnlyDictionary<TKey, TValue>, IOrderedDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
    {
        /// <summary>
        /// Its inner dictionary is created here and held only by this wrapper, whose mutators
        /// throw, so the shared instance stays empty.
        /// </summary>
        public static readonly ReadOnlyOrderedDictionary<TKey, TValue> Empty = new ReadOnlyOrderedDictionary<TKey, TValue>(new OrderedDictionary<TKey, TValue>());

        private readonly IOrderedDictionary<TKey, TValue> _items;

        /// <summary>
        /// The null check runs inside the base-call argument, before the base constructor.
        /// </summary>
        public ReadOnlyOrderedDictionary(IOrderedDictionary<TKey, TValue> items)
            : base(items ?? throw new ArgumentNullException(nameof(items)))
        {
            _items = items;
        }

        /// <summary>
        /// Wraps the same instance, so later changes to it show through; null converts to null.
        /// </summary>
        public static implicit operator ReadOnlyOrderedDictionary<TKey, TValue>(OrderedDictionary<TKey, TValue> items) =>
            items == null ? null : new ReadOnlyOrderedDictionary<TKey, TValue>(items);

        /// <summary>
        /// Copies the pairs, in their order, into a new read-only ordered dictionary.
        /// </summary>
        /// <exception cref="ArgumentException">Duplicate key in <paramref name="items"/>.</exception>
        public static ReadOnlyOrderedDictionary<TKey, TValue> Create(IEnumerable<KeyValuePair<TKey, TValue>> items, IEqualityComparer<TKey> comparer = null)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            // The collection initializer calls Add(IEnumerable) on the new dictionary, so a
            // duplicate key throws ArgumentException from Dictionary.Add and nothing is returned.
            return new ReadOnlyOrderedDictionary<TKey, TValue>(new OrderedDictionary<TKey, TValue>(comparer) { items });
        }

        public bool IsReadOnly => true;

        /// <summary>
        /// Indexed reads go to the wrapped dictionary's list view.
        /// </summary>
        public KeyValuePair<TKey, TValue> this[int index] => ((IList<KeyValuePair<TKey, TValue>>)_items)[index];

        /// <summary>
        /// Hides the base class's Keys and Values so that they come in the wrapped order.
        /// </summary>
        public new ReadOnlyCollection<TKey> Keys => _items.Keys;

        public new ReadOnlyCollection<TValue> Values => _items.Values;

        public int IndexOf(TKey key) => _items.IndexOf(key);

        ICollection<TKey> IDictionary<TKey, TValue>.Keys => Keys;

        ICollection<TValue> IDictionary<TKey, TValue>.Values => Values;

        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;

        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;

        /// <summary>
        /// Reads are allowed; assignment throws.
        /// </summary>
        KeyValuePair<TKey, TValue> IList<KeyValuePair<TKey, TValue>>.this[int index] { get => this[index]; set => throw ReadOnly(); }

        int IList<KeyValuePair<TKey, TValue>>.IndexOf(KeyValuePair<TKey, TValue> item) => ((IList<KeyValuePair<TKey, TValue>>)_items).IndexOf(item);

        void IOrderedDictionary<TKey, TValue>.Insert(int index, TKey key, TValue value) => throw ReadOnly();

        void IList<KeyValuePair<TKey, TValue>>.Insert(int index, KeyValuePair<TKey, TValue> item) => throw ReadOnly();

        void IList<KeyValuePair<TKey, TValue>>.RemoveAt(int index) => throw ReadOnly();

        /// <summary>
        /// Returns the exception instead of throwing it, so members can write throw ReadOnly() as
        /// an expression.
        /// </summary>
        private static Exception ReadOnly() => new NotSupportedException("The dictionary is read-only.");
    }
}
