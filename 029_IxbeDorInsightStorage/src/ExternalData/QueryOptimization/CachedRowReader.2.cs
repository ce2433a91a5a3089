/*
 * Reads rows one at a time from an in-memory list of cached rows. Each row is mapped through a
 * TableIndexMap, so callers see the value columns in reader order.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.Storage.ExternalData.QueryOptimization
{
    internal class CachedRowReader : IRowReader
    {
        private readonly TableIndexMap _tableIndexMap;
        private readonly List<object[]> _cachedRows;
        private int _currentIndex;
        private bool _canReadNext;

        internal CachedRowReader(TableIndexMap tableIndexMap, List<object[]> cachedRow)
        {
            _tableIndexMap = tableIndexMap;
            _cachedRows = cachedRow;
            // Starting before the first row means the first Read moves to index 0; with an empty
            // list, that first Read already returns false.
            _currentIndex = -1;
        }

        public bool CanReadNext { get { return _canReadNext; } set { _canReadNext = value; } }

        public int FieldsCount
        {
            get { return _tableIndexMap.FieldsCount; }
        }

        public int GetValues(object[] values)
        {
            // Valid only after a Read that returned true; before that the index is -1 and the list
            // indexer throws.
            return _tableIndexMap.FillValues(_cachedRows[_currentIndex], values);
        }

        public bool IsClosed
        {
            get
            {
                return _currentIndex >= _cachedRows.Count;
            }
        }

        public bool Read()
        {
            _currentIndex++;
            return !IsClosed;
        }

        public object GetValue(int position)
        {
            return _tableIndexMap.GetValue(position, _cachedRows[_currentIndex]);
        }

        public void Close()
        {
            // Moving past the end makes IsClosed true and keeps every later Read returning false.
            _currentIndex = _cachedRows.Count + 1;
        }

        public void Dispose()
        {
        }
    }
}
