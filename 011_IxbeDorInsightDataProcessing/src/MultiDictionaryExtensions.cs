/*
 * Adds the IList-based overloads of the multi-dictionary helpers, so callers do not need to name a
 * collection type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxbeDor.Insight.DataProcessing
{
	public static partial class MultiDictionary
	{
		/// <summary>
		/// New keys get a List&lt;TValue&gt;, and the call returns the key's list after the value
		/// is added.
		/// </summary>
		public static IList<TValue> Add<TKey, TValue>(
			this IDictionary<TKey, IList<TValue>> dictionary, TKey key, TValue value)
				=> dictionary.Add(key, value, () => new List<TValue>());

		/// <summary>
		/// On a missing key the returned empty list is not stored, so items added to it never reach
		/// the dictionary.
		/// </summary>
		public static IList<TValue> GetValueOrDefault<TKey, TValue>(
			this IDictionary<TKey, IList<TValue>> dictionary, TKey key)
		{
			if (dictionary == null)
				throw new ArgumentNullException(nameof(dictionary));

			if (!dictionary.TryGetValue(key, out IList<TValue> items))
				return new List<TValue>();

			return items;
		}

		public static ReadOnlyDictionary<TKey,TCollection> Merge1<TKey, TValue, TCollection>(this IEnumerable<KeyValuePair<TKey, TCollection>> source ) where TCollection: ICollection<TValue>  => null;
	}
}
