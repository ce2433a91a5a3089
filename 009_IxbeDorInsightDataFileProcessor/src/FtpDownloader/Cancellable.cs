/*
 * Extension helpers for cooperative cancellation: one throws OperationCanceledException when an
 * ICancellable reports it is cancelled, the other copies a stream into a newly created file and
 * checks for cancellation between reads.
 */
using System.IO;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader
{
    public static class Cancellable
    {
        public static void ThrowIfCancelled(this ICancellable cancellable)
        {
            if (cancellable.IsCancelled)
                throw new System.OperationCanceledException();
        }

        public static void CopyTo(this Stream source, string target, ICancellable cancellable, int writeBufferLength)
        {
            using (var fileStream = File.Create(target))
            {
                // The buffer is at least 4096 bytes, even when the configured length is smaller,
                // zero or negative.
                var oneByte = new byte[System.Math.Max(writeBufferLength, 4096)];
                int readBytes;
                while ((readBytes = source.Read(oneByte, 0, oneByte.Length)) != 0)
                {
                    cancellable.ThrowIfCancelled();
                    fileStream.Write(oneByte, 0, readBytes);
                }

                fileStream.Flush();
            }
        }
    }
}
