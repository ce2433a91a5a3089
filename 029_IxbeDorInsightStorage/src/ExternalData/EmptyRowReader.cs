/*
 * Provides a row reader that reports a fixed field count but yields no rows: Read always returns
 * false, and value lookups return DBNull. CanReadNext starts true and changes only when a caller
 * sets it.
 */
using System;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.Storage.ExternalData
{
    internal class EmptyRowReader : IRowReader
    {
        private readonly int _fieldsCount;
        private bool _canReadNext = true;

        public EmptyRowReader(int fieldsCount)
        {
            _fieldsCount = fieldsCount;
        }

        #region Implementation of IRowReader

        public bool CanReadNext
        {
            get { return _canReadNext; }
            set { _canReadNext = value; }
        }

        public int FieldsCount
        {
            get { return _fieldsCount; }
        }

        /// <summary>
        /// Fills every slot of the caller's array with DBNull, whatever its length, and returns the
        /// configured field count rather than the number of slots written; with fieldsCount 3 and
        /// an array of length 5, all five slots become DBNull and 3 is returned.
        /// </summary>
        public int GetValues(object[] values)
        {
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = DBNull.Value;
            }
            return _fieldsCount;
        }

        public bool IsClosed
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Returning false at once lets a read loop finish without touching any value.
        /// </summary>
        public bool Read()
        {
            return false;
        }

        public object GetValue(int position)
        {
            return DBNull.Value;
        }

        public void Close()
        {

        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
        }

        #endregion
    }
}
