using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// 字典扩展
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// 获取字典中key对应的value，找不到会抛出KeyNotFoundException
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="source"></param>
        /// <param name="key"></param>
        /// <exception cref="KeyNotFoundException"><paramref name="key"/>not found.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> is <see langword="null"/>.</exception>
        [DebuggerHidden]
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (!source.TryGetValue(key, out var value))
            {
                // The key is put into the message so the caller can see which lookup failed.
                var message = string.Format("Key \"{0}\" is not found in a dictionary.", key);
                throw new KeyNotFoundException(message);
            }

            return value;
        }
        /// <summary>
        /// 获取字典中key对应的value，找不到获取提供的defValue
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="source"></param>
        /// <param name="key"></param>
        /// <param name="default"></param>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> is <see langword="null"/>.</exception>
        [DebuggerHidden]
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue @default = default)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // A missing key returns the caller's default, which is default(TValue) unless
            // supplied; a stored value equal to default cannot be told apart from a miss.
            return !source.TryGetValue(key, out var value) ? @default : value;
        }

        [DebuggerHidden]
        public static TValue? GetValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue? @default = null) where TValue : struct
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Used for value types so that a missing key gives null by default instead of zero or
            // false.
            return !source.TryGetValue(key, out var value) ? @default : value;
        }

        /// <exception cref="ArgumentNullException">
        /// <paramref name="source" /> or <paramref name="factory" /> is <see langword="null" />.
        /// </exception>
        [DebuggerHidden]
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, Func<TKey, TValue> factory)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

            if (!source.TryGetValue(key, out var value))
            {
                // The factory runs only on a miss; if it throws, nothing is added. Check and add
                // are separate steps, so concurrent callers may both run the factory and the
                // second Add throws.
                value = factory(key);
                source.Add(key, value);
            }

            return value;
        }
        /// <exception cref="ArgumentNullException">
        /// <paramref name="source" /> or <paramref name="factory" /> is <see langword="null" />.
        /// </exception>
        [DebuggerHidden]
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, Func<TValue> factory)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

            if (!source.TryGetValue(key, out var value))
            {
                value = factory();
                source.Add(key, value);
            }

            return value;
        }

        /// <exception cref="ArgumentNullException"><paramref name="source"/> is <see langword="null" />.</exception>
        [DebuggerHidden]
        public static bool Append<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key, TValue value)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Never overwrites: returns false and keeps the existing value when the key is already
            // present.
            if (!source.ContainsKey(key))
            {
                source.Add(key, value);
                return true;
            }

            return false;
        }
        /// <exception cref="ArgumentNullException">
        /// <paramref name="source"/> contains one or more null elements.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="source" /> contains one or more duplicate keys.
        /// </exception>
        [DebuggerHidden]
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source, IEqualityComparer<TKey> comparer = null)
        {
            // Duplicate keys throw ArgumentException from LINQ; a null comparer selects the
            // default equality comparer.
            return source.ToDictionary(item => item.Key, item => item.Value, comparer);
        }

        [DebuggerHidden]
        public static IEnumerable<KeyValuePair<TKey, TValue>> UnionDictionary<TKey, TValue>(this IDictionary<TKey, TValue> first, IEnumerable<KeyValuePair<TKey, TValue>> second)
        {
            // The null check sits outside the local iterator so it throws at call time, not on
            // first enumeration; second is not checked and fails only when enumerated.
            if (first == null)
                throw new ArgumentNullException(nameof(first));
            return Iterator();

            IEnumerable<KeyValuePair<TKey, TValue>> Iterator()
            {
                foreach (var item in first)
                {
                    yield return item;
                }

                // Keys already in first take priority, so for a key in both only first's pair is
                // yielded. Duplicates within second itself are all yielded.
                foreach (var item in second)
                {
                    if (first.ContainsKey(item.Key))
                        continue;

                    yield return item;
                }
            }
        }

        /// <exception cref="ArgumentNullException"><paramref name="source"/> is <see langword="null"/>.</exception>
        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this SortedDictionary<TKey, TValue> source)
        {
            return new ReadOnlyDictionary<TKey, TValue>(source);
        }

        /// <exception cref="ArgumentNullException"><paramref name="source"/> is <see langword="null"/>.</exception>
        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this Dictionary<TKey, TValue> source)
        {
            return new ReadOnlyDictionary<TKey, TValue>(source);
        }

        /// <exception cref="ArgumentNullException"><paramref name="source"/> is <see langword="null"/>.</exception>
        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> source)
        {
            // Returns an existing read-only wrapper as is instead of wrapping it again.
            return source as ReadOnlyDictionary<TKey, TValue> ?? new ReadOnlyDictionary<TKey, TValue>(source);
        }

        /// <exception cref="ArgumentNullException"><paramref name="source"/> is <see langword="null"/>.</exception>
        public static ReadOnlyDictionary<TKey, TValue> Merge<TKey, TValue>(this IDictionary<TKey, TValue> source, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // A null items sequence is treated as empty.
            if (items == null)
                return source.AsReadOnly();

            IDictionary<TKey, TValue> result = null;

            foreach (var item in items)
            {
                // The copy is made lazily, only when items holds at least one pair; with none, the
                // original dictionary is wrapped without copying.
                if (result == null)
                {
                    // The copy keeps the source's comparer when source is a Dictionary; otherwise
                    // the default comparer is used.
                    result = source.ToDictionary((source as Dictionary<TKey, TValue>)?.Comparer);
                }
                // The indexer lets later items overwrite both source values and earlier items with
                // the same key.
                result[item.Key] = item.Value;
            }

            return result?.AsReadOnly() ?? source.AsReadOnly();
        }

        /// <summary>
        /// Creates a new empty read-only dictionary.
        /// </summary>
        public static ReadOnlyDictionary<TKey, TValue> Empty<TKey, TValue>()
        {
            return Sequence.EmptyReadOnlyDictionary<TKey, TValue>();
        }

        /// <summary>
        /// Creates a read-only dictionary for the specified items.
        /// </summary>
        /// <exception cref="ArgumentException">Duplicate key in <paramref name="source"/>.</exception>
        public static ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            // A null source gives an empty dictionary here instead of throwing.
            switch (source)
            {
                case null:
                    return Sequence.EmptyReadOnlyDictionary<TKey, TValue>();
                case ReadOnlyDictionary<TKey, TValue> readOnlyDictionary:
                    return readOnlyDictionary;
                // An existing dictionary is wrapped, not copied, so later changes to it show
                // through the returned view.
                case IDictionary<TKey, TValue> dictionary:
                    return new ReadOnlyDictionary<TKey, TValue>(dictionary);
                case IReadOnlyCollection<KeyValuePair<TKey, TValue>> items when items.Count == 0:
                    return Sequence.EmptyReadOnlyDictionary<TKey, TValue>();
                default:
                    // Presizes from the count when it is known, and otherwise starts at capacity
                    // 0.
                    Dictionary<TKey, TValue> argument = new Dictionary<TKey, TValue>(source is IReadOnlyCollection<KeyValuePair<TKey, TValue>> collection ? collection.Count : 0);
                    Sequence.Add(argument, source);
                    return new ReadOnlyDictionary<TKey, TValue>(argument);
            }
        }

        /// <summary>
        /// Wraps the dictionary in a read-only view without copying it.
        /// </summary>
        public static ReadOnlyDictionary<TKey, TValue> ToReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source as ReadOnlyDictionary<TKey, TValue> ?? new ReadOnlyDictionary<TKey, TValue>(source);
        }

        /// <summary>
        /// The dictionary as a read-only dictionary: a read-only one as is, a writable one wrapped.
        /// </summary>
        public static IReadOnlyDictionary<TKey, TValue> AsReadOnlyDictionary<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> source)
        {
            switch (source)
            {
                case null:
                    throw new ArgumentNullException(nameof(source));
                case ReadOnlyDictionary<TKey, TValue> readOnly:
                    return readOnly;
                case IDictionary<TKey, TValue> dictionary:
                    return new ReadOnlyDictionary<TKey, TValue>(dictionary);
                default:
                    return source;
            }
        }

        /// <summary>
        /// Copies the pairs into a new read-only dictionary.
        /// </summary>
        /// <exception cref="ArgumentException">Duplicate key in <paramref name="source"/>.</exception>
        public static ReadOnlyDictionary<TKey, TValue> CreateReadOnly<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source, IEqualityComparer<TKey> comparer = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return new ReadOnlyDictionary<TKey, TValue>(source.ToDictionary(comparer));
        }

        /// <summary>
        /// Creates an ordered dictionary from an <see cref="T:System.Collections.Generic.IEnumerable`1" />.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException">
        /// <em>source</em> is <c>null</c>.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// <em>source</em> contains duplicate keys.
        /// </exception>
        public static OrderedDictionary<TKey, TValue> ToOrderedDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source, IEqualityComparer<TKey> comparer = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // The collection initializer calls Add with the whole sequence in enumeration order,
            // so that order is kept.
            return new OrderedDictionary<TKey, TValue>(comparer) { source };
        }

        /// <summary>
        /// Creates an ordered dictionary from an <see cref="T:System.Collections.Generic.IEnumerable`1" />
        /// according to a specified key selector function.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException">
        /// <em>source</em> or <em>keySelector</em> is <c>null</c>.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// <em>keySelector</em> produces duplicate keys for two elements.
        /// </exception>
        public static OrderedDictionary<TKey, T> ToOrderedDictionary<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));

            // Each element becomes the value under its selected key, and both selectors run lazily
            // as the ordered dictionary is filled.
            return source.Select(item => Pair.Create(keySelector(item), item)).ToOrderedDictionary(comparer);
        }

        /// <summary>
        /// Creates an ordered dictionary from an <see cref="T:System.Collections.Generic.IEnumerable`1" />
        /// according to specified key and element selector functions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException">
        /// <em>source</em> or <em>keySelector</em> or <em>valueSelector</em> is <c>null</c>.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// <em>keySelector</em> produces duplicate keys for two elements.
        /// </exception>
        public static OrderedDictionary<TKey, TValue> ToOrderedDictionary<T, TKey, TValue>(this IEnumerable<T> source, Func<T, TKey> keySelector, Func<T, TValue> valueSelector, IEqualityComparer<TKey> comparer = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));
            if (valueSelector == null)
                throw new ArgumentNullException(nameof(valueSelector));

            return source.Select(item => Pair.Create(keySelector(item), valueSelector(item))).ToOrderedDictionary(comparer);
        }
        /// <exception cref="T:System.ArgumentNullException">
        /// <em>source</em>is <c>null</c>.
        /// </exception>
        public static ReadOnlyOrderedDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this OrderedDictionary<TKey, TValue> source)
        {
            return new ReadOnlyOrderedDictionary<TKey, TValue>(source);
        }

        /// <summary>
        /// The dictionary itself, typed as <see cref="IDictionary{TKey, TValue}"/> (no copy).
        /// </summary>
        public static IDictionary<TKey, TValue> AsDictionary<TKey, TValue>(this IDictionary<TKey, TValue> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source;
        }

        public static ReadOnlyOrderedDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IOrderedDictionary<TKey, TValue> source)
        {
            // Returns an existing read-only ordered wrapper unchanged instead of wrapping it
            // again.
            return source as ReadOnlyOrderedDictionary<TKey, TValue> ?? new ReadOnlyOrderedDictionary<TKey, TValue>(source);
        }
    }
}
