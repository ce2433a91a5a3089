/*
 * Wraps a uniquely named file created in a given folder together with an open stream on it, and
 * deletes the file when disposed. Create picks a GUID-based name and retries on I/O errors, then
 * the instance reads or writes through the held stream. ChangeAccess swaps the handle for one with
 * other access and sharing while the file keeps its name. Disposal closes the stream first so the
 * delete can succeed, and logs an I/O failure of the delete instead of throwing it.
 */
using System;
using System.IO;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal sealed class TempFile : IDisposable
    {
        /// <summary>
        /// The first four failed attempts are retried with a new name; an exception on the fifth
        /// attempt propagates.
        /// </summary>
        private const int MaxCreateTryCount = 5;

        private TempFile(string filePath, FileStream stream, LogWriter log = null)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            FilePath = filePath;
            Stream = stream;
            Log = log;
        }

        public string FilePath { get; }

        public bool IsEmpty => Stream.Length == 0;

        private FileStream Stream { get; set; }

        private LogWriter Log { get; }

        public static TempFile Create(string directory, string prefix, string extension, FileAccess access, FileShare share, LogWriter log = null)
        {
            if (String.IsNullOrEmpty(directory))
            {
                throw new ArgumentNullException(nameof(directory));
            }

            if (String.IsNullOrEmpty(prefix))
            {
                throw new ArgumentNullException(nameof(prefix));
            }

            if (String.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException(nameof(extension));
            }

            int createTryCount = 0;
            FileStream fileStream = null;
            string filePath;
            do
            {
                createTryCount++;
                // Example name: Script-<32 hex digits>.r, since the N format drops the GUID's
                // hyphens; the GUID makes a clash unlikely, so CreateNew mostly fails only on I/O
                // problems.
                filePath = System.IO.Path.Combine(directory, $"{prefix}-{Guid.NewGuid():N}.{extension}");
                if (createTryCount < MaxCreateTryCount)
                {
                    try
                    {
                        fileStream = CreateFile(filePath, access, share);
                    }
                    catch (IOException)
                    {
                        // Ignore and try again.
                    }
                }
                else
                {
                    fileStream = CreateFile(filePath, access, share);
                }
            } while (fileStream == null);
            return new TempFile(filePath, fileStream, log);
        }

        private static FileStream CreateFile(string filePath, FileAccess access, FileShare share)
        {
            // FileMode.CreateNew cannot be combined with read-only access, so the file is created
            // through a write handle shared ReadWrite and the read handle is opened while it is
            // still held; closing the writer leaves only the returned reader.
            if (access == FileAccess.Read)
            {
                using (File.Open(filePath, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite))
                {
                    return File.Open(filePath, FileMode.Open, FileAccess.Read, share);
                }
            }
            return File.Open(filePath, FileMode.CreateNew, access, share);
        }

        public void ChangeAccess(FileAccess access, FileShare share)
        {
            FileStream oldStream = Stream;
            // The new handle is opened before the old one is closed, so the old handle's sharing
            // must allow the requested access.
            Stream = File.Open(FilePath, FileMode.Open, access, share);
            oldStream.Dispose();
        }

       public void WriteAllBytes(byte []data)
       {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            Stream.Write(data, 0, data.Length);
            // Flushing pushes the bytes to the file, so another process opening it by path reads
            // the full content while this handle stays open.
            Stream.Flush();
        }

        public byte[] ReadAllBytes()
        {
            var buffer = new byte[Stream.Length];
            Stream.Read(buffer, 0, (int) Stream.Length);
            return buffer;
        }

        public void Dispose()
        {
            // The stream is closed before deleting, since the open handle would otherwise block
            // the delete.
            Stream.Dispose();
            try
            {
                File.Delete(FilePath);
            }
            catch (IOException exception)
            {
                Log.PrintException(exception, $"Could not delete temp file {FilePath}");
            }
        }
    }
}
