/*
 * Bundles a document storage with the two locks and the last-change timestamp that service code
 * shares around it. The timestamp is read from a stored property at construction and rewritten by
 * OnChanged, so a cache created later on the same connection starts from the newest value.
 */
using System;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.Repository;

namespace IxbeDor.Insight.InsightDataBaseManager
{
    public class InsightServiceCache : IDisposable
    {
        private const string LastChangeTime_Key = "LastChangeTime";

        /// <summary>
        /// Id of the built-in system user (the administrator the service itself acts as); licence
        /// user counts leave it out.
        /// </summary>
        public const string SystemUserId = "{0707A12A-F458-4d9a-B006-2DF98FC0B246}";

        public InsightServiceCache(IDocumentStorage storage)
        {
            Storage = storage;
            // Audit recording is switched off on a direct storage handed to this cache.
            if (Storage is DirectDocumentStorage)
            {
                ((DirectDocumentStorage) Storage).UseAudit = false;
            }

            CacheLock = new ReaderWriterLockSlim();
            AlertMessagesLock = new ReaderWriterLockSlim();
            LastChangeTime = PropertyManager.GetDateTimeProperty(LastChangeTime_Key, storage.ConnectionInformation);
        }

        public IDocumentStorage Storage { get; private set; }
        public ReaderWriterLockSlim CacheLock { get; private set; }
        public ReaderWriterLockSlim AlertMessagesLock { get; private set; }
        public ConnectionInformation ConnectionInformation
        {
            get { return Storage.ConnectionInformation; }
        }

        public DateTime LastChangeTime { get; private set; }

        public void OnChanged()
        {
            // Runs under CacheLock's write lock, so readers holding its read lock never see the
            // stored and in-memory times mid-update; the time is local time.
            using (CacheLock.LockWrite())
            {
                var now = DateTime.Now;
                PropertyManager.SetDateTimeProperty(LastChangeTime_Key, now, Storage.ConnectionInformation);
                LastChangeTime = now;
            }
        }

        /// <summary>
        /// Only the two locks are released; the storage is left to its owner.
        /// </summary>
        public void Dispose()
        {
            CacheLock.Dispose();
            AlertMessagesLock.Dispose();
        }
    }
}
