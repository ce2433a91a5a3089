/*
 * Wraps the key columns of a cached row as a hash key whose equality and hash both use each
 * value's string form. Values of different types that print the same are therefore treated as one
 * key, so the integer 1 and the string "1" match.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IxbeDor.Insight.Storage.ExternalData.QueryOptimization
{
    public class RowKey
    {
        private readonly Object[] _values;
        private readonly int _hash;

        internal RowKey(TableIndexMap map, Object[] dataRow)
        {
            _values = map.CreateKeys(dataRow);
            _hash = 0;
            // The hash is the XOR of the string hash codes of the non-null values: for values {1,
            // "A"} it is "1".GetHashCode() ^ "A".GetHashCode(). Because it uses the same strings
            // as Equals, equal keys hash alike.
            for (int c = 0; c < _values.Length; c++)
            {
                if(_values[c] != null)
                  _hash = _hash ^ _values[c].ToString().GetHashCode();
            }
        }

        public int Length { get { return _values.Length; } }

        public Object this[int idx]
        {
            get
            {
                return _values[idx];
            }
        }

        internal RowKey(Object[] keys)
        {
            _values = new Object[keys.Length];
            // The keys are copied into a new array, so later element changes in the caller's array
            // do not affect this key.
            keys.CopyTo(_values, 0);
            _hash = 0;
            for (int c = 0; c < _values.Length; c++)
            {
                if (_values[c] != null)
                    _hash = _hash ^ _values[c].ToString().GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;
            var rowKey = obj as RowKey;
            if (rowKey == null)
                return false;
            if (_values.Length != rowKey._values.Length)
                return false;
            // Position matters here even though the XOR in the hash ignores order: {1, 2} and {2,
            // 1} share a hash but are not equal.
            for (int c = 0; c < _values.Length; c++)
            {
                //The casting is be done to String so we always compare the strings. in this way, we avoid the overhead of datetime types when we use it as a parameter
                if (!Object.Equals(_values[c] != null ? _values[c].ToString() : null, rowKey._values[c] != null ? rowKey._values[c].ToString() : null))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return _hash;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            for (int c = 0; c < _values.Length; c++)
            {
                if (_values[c] != null)
                    builder.AppendFormat("{0}, ", _values[c] != null ? _values[c].ToString() : "null");
            }
            return builder.ToString();
        }
    }
}
