/*
 * Holds a list of rows and walks it with _currentIndex, which starts at -1, before the first row.
 * Read advances the index, stopping at the row count, and Close moves it straight past the end.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.Storage.ExternalData
{
    /// <summary>
    /// Forward-only reader over the rows a web service returned; rows shorter than the field count
    /// give DBNull for the missing values.
    /// </summary>
    internal class WSExternalReader : IRowReader
    {
        private readonly List<object[]> _rows;
        private readonly int _fieldsCount;
        private int _currentIndex = -1;
        private bool _canReadNext = true;

        public WSExternalReader(List<object[]> rows, int fieldsCount)
        {
            // A null list gives an empty reader, whose first Read returns false.
            _rows = rows ?? new List<object[]>();
            _fieldsCount = fieldsCount;
        }

        public bool CanReadNext
        {
            get { return _canReadNext; }
            set { _canReadNext = value; }
        }

        public int FieldsCount
        {
            get { return _fieldsCount; }
        }

        public bool IsClosed
        {
            get { return _currentIndex >= _rows.Count; }
        }

        public bool Read()
        {
            // With two rows, Read returns true, true, then false; the index stays at Count, so
            // further calls keep returning false.
            if (_currentIndex < _rows.Count)
            {
                _currentIndex++;
            }
            return !IsClosed;
        }

        public object GetValue(int position)
        {
            object[] row = _rows[_currentIndex];
            return position < row.Length ? row[position] : DBNull.Value;
        }

        public int GetValues(object[] values)
        {
            // For example, with three fields, an array of five values and a row of two values,
            // slots 0-1 get the row values, slot 2 gets DBNull, and the method returns 3.
            int count = Math.Min(values.Length, _fieldsCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public void Close()
        {
            _currentIndex = _rows.Count;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
