using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Factories for equality comparers and orderings. A null item comparer argument always means
    /// the default comparer of the item type.
    /// </summary>
    public static class Comparers
    {
        /// <summary>
        /// Rotates right within 32 bits; places is taken mod 32. Used to mix the hash codes of
        /// several fields so that swapped values hash differently.
        /// </summary>
        public static int RotateRight(this int value, int places)
        {
            places &= 0x1f;
            if (places == 0)
                return value;

            var bits = unchecked((uint)value);
            return unchecked((int)((bits >> places) | (bits << (32 - places))));
        }

        /// <summary>
        /// Combines hash codes so that their order matters: each is rotated by its position.
        /// </summary>
        public static int CombineHashCodes(this IEnumerable<int> hashCodes)
        {
            if (hashCodes == null)
                throw new ArgumentNullException(nameof(hashCodes));

            var hash = 0;
            var index = 0;
            foreach (var hashCode in hashCodes)
                hash ^= RotateRight(hashCode, index++);

            return hash;
        }

        /// <summary>
        /// Items are equal when their keys are equal under keyComparer.
        /// </summary>
        public static EqualityComparer<T> Create<T, TKey>(Func<T, TKey> keySelector, IEqualityComparer<TKey> keyComparer = null)
        {
            if (keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));

            var comparer = keyComparer ?? EqualityComparer<TKey>.Default;
            return new DelegateEqualityComparer<T>(
                (x, y) => comparer.Equals(keySelector(x), keySelector(y)),
                item => NullSafeHash(comparer, keySelector(item)));
        }

        /// <summary>
        /// An equality comparer from two delegates; the hash must agree with equals.
        /// </summary>
        public static EqualityComparer<T> Create<T>(Func<T, T, bool> equals, Func<T, int> getHashCode)
        {
            if (equals == null)
                throw new ArgumentNullException(nameof(equals));
            if (getHashCode == null)
                throw new ArgumentNullException(nameof(getHashCode));

            return new DelegateEqualityComparer<T>(equals, getHashCode);
        }

        /// <summary>
        /// An ordering from a comparison delegate.
        /// </summary>
        public static Comparer<T> Create<T>(Comparison<T> comparison)
        {
            if (comparison == null)
                throw new ArgumentNullException(nameof(comparison));

            return Comparer<T>.Create(comparison);
        }

        /// <summary>
        /// Orders items by a key, with keyComparer or the key type's default ordering.
        /// </summary>
        public static Comparer<T> CreateComparer<T, TKey>(Func<T, TKey> keySelector, IComparer<TKey> keyComparer = null)
        {
            if (keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));

            var comparer = keyComparer ?? Comparer<TKey>.Default;
            return Comparer<T>.Create((x, y) => comparer.Compare(keySelector(x), keySelector(y)));
        }

        /// <summary>
        /// The reverse ordering: what comparer puts first comes last.
        /// </summary>
        public static Comparer<T> Reverse<T>(this IComparer<T> comparer)
        {
            if (comparer == null)
                throw new ArgumentNullException(nameof(comparer));

            return Comparer<T>.Create((x, y) => comparer.Compare(y, x));
        }

        /// <summary>
        /// The reverse ordering of a Comparer (this form wins over the two interface forms, which a
        /// Comparer implements both).
        /// </summary>
        public static Comparer<T> Reverse<T>(this Comparer<T> comparer)
        {
            return Reverse((IComparer<T>)comparer);
        }

        /// <summary>
        /// The reverse ordering of a non-generic comparer.
        /// </summary>
        public static IComparer Reverse(this IComparer comparer)
        {
            if (comparer == null)
                throw new ArgumentNullException(nameof(comparer));

            return new ReverseComparer(comparer);
        }

        public static T Min<T>(T first, T second) where T : IComparable<T>
        {
            return Comparer<T>.Default.Compare(second, first) < 0 ? second : first;
        }

        public static T Max<T>(T first, T second) where T : IComparable<T>
        {
            return Comparer<T>.Default.Compare(second, first) > 0 ? second : first;
        }

        /// <summary>
        /// A null bound stands for an open one, so when either value is null so is the result.
        /// </summary>
        public static T? Min<T>(T? first, T? second) where T : struct, IComparable<T>
        {
            if (!first.HasValue || !second.HasValue)
                return null;

            return Min(first.Value, second.Value);
        }

        /// <summary>
        /// A null bound stands for an open one, so when either value is null so is the result.
        /// </summary>
        public static T? Max<T>(T? first, T? second) where T : struct, IComparable<T>
        {
            if (!first.HasValue || !second.HasValue)
                return null;

            return Max(first.Value, second.Value);
        }

        /// <summary>
        /// Set equality: the same distinct items, in any order, however often each occurs.
        /// </summary>
        public static EqualityComparer<IEnumerable<T>> Set<T>(IEqualityComparer<T> comparer = null)
        {
            var itemComparer = comparer ?? EqualityComparer<T>.Default;
            return new DelegateEqualityComparer<IEnumerable<T>>(
                (x, y) =>
                {
                    if (ReferenceEquals(x, y))
                        return true;
                    if (x == null || y == null)
                        return false;

                    return new HashSet<T>(x, itemComparer).SetEquals(y);
                },
                items => items == null
                    ? 0
                    : new HashSet<T>(items, itemComparer).Aggregate(0, (hash, item) => unchecked(hash + NullSafeHash(itemComparer, item))));
        }

        /// <summary>
        /// Set equality typed by the collection type.
        /// </summary>
        public static EqualityComparer<TCollection> Set<TCollection, T>(IEqualityComparer<T> comparer = null)
            where TCollection : IEnumerable<T>
        {
            var set = Set(comparer);
            return new DelegateEqualityComparer<TCollection>((x, y) => set.Equals(x, y), items => set.GetHashCode(items));
        }

        /// <summary>
        /// Ordered equality: the same count and equal items at each position.
        /// </summary>
        public static EqualityComparer<ICollection<T>> Collection<T>(IEqualityComparer<T> comparer = null)
        {
            var itemComparer = comparer ?? EqualityComparer<T>.Default;
            return new DelegateEqualityComparer<ICollection<T>>(
                (x, y) => ReferenceEquals(x, y) || (x != null && y != null && x.Count == y.Count && x.SequenceEqual(y, itemComparer)),
                items => OrderedHash(items, itemComparer));
        }

        /// <summary>
        /// Ordered equality over read-only collections.
        /// </summary>
        public static EqualityComparer<IReadOnlyCollection<T>> CollectionReadOnly<T>(IEqualityComparer<T> comparer = null)
        {
            return CollectionReadOnly<IReadOnlyCollection<T>, T>(comparer);
        }

        public static EqualityComparer<TCollection> CollectionReadOnly<TCollection, T>(IEqualityComparer<T> comparer = null)
            where TCollection : IReadOnlyCollection<T>
        {
            var itemComparer = comparer ?? EqualityComparer<T>.Default;
            return new DelegateEqualityComparer<TCollection>(
                (x, y) => ReferenceEquals(x, y) || (x != null && y != null && x.Count == y.Count && x.SequenceEqual(y, itemComparer)),
                items => OrderedHash(items, itemComparer));
        }

        /// <summary>
        /// Dictionaries are equal when they hold the same keys with equal values.
        /// </summary>
        public static EqualityComparer<IDictionary<TKey, TValue>> Dictionary<TKey, TValue>(IEqualityComparer<TKey> keyComparer = null, IEqualityComparer<TValue> valueComparer = null)
        {
            var keys = keyComparer ?? EqualityComparer<TKey>.Default;
            var values = valueComparer ?? EqualityComparer<TValue>.Default;
            return new DelegateEqualityComparer<IDictionary<TKey, TValue>>(
                (x, y) => ReferenceEquals(x, y) || (x != null && y != null && DictionaryEquals(x, y, x.Count, y.Count, keys, values)),
                items => items == null ? 0 : DictionaryHash(items, keys, values));
        }

        public static EqualityComparer<IReadOnlyDictionary<TKey, TValue>> DictionaryReadOnly<TKey, TValue>(IEqualityComparer<TKey> keyComparer = null, IEqualityComparer<TValue> valueComparer = null)
        {
            var keys = keyComparer ?? EqualityComparer<TKey>.Default;
            var values = valueComparer ?? EqualityComparer<TValue>.Default;
            return new DelegateEqualityComparer<IReadOnlyDictionary<TKey, TValue>>(
                (x, y) => ReferenceEquals(x, y) || (x != null && y != null && DictionaryEquals(x, y, x.Count, y.Count, keys, values)),
                items => items == null ? 0 : DictionaryHash(items, keys, values));
        }

        /// <summary>
        /// Compares HashSet contents, as HashSet.CreateSetComparer does.
        /// </summary>
        public static IEqualityComparer<HashSet<T>> CreateSetComparer<T>()
        {
            return HashSet<T>.CreateSetComparer();
        }

        /// <summary>
        /// Strings where null and empty count as the same value; otherwise ordinal.
        /// </summary>
        public static EqualityComparer<string> ExtendedString(StringComparer comparer = null)
        {
            var inner = comparer ?? StringComparer.Ordinal;
            return new DelegateEqualityComparer<string>(
                (x, y) => inner.Equals(x ?? string.Empty, y ?? string.Empty),
                item => inner.GetHashCode(item ?? string.Empty));
        }

        /// <summary>
        /// Chooses the comparer by the runtime type of the items. Items of different types are
        /// never equal; a type with no registered comparer falls back to object.Equals.
        /// </summary>
        public static EqualityComparer<T> Dynamic<T>(IDictionary<Type, IEqualityComparer> comparers)
        {
            if (comparers == null)
                throw new ArgumentNullException(nameof(comparers));

            return new DelegateEqualityComparer<T>(
                (x, y) =>
                {
                    if (ReferenceEquals(x, y))
                        return true;
                    if (x == null || y == null)
                        return false;

                    var type = x.GetType();
                    if (type != y.GetType())
                        return false;

                    return comparers.TryGetValue(type, out var comparer) ? comparer.Equals(x, y) : Equals(x, y);
                },
                item =>
                {
                    if (item == null)
                        return 0;

                    return comparers.TryGetValue(item.GetType(), out var comparer) ? comparer.GetHashCode(item) : item.GetHashCode();
                });
        }

        /// <summary>
        /// Adds a member whose items must be equal position by position.
        /// </summary>
        public static ComparerBuilder<T> AddEqualityOrdered<T, TItem>(this ComparerBuilder<T> builder, Func<T, IEnumerable<TItem>> selector, IEqualityComparer<TItem> comparer = null)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            var itemComparer = comparer ?? EqualityComparer<TItem>.Default;
            var ordered = new DelegateEqualityComparer<IEnumerable<TItem>>(
                (x, y) => ReferenceEquals(x, y) || (x != null && y != null && x.SequenceEqual(y, itemComparer)),
                items => OrderedHash(items, itemComparer));
            return builder.AddEquality(selector, ordered);
        }

        /// <summary>
        /// Adds a member whose items must be equal as sets, in any order.
        /// </summary>
        public static ComparerBuilder<T> AddEqualityUnordered<T, TItem>(this ComparerBuilder<T> builder, Func<T, IEnumerable<TItem>> selector, IEqualityComparer<TItem> comparer = null)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            return builder.AddEquality(selector, Set(comparer));
        }

        internal static int NullSafeHash<T>(IEqualityComparer<T> comparer, T item)
        {
            return item == null ? 0 : comparer.GetHashCode(item);
        }

        private static int OrderedHash<T>(IEnumerable<T> items, IEqualityComparer<T> comparer)
        {
            if (items == null)
                return 0;

            var hash = 0;
            var index = 0;
            foreach (var item in items)
                hash ^= RotateRight(NullSafeHash(comparer, item), index++);

            return hash;
        }

        private static bool DictionaryEquals<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> x, IEnumerable<KeyValuePair<TKey, TValue>> y,
            int xCount, int yCount, IEqualityComparer<TKey> keys, IEqualityComparer<TValue> values)
        {
            if (xCount != yCount)
                return false;

            var lookup = new Dictionary<TKey, TValue>(yCount, keys);
            foreach (var pair in y)
                lookup[pair.Key] = pair.Value;

            foreach (var pair in x)
            {
                if (!lookup.TryGetValue(pair.Key, out var value) || !values.Equals(pair.Value, value))
                    return false;
            }

            return true;
        }

        private static int DictionaryHash<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> items, IEqualityComparer<TKey> keys, IEqualityComparer<TValue> values)
        {
            // A sum is independent of the order of the pairs.
            var hash = 0;
            foreach (var pair in items)
                hash = unchecked(hash + (NullSafeHash(keys, pair.Key) ^ RotateRight(NullSafeHash(values, pair.Value), 1)));

            return hash;
        }

        private sealed class ReverseComparer : IComparer
        {
            private readonly IComparer _inner;

            public ReverseComparer(IComparer inner)
            {
                _inner = inner;
            }

            public int Compare(object x, object y) => _inner.Compare(y, x);
        }

        private sealed class DelegateEqualityComparer<T> : EqualityComparer<T>
        {
            private readonly Func<T, T, bool> _equals;
            private readonly Func<T, int> _getHashCode;

            public DelegateEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
            {
                _equals = equals;
                _getHashCode = getHashCode;
            }

            public override bool Equals(T x, T y) => _equals(x, y);

            public override int GetHashCode(T obj) => _getHashCode(obj);
        }
    }
}
