/*
 * Two IRowReader implementations. One walks a list of cached rows forward and maps column indexes
 * through a TableIndexMap; the other behaves as an empty result.
 */
namespace IxbeDor.Insight.Storage.ExternalData.QueryOptimization
{
    using System;
    using System.Collections.Generic;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

    internal class CachedRowReader : IRowReader
    {
        private readonly TableIndexMap _map;
        private readonly List<object[]> _rows;

        /// <summary>
        /// -1 means before the first Read. CurrentRow and Get are only valid after Read has
        /// returned true.
        /// </summary>
        private int _current = -1;

        public CachedRowReader(TableIndexMap map, List<object[]> rows)
        {
            _map = map;
            _rows = rows;
        }

        public object[] CurrentRow => _rows[_current];

        public bool Read()
        {
            if (++_current < _rows.Count)
            {
                return true;
            }

            return false;
        }

        public object Get(int idx)
        {
            if (_current == -1)
            {
                throw new ApplicationException("Should be issued read");
            }

            // idx is translated by the map into a position in the raw row.
            return _map.GetValue(_rows[_current], idx);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Returned when a key is missing and the lifecycle forbids loading: Read is always false, and
    /// Get and CurrentRow return null.
    /// </summary>
    internal class NullRowReader : IRowReader
    {
        public object[] CurrentRow => null;

        public bool Read()
        {
            return false;
        }

        public object Get(int idx)
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
