/*
 * Keeps an insertion-ordered map from drill-down columns to values and mirrors it in a second
 * dictionary keyed by DrillDownKey. A value can be found either by the column object or by a
 * dimension id, Frequency or ETimeInterval, which DrillDownCollection.CreateKey turns into a key.
 * Every mutating member updates both stores. Lookups by column object or index read the ordered
 * store, and key-based lookups read the mirror. When adding, the mirror is written first, so its
 * throwing Add stops a duplicate before the ordered store changes. Removals touch the mirror only
 * after the ordered store reports success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using IxbeDor.Insight.Common;
namespace IxbeDor.Insight.DataProcessing
{

    [Serializable, DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy("System.Collections.Generic.Mscorlib_DictionaryDebugView`2, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089")]
    public sealed class DrillDownDictionary<TValue> : IOrderedDictionary<ColumnDrillDown, TValue>, IReadOnlyDictionary<ColumnDrillDown, TValue>
    {
        #region Construction...

        [DebuggerStepThrough]
        public DrillDownDictionary()
        {
            // The two stores are always created together. The ordered store compares column keys
            // with ColumnDrillDown.ByKeyComparer.
            this.Items = new OrderedDictionary<ColumnDrillDown, TValue>(ByKeyComparer);
            this.KeysDictionary = new Dictionary<DrillDownKey, TValue>();
        }

        [DebuggerStepThrough]
        public DrillDownDictionary(int capacity)
        {
            // The same capacity is given to both stores because they always hold the same number
            // of entries.
            this.Items = new OrderedDictionary<ColumnDrillDown, TValue>(capacity, ByKeyComparer);
            this.KeysDictionary = new Dictionary<DrillDownKey, TValue>(capacity);
        }

        [DebuggerStepThrough]
        public DrillDownDictionary(IEnumerable<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>> items, int capacity = 0)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // With the default capacity of 0, both stores start empty and grow as pairs arrive.
            this.Items = new OrderedDictionary<ColumnDrillDown, TValue>(capacity, ByKeyComparer);
            this.KeysDictionary = new Dictionary<DrillDownKey, TValue>(capacity);
            // Adding through the collection interface sends each pair down the normal Add path, so
            // both stores fill together. A repeated key throws partway through, and the pairs
            // before it stay stored.
            ICollection<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>> collection = this;
            foreach (System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue> item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// One shared comparer for the ordered store, so every construction path matches columns
        /// the same way.
        /// </summary>
        private static EqualityComparer<ColumnDrillDown> ByKeyComparer => ColumnDrillDown.ByKeyComparer;

        #region Properties...

        /// <summary>
        /// This ordered store keeps insertion order and positions. It answers every lookup, removal
        /// and enumeration made with a ColumnDrillDown or an index.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        private IOrderedDictionary<ColumnDrillDown, TValue> Items { get; }

        /// <summary>
        /// This mirror store is keyed by the DrillDownKey of each column and holds the same values
        /// as Items. It serves the DrillDownKey, string, Frequency and ETimeInterval lookups.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IDictionary<DrillDownKey, TValue> KeysDictionary { get; }

        /// <summary>
        /// These key-based indexers are get-only, read the mirror, and throw when the key is
        /// absent. Writes go through the column or index setters so both stores stay in step.
        /// </summary>
        public TValue this[DrillDownKey key] { get => this.KeysDictionary[key]; }

        public TValue this[string dimensionId] { get => this.KeysDictionary[DrillDownCollection.CreateKey(dimensionId)]; }

        public TValue this[Frequency frequency] { get => this.KeysDictionary[DrillDownCollection.CreateKey(frequency)]; }

        public TValue this[Common.TypeUtils.ETimeInterval frequency] { get => this.KeysDictionary[DrillDownCollection.CreateKey(frequency)]; }

        public TValue this[ColumnDrillDown key]
        {
            [DebuggerStepThrough]
            get => ((IDictionary<ColumnDrillDown, TValue>)this.Items)[key];
            set
            {
                // The mirror is written by indexer assignment rather than Add. An existing column
                // therefore has its value overwritten in both stores, and a new column is added to
                // both instead of throwing.
                DrillDownKey itemKey = DrillDownCollection.CreateKey(key);
                KeysDictionary[itemKey] = value;
                ((IDictionary<ColumnDrillDown, TValue>)Items)[key] = value;
            }
        }

        /// <summary>
        /// Keys and Values come from the ordered store, so they follow insertion order and any
        /// positions chosen by Insert.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Collections.ObjectModel.ReadOnlyCollection<ColumnDrillDown> Keys => this.Items.Keys;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Collections.ObjectModel.ReadOnlyCollection<TValue> Values => this.Items.Values;

        System.Collections.Generic.ICollection<ColumnDrillDown> System.Collections.Generic.IDictionary<ColumnDrillDown, TValue>.Keys => this.Keys;

        System.Collections.Generic.ICollection<TValue> System.Collections.Generic.IDictionary<ColumnDrillDown, TValue>.Values => this.Values;

        #endregion

        #endregion

        /// <summary>
        /// Key-based ContainsKey overloads only consult the mirror, using the key the argument
        /// turns into.
        /// </summary>
        public bool ContainsKey(DrillDownKey key)
        {
            return this.KeysDictionary.ContainsKey(key);
        }

        public bool ContainsKey(string dimensionId)
        {
            return this.KeysDictionary.ContainsKey(DrillDownCollection.CreateKey(dimensionId));
        }

        public bool ContainsKey(Frequency frequency)
        {
            return this.KeysDictionary.ContainsKey(DrillDownCollection.CreateKey(frequency));
        }

        public bool ContainsKey(Common.TypeUtils.ETimeInterval frequency)
        {
            return this.KeysDictionary.ContainsKey(DrillDownCollection.CreateKey(frequency));
        }

        public bool TryGetValue(DrillDownKey key, out TValue value)
        {
            return this.KeysDictionary.TryGetValue(key, out value);
        }

        public bool TryGetValue(string dimensionId, out TValue value)
        {
            return this.KeysDictionary.TryGetValue(DrillDownCollection.CreateKey(dimensionId), out value);
        }

        public bool TryGetValue(Frequency frequency, out TValue value)
        {
            return this.KeysDictionary.TryGetValue(DrillDownCollection.CreateKey(frequency), out value);
        }

        public bool TryGetValue(Common.TypeUtils.ETimeInterval frequency, out TValue value)
        {
            return this.KeysDictionary.TryGetValue(DrillDownCollection.CreateKey(frequency), out value);
        }

        public TValue GetValueOrDefault(DrillDownKey key, TValue @default = default(TValue))
        {
            return this.KeysDictionary.GetValueOrDefault(key, @default);
        }

        public TValue GetValueOrDefault(string dimensionId, TValue @default = default(TValue))
        {
            return this.KeysDictionary.GetValueOrDefault(DrillDownCollection.CreateKey(dimensionId), @default);
        }

        public TValue GetValueOrDefault(Frequency frequency, TValue @default = default(TValue))
        {
            return this.KeysDictionary.GetValueOrDefault(DrillDownCollection.CreateKey(frequency), @default);
        }

        public TValue GetValueOrDefault(Common.TypeUtils.ETimeInterval frequency, TValue @default = default(TValue))
        {
            return this.KeysDictionary.GetValueOrDefault(DrillDownCollection.CreateKey(frequency), @default);
        }

        /// <summary>
        /// Each pair goes through Add, so a duplicate throws after the earlier pairs have already
        /// been stored in both stores.
        /// </summary>
        public void Add(IEnumerable<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue> item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// The position is taken from the ordered store, matching columns with ByKeyComparer.
        /// </summary>
        public int IndexOf(ColumnDrillDown key)
        {
            return this.Items.IndexOf(key);
        }

        public void Insert(int index, ColumnDrillDown key, TValue value)
        {
            DrillDownKey itemKey = DrillDownCollection.CreateKey(key);
            // The mirror's Add runs first and throws on a duplicate key, so the ordered store is
            // left untouched in that case.
            this.KeysDictionary.Add(itemKey, value);
            this.Items.Insert(index, key, value);
        }

        [DebuggerStepThrough]
        public void Add(ColumnDrillDown key, TValue value)
        {
            DrillDownKey itemKey = DrillDownCollection.CreateKey(key);
            // This follows the same order as Insert: a duplicate key is rejected by the mirror
            // before the ordered store is written.
            this.KeysDictionary.Add(itemKey, value);
            ((IDictionary<ColumnDrillDown, TValue>)this.Items).Add(key, value);
        }

        public bool ContainsKey(ColumnDrillDown key)
        {
            return ((IDictionary<ColumnDrillDown, TValue>)this.Items).ContainsKey(key);
        }

        public bool Remove(ColumnDrillDown key)
        {
            // The mirror entry is removed only when the ordered store actually held the column. A
            // missing column therefore leaves both stores unchanged and returns false.
            if (((IDictionary<ColumnDrillDown, TValue>)this.Items).Remove(key))
            {
                DrillDownKey itemKey = DrillDownCollection.CreateKey(key);
                this.KeysDictionary.Remove(itemKey);
                return true;
            }
            return false;
        }

        public bool TryGetValue(ColumnDrillDown key, out TValue value)
        {
            return ((IDictionary<ColumnDrillDown, TValue>)this.Items).TryGetValue(key, out value);
        }

        public System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue> this[int index]
        {
            [DebuggerStepThrough]
            get => ((IList<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)this.Items)[index];
            set
            {
                // Reads the column currently at this position so that its mirror entry can be
                // updated or replaced.
                ColumnDrillDown key = ((IList<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)this.Items)[index].Key;
                DrillDownKey keyKey = DrillDownCollection.CreateKey(key);
                // When the new pair's column matches the existing one under ByKeyComparer, only
                // the value changes, so the mirror entry is overwritten in place.
                if (ByKeyComparer.Equals(key, value.Key))
                {
                    this.KeysDictionary[keyKey] = value.Value;
                }
                else
                {
                    // For a different column, the new key is added before the old one is removed.
                    // A new key already stored elsewhere throws before the mirror loses the old
                    // entry. For example, replacing column A at position 0 with column B stores
                    // B's key, drops A's key, then writes B at position 0.
                    DrillDownKey valueKey = DrillDownCollection.CreateKey(value.Key);
                    this.KeysDictionary.Add(valueKey, value.Value);
                    this.KeysDictionary.Remove(keyKey);
                }
                ((IList<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)this.Items)[index] = value;
            }
        }

        public int IndexOf(System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue> item)
        {
            return IndexOf(item.Key);
        }

        public void Insert(int index, System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue> item)
        {
            Insert(index, item.Key, item.Value);
        }

        public void RemoveAt(int index)
        {
            // The pair is captured before removal, because afterwards the index would point at the
            // next entry and the wrong mirror key would be removed.
            System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue> item = ((IList<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)this.Items)[index];
            DrillDownKey key = DrillDownCollection.CreateKey(item.Key);
            ((IList<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)this.Items).RemoveAt(index);
            this.KeysDictionary.Remove(key);
        }

        /// <summary>
        /// The count comes from the ordered store, which the mirror matches entry for entry.
        /// </summary>
        public int Count => ((ICollection<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)this.Items).Count;

        bool System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>.IsReadOnly => false;

        public void Add(System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// A pair match is decided by the ordered store alone.
        /// </summary>
        public bool Contains(System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue> item)
        {
            return ((ICollection<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)Items).Contains(item);
        }

        public bool Remove(System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue> item)
        {
            // The ordered store decides whether the pair is removed, and the mirror key goes only
            // after that succeeds.
            if (((ICollection<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)this.Items).Remove(item))
            {
                DrillDownKey key = DrillDownCollection.CreateKey(item.Key);
                this.KeysDictionary.Remove(key);
                return true;
            }
            return false;
        }

        public void Clear()
        {
            ((ICollection<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)this.Items).Clear();
            // Both stores are cleared so that no key lookup can find a value that enumeration no
            // longer shows.
            this.KeysDictionary.Clear();
        }

        public void CopyTo(System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>[] array, int arrayIndex)
        {
            ((ICollection<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)this.Items).CopyTo(array, arrayIndex);
        }

        System.Collections.Generic.IEnumerable<ColumnDrillDown> System.Collections.Generic.IReadOnlyDictionary<ColumnDrillDown, TValue>.Keys => this.Keys;

        System.Collections.Generic.IEnumerable<TValue> System.Collections.Generic.IReadOnlyDictionary<ColumnDrillDown, TValue>.Values => this.Values;

        /// <summary>
        /// Enumeration follows the ordered store, so pairs come out in insertion or Insert order.
        /// </summary>
        public IEnumerator<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>> GetEnumerator()
        {
            return ((IEnumerable<System.Collections.Generic.KeyValuePair<ColumnDrillDown, TValue>>)this.Items).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
