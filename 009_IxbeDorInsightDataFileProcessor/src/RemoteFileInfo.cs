/*
 * Holds a file's token, name, length and content stream. Dispose closes the stream and clears the
 * field, so a second Dispose does nothing.
 */
using System;
using IxbeDor.Insight.DataDefs.DataService;
using System.IO;

namespace IxbeDor.Insight.DataFileProcessor
{
    public class RemoteFileInfo : IDisposable
    {
        public ComponentToken Token;
        public string FileName;
        public Int64 Length;
        public Stream FileByteStream;

        #region IDisposable Members

        public void Dispose()
        {
            if (FileByteStream != null)
            {
                FileByteStream.Close();
                FileByteStream = null;
            }
        }

        #endregion

    }

}
