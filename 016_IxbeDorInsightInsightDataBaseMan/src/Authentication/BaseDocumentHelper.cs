/*
 * Generic storage access for InsightObject documents of type T, shared by the document helpers
 * below. Reads go through cache.Storage under the cache read lock and writes under the write lock.
 * GetAll and FilterDocuments pass results through the overridable CheckDocument. Save first runs
 * the overridable ProcessBeforeSaveDocument with the stored copy, then writes. A LogSettingsInfo
 * object is not stored as a document; it becomes the LogLevel entry of the shared settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class BaseDocumentHelper<T> : LockInsightObjectHelper<T> where T : InsightObject
    {
        public override List<T> ReadAllDocuments(InsightServiceCache cache)
        {
            return ReadAll(cache, GetCategory());
        }

        public override List<T> GetAll(User user, InsightServiceCache cache)
        {
            IEnumerable<T> objects;
            using (cache.CacheLock.LockRead())
            {
                objects = cache.Storage.GetAllDocuments<T>();
            }
            return GetFilteredObjects(user, objects);
        }

        public override T GetById(User user, InsightServiceCache cache, Guid id)
        {
            using (cache.CacheLock.LockRead())
            {
                return GetByIdWithoutLock(cache, id);
            }
        }

        /// <summary>
        /// For callers that already hold a cache lock, such as a delete that must read and remove
        /// under one write lock. The bool from TryLoadDocument is ignored, so the result is
        /// whatever it leaves in the out value.
        /// </summary>
        protected static T GetByIdWithoutLock(InsightServiceCache cache, Guid id)
        {
            T document;
            cache.Storage.TryLoadDocument(id, out document);
            return document;
        }

        public override void Save(User user, InsightServiceCache cache, T obj)
        {
            using (cache.CacheLock.LockWrite())
            {
                // The stored copy is looked up by both Id and Name and passed as originalDocument,
                // or null if none is found, so overrides can keep fields from it.
                ProcessBeforeSaveDocument(obj, cache.Storage.TryLoadDocument(obj.Id, obj.Name, out T document) ? document : null, user);
                LogSettingsInfo logSettingsInfo = obj as LogSettingsInfo;
                if (logSettingsInfo != null)
                {
                    InsightObjectsSettings settings = GetSettings(cache);
                    settings.SetValue("LogLevel", ((int)logSettingsInfo.LogLevel).ToString());
                    SaveSettings(settings, cache, user);
                }
                else
                {
                    cache.Storage.SaveDocument(obj, user);
                }
            }          
        }

        /// <summary>
        /// Keeps the owner of an existing document and makes the saving user the owner of a new
        /// one, so resaving cannot change OwnerId.
        /// </summary>
        protected virtual void ProcessBeforeSaveDocument(T document, T originalDocument, User user)
        {
            if (originalDocument != null)
            {
                document.OwnerId = originalDocument.OwnerId;
                document.OwnerName = originalDocument.OwnerName;
                return;
            }

            document.OwnerId = user.ID;
            document.OwnerName = user.Name;
        }

        public override void Delete(User user, InsightServiceCache cache, Guid id)
        {
            using (cache.CacheLock.LockWrite())
            {
                cache.Storage.Delete(id, user);
            }
        }

        internal override IEnumerable<T> FilterDocuments(User user, IEnumerable<T> documents)
        {
            return GetFilteredObjects(user, documents);
        }

        private List<T> GetFilteredObjects(User user, IEnumerable<T> objects)
        {
            return objects.Where(o => CheckDocument(user, o)).ToList();
        }

        /// <summary>
        /// Per-user visibility rule; the base lets every document through.
        /// </summary>
        protected virtual bool CheckDocument(User user, T obj)
        {
            return true;
        }

        private static List<T> ReadAll(InsightServiceCache cache, string category)
        {
            var objects = new List<T>();
            // There are two levels of handling. A bad container is logged and skipped. A failure
            // while listing containers is logged and returns whatever was read so far, possibly an
            // empty list; nothing is thrown.
            try
            {
                foreach (var container in cache.Storage.GetContainers(new[] { category }))
                {
                    try
                    {
                        using (var stream = new MemoryStream(container.Data))
                        {
                            var serializer = new XmlSerializer(typeof(T));
                            objects.Add((T)serializer.Deserialize(stream));
                        }
                    }
                    catch (Exception ex)
                    {
                        Session.Logger.WarnFormat("Couldn't read {0} {1}. Reason: {2}", category, container.Name, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Session.Logger.WarnFormat("Couldn't read documents {0}. Reason: {1}", category, ex);
            }
            return objects;
        }
    }
}
