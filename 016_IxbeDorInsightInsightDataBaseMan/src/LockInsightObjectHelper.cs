/*
 * Generic base for the per-type object helpers. Typed virtual methods do the work, while the
 * IInsightObjectHelper and IDocumentFilter members cast between InsightObject and T and forward to
 * them. By default nothing is read, saved or deleted, so subclasses must supply GetAll and
 * override the rest. Lookups by id go through GetAll, so they see only what that user is allowed
 * to see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.InsightDataBaseManager
{
    public abstract class LockInsightObjectHelper<T> : IInsightObjectHelper, IDocumentFilter where T : InsightObject
    {
        private readonly string _category;

        /// <summary>
        /// The category comes from DocumentHandler's access info for T and is read once per helper
        /// instance.
        /// </summary>
        public LockInsightObjectHelper()
        {
            var info = DocumentHandler.GetAccessInfo(typeof(T));
            _category = info.Category;
        }

        #region IInsightObjectHelper Members

        public abstract List<T> GetAll(User user, InsightServiceCache cache);

        /// <summary>
        /// Keeps the documents the user may see, by the rules GetAll applies to what it reads;
        /// for documents the caller read from a storage itself.
        /// </summary>
        internal virtual IEnumerable<T> FilterDocuments(User user, IEnumerable<T> documents)
        {
            return documents;
        }

        /// <summary>
        /// Documents that are not a T are dropped before the typed filter runs.
        /// </summary>
        IEnumerable<InsightObject> IDocumentFilter.FilterDocuments(User user, IEnumerable<IIdentifiable> documents)
        {
            return FilterDocuments(user, documents.OfType<T>());
        }

        /// <summary>
        /// The default returns an empty list, so reading all documents for a type yields nothing
        /// unless a subclass overrides this.
        /// </summary>
        public virtual List<T> ReadAllDocuments(InsightServiceCache cache)
        {
            return new List<T>();
        }

        /// <summary>
        /// Does a linear scan over GetAll, so the user's visibility rules apply; returns null when
        /// the object is absent or hidden.
        /// </summary>
        public virtual T GetById(User user, InsightServiceCache cache, Guid id)
        {
            return GetAll(user, cache).FirstOrDefault(obj => obj.Id == id);
        }

        /// <summary>
        /// The default does nothing, so Save and Delete are silently ignored unless a subclass
        /// overrides them.
        /// </summary>
        public virtual void Save(User user, InsightServiceCache cache, T obj)
        {
        }

        public virtual void Delete(User user, InsightServiceCache cache, Guid id)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException if obj is not a T.
        /// </summary>
        public void FillReferences(User currentUser, InsightServiceCache cache, InsightObject obj, Dictionary<Guid, string> idsToName)
        {
            FillReferences(currentUser, cache, (T)obj, idsToName);
        }

        public Type ObjectType
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// Returns null, with no references filled, when the user cannot get the object.
        /// </summary>
        public InsightObject GetExportObject(User currentUser, InsightServiceCache cache, Guid id, Dictionary<Guid, string> idsToName)
        {
            var insightObject = GetById(currentUser, cache, id);
            if (insightObject != null)
            {
                FillReferences(currentUser, cache, insightObject, idsToName);
            }
            return insightObject;
        }

        public void UpdateReferences(User currentUser, InsightServiceCache cache, InsightObject obj, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds)
        {
            UpdateReferences(currentUser, cache, (T)obj, idsToName, importedObjectIds);
        }

        public virtual string GetCategory()
        {
            return _category;
        }

        #endregion

        protected static T GetById(IDictionary<Guid, T> dictionary, Guid id)
        {
            // Returns null when the id is missing from the dictionary.
            return dictionary.GetValueOrDefault(id, null);
        }

        List<InsightObject> IInsightObjectHelper.ReadAllDocuments(InsightServiceCache cache)
        {
            return ReadAllDocuments(cache).Cast<InsightObject>().ToList();
        }

        List<InsightObject> IInsightObjectHelper.GetAll(User user, InsightServiceCache cache)
        {
            return GetAll(user, cache).Cast<InsightObject>().ToList();
        }

        InsightObject IInsightObjectHelper.GetById(User user, InsightServiceCache cache, Guid id)
        {
            return GetById(user, cache, id);
        }

        public void Save(User user, InsightServiceCache cache, InsightObject obj)
        {
            Save(user, cache, (T)obj);
        }

        protected virtual void FillReferences(User user, InsightServiceCache cache, T obj, Dictionary<Guid, string> idsToName)
        {
        }

        /// <summary>
        /// By default only the object's own Id is remapped, with its Name used as the lookup name;
        /// the Id becomes Guid.Empty if nothing matches.
        /// </summary>
        protected virtual void UpdateReferences(User user, InsightServiceCache cache, T obj, Dictionary<Guid, string> idsToName, HashSet<Guid> importedObjectIds)
        {
            obj.Id = InsightObjectFactory.GetReferenceId<T>(user, cache, obj.Id, idsToName, importedObjectIds, obj.Name);
        }

        protected static InsightObjectsSettings GetSettings(InsightServiceCache cache)
        {
            // First throws InvalidOperationException when storage holds no InsightObjectsSettings
            // document; if several exist, the first one returned is used.
            return cache.Storage.GetAllDocuments<InsightObjectsSettings>().First();
        }

        protected static void SaveSettings(InsightObjectsSettings settings, InsightServiceCache cache, User user)
        {
            cache.Storage.SaveDocument(settings, user);
        }
    }
}
