/*
 * Keeps uploaded data in memory under fresh GUIDs so a later call can turn it back into an object
 * by id. SaveDataStream copies the caller's stream into a MemoryStream and adds it to a Cache
 * created with a one-minute TimeSpan. GetStoredObject takes the stream back out with Extract,
 * deserializes it and disposes it.
 */
using System;
using System.IO;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using log4net;

namespace WcfDataService.Code
{
    public class TransferredObjectsProvider
    {
        private static TransferredObjectsProvider _instance;
        private readonly Cache<Stream> _storedStreams;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TransferredObjectsProvider));
        private static readonly object _instanceLockObj = new object();
        
        private TransferredObjectsProvider()
        {
            _storedStreams = new Cache<Stream>(new TimeSpan(0, 1, 0), _logger);
        }
        
        public static TransferredObjectsProvider GetInstance()
        {
            // The outer test skips the lock once the instance exists. The inner test stops two
            // threads that both saw null from each building an instance.
            if (_instance == null)
            {
                lock (_instanceLockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new TransferredObjectsProvider();
                    }
                }
            }

            return _instance;
        }

        public Guid SaveDataStream(Stream stream)
        {
            Guid guid = Guid.NewGuid();

            Stream memoryStream = new MemoryStream();
            // Copying lets the caller close its own stream once this returns.
            Copy(stream, memoryStream);

            _storedStreams.Add(guid, memoryStream);
            return guid;
        }

        public T GetStoredObject<T>(Guid id)
        {
            Stream storedS = _storedStreams.Extract(id);

            T savedData = StreamedObjectUtils.Deserialize<T>(storedS);
            try
            {
                // Disposal errors are swallowed so the deserialized result is still returned.
                storedS.Dispose();
            }
            catch
            {
                // ignored
            }

            return savedData;
        }

        private static void Copy(Stream fromS, Stream toS)
        {
            var writeBuffer = new byte[4096];

            while (fromS.CanRead)
            {
                int numberOfBytesRead = fromS.Read(writeBuffer, 0, writeBuffer.Length);
                // Read returns 0 at end of stream. For example, 10000 bytes arrive as reads of
                // 4096, 4096, 1808, then 0.
                if (numberOfBytesRead == 0)
                {
                    break;
                }

                toS.Write(writeBuffer, 0, numberOfBytesRead);
            }

            toS.Flush();
            // Rewinds so later deserialization starts at the first byte.
            toS.Position = 0;
        }
    }
}
