/*
 * Builds the key used to group and look up cached rows, either from a value array or from the key
 * columns of a row. Parts holding DateTime.MinValue are left out, so Length and indexing count
 * only the parts kept.
 */
namespace IxbeDor.Insight.Storage.ExternalData.QueryOptimization
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion

    public class RowKey
    {
        #region Fields

        /// <summary>
        /// Built from null, so it has no parts and its hash is 0.
        /// </summary>
        public static RowKey EmptyKey = new RowKey(null);

        private readonly List<int> _filteredIndexes = new List<int>();

        private readonly List<object> _filteredKeys = new List<object>();

        /// <summary>
        /// Only set by the array constructor; the row constructor leaves it null.
        /// </summary>
        private readonly int? _hashCode;

        /// <summary>
        /// Positions of null parts seen by the array constructor. Null parts are still kept as key
        /// parts.
        /// </summary>
        private readonly List<int> _nullIndexes = new List<int>();

        #endregion

        #region Constructors and Destructors

        public RowKey(object[] key)
            : this(key, new int[0])
        {
        }

        /// <summary>
        /// Takes the row values at the map's key positions, in the map's order.
        /// </summary>
        public RowKey(TableIndexMap map, object[] row)
        {
            foreach (var t in map.Keys)
            {
                object key = row[t];
                KeyAdd(key, t);
            }
        }

        private void KeyAdd(object key, int t)
        {
            // A boxed DateTime equal to DateTime.MinValue is dropped together with its position.
            // Null values and values of other types are kept.
            var dateTimeKey = key as DateTime?;
            if (dateTimeKey != null && dateTimeKey == DateTime.MinValue)
            {
                return;
            }

            _filteredKeys.Add(key);
            _filteredIndexes.Add(t);
        }

        public RowKey(object[] key, int[] indexesToFilter)
        {
            for (int i = 0; key != null && i < key.Length; i++)
            {
                // Positions listed in indexesToFilter are skipped entirely, so a key [a, b, c]
                // filtered by {1} keeps a and c.
                if (indexesToFilter.Contains(i))
                {
                    continue;
                }

                object value = key[i];
                KeyAdd(value, i);
                if (value == null)
                {
                    _nullIndexes.Add(i);
                }
            }

            _hashCode = CalculateHashCode(_filteredKeys);
        }

        #endregion

        #region Properties

        public IEnumerable<int> FilteredIndexes => _filteredIndexes;

        public IEnumerable<object> FilteredKeys => _filteredKeys;

        public int Length => this._filteredKeys.Count;

        public int OriginalLength { get; }

        public object this[int index] => this._filteredKeys[index];

        #endregion

        #region Public Methods and Operators

        public object GetKey(int index)
        {
            return this._filteredKeys[index];
        }

        #endregion

        /// <summary>
        /// Folds the non-null parts as output * 397 + hash, with overflow wrapping around. For int
        /// parts 2 and 5 this gives 2 * 397 + 5 = 799.
        /// </summary>
        private int CalculateHashCode(List<object> filteredKeys)
        {
            unchecked
            {
                var output = 0;
                foreach (object t in filteredKeys)
                {
                    if (t != null)
                    {
                        output = (output * 397) + t.GetHashCode();
                    }
                }

                return output;
            }
        }
    }
}
