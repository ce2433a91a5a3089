/*
 * Holds ProcessInstanceBuilder items in insertion order and keeps lookup tables keyed by sets of
 * variable names. CreateIndex registers a sorted name set while the collection is still empty.
 * Each later insert files the item under the values those names have in its Variables. TryFind and
 * Find rebuild the same sorted name and value arrays from a caller's dictionary to look an item
 * up. UpdateIndexes must be called after an item's variables change so its entries move to the new
 * values, and replacing or removing single items is refused.
 */
#region —————— Using Directives ——————

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;

#endregion // Using Directives

namespace IxbeDor.Insight.StateEngine.ProcessScheduler
{
    internal sealed class ProcessInstanceBuilderCollection : Collection<ProcessInstanceBuilder>
    {
        /// <summary>
        /// Supplied to the outer dictionary so that a name array built fresh for each lookup can
        /// reach an index registered with a different array instance.
        /// </summary>
        private static readonly IEqualityComparer<string[]> IndexKeyComparer
            = Comparers.Collection<string>();

        private static readonly IEqualityComparer<object[]> IndexValueComparer
            = Comparers.Collection<object>();

        public ProcessInstanceBuilderCollection()
        {
            Indexes = new Dictionary<string[], IDictionary<object[], ProcessInstanceBuilder>>(IndexKeyComparer);
        }

        /// <summary>
        /// Maps each sorted name set to a table from value arrays, in the same name order, to the
        /// builder filed under those values.
        /// </summary>
        private IDictionary<string[], IDictionary<object[], ProcessInstanceBuilder>> Indexes { get; set; }

        public bool CreateIndex(IEnumerable<string> keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            // Only InsertItem fills the tables, so items already present would never be filed
            // under an index created now.
            if (Count > 0)
            {
                throw new InvalidOperationException("Can not create index on not empty collection.");
            }

            string[] indexKey = GetIndexKey(keys);

            // Returns false and changes nothing when this name set is already registered or
            // Sequence.Any rejects the sorted array.
            if (Sequence.Any(indexKey) && !Indexes.ContainsKey(indexKey))
            {
                var indexes = new Dictionary<object[], ProcessInstanceBuilder>(IndexValueComparer);
                Indexes.Add(indexKey, indexes);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Empties the items and every table but keeps the registered name sets, unlike Clear,
        /// which goes through ClearItems and drops them too.
        /// </summary>
        public void ClearData()
        {
            base.ClearItems();
            foreach (var index in Indexes.Values)
            {
                index.Clear();
            }
        }

        public ProcessInstanceBuilder Find(IDictionary<string, object> keys)
        {
            ProcessInstanceBuilder value;
            if (!TryFind(keys, out value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// The dictionary's key names select the index, so they must be exactly an indexed set in
        /// any order; extra or missing names find no index and give false. Example: with an index
        /// on a and b, {b: 2, a: 1} sorts to [a, b] and looks up the values [1, 2].
        /// </summary>
        public bool TryFind(IDictionary<string, object> keys, out ProcessInstanceBuilder value)
        {
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            string[] indexKey = GetIndexKey(keys.Keys);

            IDictionary<object[], ProcessInstanceBuilder> indexes;
            if (Indexes.TryGetValue(indexKey, out indexes))
            {
                object[] key = GetIndexKey(indexKey, keys);
                return indexes.TryGetValue(key, out value);
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Sorting makes the result independent of the order the names arrive in, so {b, a} and {a,
        /// b} reach the same table.
        /// </summary>
        private string[] GetIndexKey(IEnumerable<string> keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            string[] indexKeys = keys.ToArray();
            Array.Sort(indexKeys);
            return indexKeys;
        }

        /// <summary>
        /// Yields the value of each sorted name in the same order, with null passed as the fallback
        /// for a name the dictionary lacks; names [a, b] over {a: 1, b: 2, c: 3} give [1, 2].
        /// </summary>
        private object[] GetIndexKey(string[] index, IDictionary<string, object> keys)
        {
            if (index == null)
            {
                throw new ArgumentNullException("index");
            }

            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            return Array.ConvertAll(index, item => keys.GetValueOrDefault(item, null));
        }

        /// <summary>
        /// An item is filed under an index only when every indexed name has a non-null value, so
        /// value arrays containing null are never added.
        /// </summary>
        private static bool IsAcceptable(string[] index, IDictionary<string, object> keys)
        {
            if (index == null)
            {
                throw new ArgumentNullException("index");
            }

            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            return Array.TrueForAll(index, item => keys.GetValueOrDefault(item, null) != null);
        }

        /// <summary>
        /// Files the item in each index whose names all have values in its Variables; when that
        /// value array is already taken, the earlier item stays and this one is left out of that
        /// table.
        /// </summary>
        private void AddIndex(ProcessInstanceBuilder item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            ReadOnlyDictionary<string, object> keys = item.Variables;
            var indexes = from index in Indexes
                          where IsAcceptable(index.Key, keys)
                          let indexKey = GetIndexKey(index.Key, keys)
                          where !index.Value.ContainsKey(indexKey)
                          select new { Index = index.Value, IndexKey = indexKey };
            foreach (var pair in indexes)
            {
                pair.Index.Add(pair.IndexKey, item);
            }
        }

        /// <summary>
        /// previousKeys holds the variables as they were before the change. For each index whose
        /// old and new value arrays differ, the old entry is removed and the item is re-added under
        /// the new values if they are all present and not taken; indexes whose values did not
        /// change are left alone.
        /// </summary>
        public void UpdateIndexes(ProcessInstanceBuilder item, IDictionary<string, object> previousKeys)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (previousKeys == null)
            {
                throw new ArgumentNullException("previousKeys");
            }

            foreach (var index in Indexes)
            {
                object[] previousIndexKey = GetIndexKey(index.Key, previousKeys);
                object[] indexKey = GetIndexKey(index.Key, item.Variables);

                if (!IndexValueComparer.Equals(previousIndexKey, indexKey))
                {
                    index.Value.Remove(previousIndexKey);
                    if (IsAcceptable(index.Key, item.Variables) && !index.Value.ContainsKey(indexKey))
                    {
                        index.Value.Add(indexKey, item);
                    }
                }
            }
        }

        protected override void InsertItem(int index, ProcessInstanceBuilder item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Indexing runs before the base insert, so an exception from it leaves the list
            // unchanged.
            AddIndex(item);

            base.InsertItem(index, item);
        }

        /// <summary>
        /// Refused because the tables would keep pointing at the replaced or removed builder.
        /// </summary>
        protected override void SetItem(int index, ProcessInstanceBuilder item)
        {
            throw new NotSupportedException("Changing or removing items from an indexed collection does not supported.");
        }

        protected override void RemoveItem(int index)
        {
            throw new NotSupportedException("Changing or removing items from an indexed collection does not supported.");
        }

        /// <summary>
        /// Runs on Clear: empties items and tables, then forgets the registered name sets, so
        /// CreateIndex must be called again before items are indexed.
        /// </summary>
        protected override void ClearItems()
        {
            ClearData();
            Indexes.Clear();
        }
    }
}
