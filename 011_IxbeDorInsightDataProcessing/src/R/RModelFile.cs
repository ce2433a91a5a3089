/*
 * Wraps a temporary model file in a reference count so several holders can share it, and the file
 * is disposed only when the last one releases it. Creation sets the count to 1 for the creator.
 * TryRent adds a holder unless the count has already reached zero, and each Dispose removes one.
 * One Create overload opens the file for reading. The other opens it for writing, writes the given
 * bytes, and disposes the file if that write throws.
 */
using IxbeDor.Insight.Common;
using System;
using System.IO;
using System.Threading;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal sealed class RModelFile: IDisposable
    {
        public const string ModelFilePrefix = "Model";
        public const string ModelFileExtension = "rmodel";

        /// <summary>
        /// Zero means the file has been released and can no longer be rented. TryRent and Dispose
        /// change this value through Interlocked.
        /// </summary>
        private int RefCount;

        private RModelFile(TempFile? file, ObjectId modelId, DateTime generationTime)
        {
            File = file ?? throw new ArgumentNullException(nameof(file));
            ModelId = modelId;
            GenerationTime = generationTime;
            RefCount = 1;
        }

        public ObjectId ModelId { get; }

        public DateTime GenerationTime { get; }

        public string FilePath => File.FilePath;

        public bool IsEmpty => File.IsEmpty;

        private TempFile File { get; }

        public static RModelFile Create(ObjectId modelId, string directory, DateTime generationTime, LogWriter? log = null)
        {
            var file = TempFile.Create(directory, ModelFilePrefix, ModelFileExtension, FileAccess.Read, FileShare.ReadWrite, log);
            return new RModelFile(file, modelId, generationTime);
        }

        public static RModelFile Create(ObjectId modelId, string directory, DateTime generationTime, byte [] data, LogWriter? log = null)
        {
            var file = TempFile.Create(directory, ModelFilePrefix, ModelFileExtension, FileAccess.Write, FileShare.Read, log);
            try
            {
                file.WriteAllBytes(data);
            }
            catch
            {
                file.Dispose();
                throw;
            }

            return new RModelFile(file, modelId, generationTime);
        }

        public byte[] GetModel() => File.ReadAllBytes();

        /// <summary>
        /// Compare-and-swap loop: read the count, refuse at zero, and otherwise try to store count
        /// + 1, retrying if another thread changed the count in between. Example: this thread reads
        /// 2, another thread disposes and the count becomes 1, so the exchange fails; the next pass
        /// reads 1 and stores 2.
        /// </summary>
        public bool TryRent()
        {
            while (true)
            {
                var initialRefCount = RefCount;
                if (initialRefCount == 0)
                    return false;

                var newRefCount = initialRefCount + 1;
                if (initialRefCount == Interlocked.CompareExchange(ref RefCount, newRefCount, initialRefCount))
                    return true;
            }
        }

        /// <summary>
        /// Requests read access with FileShare.Read. Under standard .NET sharing rules, other
        /// handles may still read the file but can no longer write it.
        /// </summary>
        public void DisableFileChanges() => File.ChangeAccess(FileAccess.Read, FileShare.Read);

        public void Dispose()
        {
            // Each Dispose must pair with the creation or with one successful TryRent. The call
            // that brings the count to zero disposes the file.
            if (Interlocked.Decrement(ref RefCount) == 0)
                File.Dispose();
        }
    }
}
