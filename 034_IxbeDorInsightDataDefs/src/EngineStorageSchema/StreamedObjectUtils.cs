/*
 * Compresses a DataContract-serialized object with GZip into a memory stream, and reverses the
 * process. Both directions register the same known types, so DBNull and ScopeSettingsColumn values
 * inside T can round-trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    public static class StreamedObjectUtils
    {
        public static Stream Serialize<T>(T value)
        {
            var stream = new MemoryStream();
            var serializer = new DataContractSerializer(typeof(T), GetKnowTypes());
            // leaveOpen is true, so closing gzip writes the final compressed block without closing
            // the memory stream, which is then rewound and handed to the caller.
            var gzip = new GZipStream(stream, CompressionMode.Compress, true);
            serializer.WriteObject(gzip, value);
            gzip.Flush();
            gzip.Close();
            stream.Flush();
            stream.Position = 0;

            return stream;
        }

        static private IEnumerable<Type> GetKnowTypes()
        {
            yield return typeof (DBNull);
            yield return typeof (ScopeSettingsColumn);
        }

        public static T Deserialize<T>(Stream stream)
        {
            GZipStream gzip = null;
            var deserializer = new DataContractSerializer(typeof(T), GetKnowTypes());
            T ret;
            try
            {
                gzip = new GZipStream(stream, CompressionMode.Decompress);
                ret = (T)deserializer.ReadObject(gzip);
            }
            finally
            {
                // Disposes the caller's stream even on success, so it cannot be reused afterwards.
                // Errors while disposing are swallowed so that they do not mask the result or the
                // original exception.
                try
                {
                    stream.Dispose();
                    gzip?.Dispose();
                }
                catch
                {
                }
            }

            return ret;
        }
    }
}
