/*
 * A disposable row reader with Read to move to the next row, value access by position, a field
 * count and a settable CanReadNext flag.
 */
using System;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    public interface IRowReader : IDisposable
    {
        bool CanReadNext { get; set; }

        int FieldsCount { get; }

        int GetValues(object[] values);

        bool IsClosed { get; }

        bool Read();

        object GetValue(int position);

        void Close();
    }
}
