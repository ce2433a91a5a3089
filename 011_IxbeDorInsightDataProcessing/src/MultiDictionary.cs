/*
 * Extension helpers for multi-dictionaries, meaning dictionaries whose values are collections, and
 * for two-level nested dictionaries. They build these maps by grouping sequences and invert plain
 * key-value pairs into value-to-keys groups. Adding creates a key's collection only when the key
 * is first seen. Removal deletes a key once its collection becomes empty, and lookups treat a
 * missing key or a null collection as holding nothing.
 */
using IxbeDor.Insight.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public static partial class MultiDictionary
	{
		/// <summary>
		/// With the defaults, capacity 0 and a null comparer, the dictionary starts empty and uses
		/// the default equality comparer for TKey.
		/// </summary>
		public static IDictionary<TKey, IList<TValue>> Create<TKey, TValue>(
			int capacity = 0, IEqualityComparer<TKey> comparer = null)
			=> new Dictionary<TKey, IList<TValue>>(capacity, comparer);

		/// <summary>
		/// Groups pairs by their value, so {a:1, b:1, c:2} yields (1, [a, b]) and (2, [c]). The
		/// null check runs at call time, while the grouping is deferred and is redone on each
		/// enumeration of the result.
		/// </summary>
		public static IEnumerable<KeyValuePair<TValue, IEnumerable<TKey>>> Revert<TKey, TValue>(
			this IEnumerable<KeyValuePair<TKey, TValue>> source, IEqualityComparer<TValue> comparer = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			return source
				.GroupBy(item => item.Value, item => item.Key, comparer)
				.Select(item => Pair.Create<TValue, IEnumerable<TKey>>(item.Key, item));
		}

		/// <summary>
		/// Stores each group as a List&lt;TValue&gt;, keeping the source order of the items within
		/// a group.
		/// </summary>
		public static IDictionary<TKey, IList<TValue>> ToMultiDictionary<T, TKey, TValue>(
			this IEnumerable<T> source, Func<T, TKey> key, Func<T, TValue> value,
			IEqualityComparer<TKey> comparer = null)
				=> source.ToMultiDictionary(key, value, items => (IList<TValue>)items?.ToList(), comparer);

		/// <summary>
		/// The same comparer is used for grouping and for the dictionary. Grouping has already
		/// merged equal keys, so ToDictionary meets no duplicates. The create function turns each
		/// group into the stored collection.
		/// </summary>
		public static IDictionary<TKey, TCollection> ToMultiDictionary<T, TKey, TValue, TCollection>(
			this IEnumerable<T> source, Func<T, TKey> key, Func<T, TValue> value, Func<IGrouping<TKey, TValue>, TCollection> create,
			IEqualityComparer<TKey> comparer = null)
				where TCollection : IEnumerable<TValue>
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			if (create == null)
				throw new ArgumentNullException(nameof(create));

			return source
				.GroupBy(item => key(item), item => value(item), comparer)
				.Select(group => new
				{
					Key = group.Key,
					Items = create(group)
				})
				.ToDictionary(item => item.Key, item => item.Items, comparer);
		}

		/// <summary>
		/// Creates and stores a collection only when the key is absent, then adds the value and
		/// returns that collection. For example, adding (k, 1) and then (k, 2) calls create once
		/// and leaves [1, 2] under k.
		/// </summary>
		public static TCollection Add<TKey, TValue, TCollection>(
			this IDictionary<TKey, TCollection> dictionary,
			TKey key, TValue value, Func<TCollection> create)
			where TCollection : ICollection<TValue>
		{
			if (dictionary == null)
				throw new ArgumentNullException(nameof(dictionary));

			if (create == null)
				throw new ArgumentNullException(nameof(create));

			if (!dictionary.TryGetValue(key, out TCollection items))
				dictionary.Add(key, items = create());

			items.Add(value);

			return items;
		}

		public static void Add<TKey, TValue, TCollection>(
			this IDictionary<TKey, TCollection> dictionary,
			TKey key, IEnumerable<TValue> values, Func<TCollection> create)
			where TCollection : ICollection<TValue>
		{
			if (dictionary == null)
				throw new ArgumentNullException(nameof(dictionary));

			if (values == null)
				throw new ArgumentNullException(nameof(values));

			if (create == null)
				throw new ArgumentNullException(nameof(create));

			if (!dictionary.TryGetValue(key, out TCollection items))
				dictionary.Add(key, items = create());

			items.Add(values);
		}

		public static TCollection Add<TKey, TValue, TCollection>(
			this IDictionary<TKey, TCollection> dictionary,
			TKey key, TValue value)
			where TCollection : ICollection<TValue>, new()
			=> dictionary.Add(key, value, () => new TCollection());

		public static void Add<TKey, TValue, TCollection>(
			this IDictionary<TKey, TCollection> dictionary,
			TKey key, IEnumerable<TValue> values)
			where TCollection : ICollection<TValue>, new()
			=> dictionary.Add(key, values, () => new TCollection());

		/// <summary>
		/// Creates a new Dictionary for a new outer key. The inner Add then throws if subKey is
		/// already present under that key.
		/// </summary>
		public static void Add<TKey, TSubKey, TValue>(
			this IDictionary<TKey, IDictionary<TSubKey, TValue>> source,
			TKey key, TSubKey subKey, TValue value)
			=> source.Add(key, subKey, value, _ => new Dictionary<TSubKey, TValue>());

		public static void Add<TKey, TSubKey, TValue>(
			this IDictionary<TKey, IDictionary<TSubKey, TValue>> source,
			TKey key, TSubKey subKey, TValue value, Func<TKey, IDictionary<TSubKey, TValue>> create)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			if (create == null)
				throw new ArgumentNullException(nameof(create));

			// The factory receives the outer key, which lets a caller build each inner dictionary
			// to suit that key.
			if (!source.TryGetValue(key, out IDictionary<TSubKey, TValue> subDictionary))
				source.Add(key, subDictionary = create(key));

			subDictionary.Add(subKey, value);
		}

		public static bool Remove<TKey, TValue, TCollection>(
			this IDictionary<TKey, TCollection> dictionary,
			TKey key, TValue value)
			where TCollection : ICollection<TValue>
		{
			if (dictionary == null)
				throw new ArgumentNullException(nameof(dictionary));

			// A null collection counts as not holding the value, so false is returned.
			if (dictionary.TryGetValue(key, out TCollection items)
				&& items != null
				&& items.Remove(value))
			{
				// Dropping the key once its last value is removed keeps a later lookup from
				// finding an empty collection. Removing 1 from k:[1] removes k itself.
				if (!items.Any())
					dictionary.Remove(key);

				return true;
			}

			return false;
		}

		public static bool Contains<TKey, TValue, TCollection>(
			this IDictionary<TKey, TCollection> dictionary,
			TKey key, TValue value)
			where TCollection : IReadOnlyCollection<TValue>
		{
			if (dictionary == null)
				throw new ArgumentNullException(nameof(dictionary));

			// IReadOnlyCollection has no Contains member of its own, so this uses the LINQ
			// Contains.
			return dictionary.TryGetValue(key, out TCollection items) && items != null && items.Contains(value);
		}
	}
}
