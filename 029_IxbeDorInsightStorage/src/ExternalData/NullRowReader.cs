/*
 * Provides a row reader that has no rows at all: Read returns false and CanReadNext is always
 * false. Close and Dispose do nothing, so the reader can be closed or disposed any number of
 * times.
 */
using System;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.Storage.ExternalData
{
    internal class NullRowReader : IRowReader
    {
        #region Implementation of IRowReader

        public bool CanReadNext
        {
            get { return false; }
            // The assigned value is discarded, so CanReadNext stays false even after a caller sets
            // it to true.
            set { }
        }

        public int FieldsCount
        {
            get { throw new NotImplementedException(); }
        }

        public int GetValues(object[] values)
        {
            throw new NotImplementedException();
        }

        public bool IsClosed
        {
            get { throw new NotImplementedException(); }
        }

        public object GetValue(int position)
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
                       
        }

        /// <summary>
        /// Always false, so a read loop over this reader ends before its first iteration.
        /// </summary>
        public bool Read()
        {
            return false;
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
        }

        #endregion
    }
}
