/*
 * Generic base for builders of InsightObject documents. The untyped IInsightObjectBuilder entry
 * points (FillReferences, UpdateReferences, AfterLoad) cast the object to TDoc and forward to
 * typed virtual overloads, which subclasses override to add or remap their own references. By
 * default no document references are reported, and UpdateReferences remaps only the object's own
 * Id. Static helpers load the shared settings document and clear role fields that point at a
 * deleted object.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Builders
{
    internal abstract class BaseInsightObjectBuilder<TDoc> : DocumentBuilderBase<TDoc>, IInsightObjectBuilder
        where TDoc : InsightObject
    {
        #region DocumentBuilder methods

        protected override IEnumerable<DocumentReferenceInfo> InternalGetReference(TDoc document, IDocumentStorage storage,
                                                                                   StorageContext context)
        {
            // Returns an empty array, so a builder reports no references unless it overrides this,
            // as the filter builder does.
            return new DocumentReferenceInfo[] {};
        }
        #endregion

        /// <summary>
        /// Walks every stored Role; for each one where get returns id, set writes Guid.Empty and
        /// the role is saved. If a save throws, only that role's in-memory field is restored to id
        /// before rethrowing, so roles saved earlier in the loop stay cleared and later ones are
        /// not visited.
        /// </summary>
        protected static void ProcessDeleteDependencies(IDocumentStorage storage, User user, Guid id, Func<Role, Guid> get,
                                                        Action<Role, Guid> set)
        {
            foreach (Role role in storage.GetAllDocuments<Role>())
            {
                if (get(role) != id)
                {
                    continue;
                }

                try
                {
                    set(role, Guid.Empty);
                    storage.SaveDocument(role, user);
                }
                catch (Exception)
                {
                    set(role, id);
                    throw;
                }
            }
        }
        #region Implementation of IInsightObjectBuilder
        public void FillReferences(InsightObject obj, ReferenceResolver referenceResolver)
        {
            // The cast throws InvalidCastException when obj is not a TDoc; the same holds for
            // UpdateReferences and AfterLoad.
            FillReferences((TDoc)obj, referenceResolver);
        }

        public void UpdateReferences(InsightObject obj, ReferenceResolver referenceResolver)
        {
            UpdateReferences((TDoc)obj, referenceResolver);
        }

        /// <summary>
        /// Adds nothing by default; overrides call it first and then register their own referenced
        /// ids.
        /// </summary>
        public virtual void FillReferences(TDoc obj, ReferenceResolver referenceResolver)
        {
        }

        public void AfterLoad(IDocumentStorage storage, InsightObject obj, InsightObjectsSettings settings)
        {
            InternalAfterLoad(storage, (TDoc)obj, settings);
        }

        /// <summary>
        /// Reads what the object keeps in the object settings; the base reads nothing.
        /// </summary>
        public virtual void InternalAfterLoad(IDocumentStorage storage, TDoc document, InsightObjectsSettings settings)
        {
        }

        public virtual void UpdateReferences(TDoc obj, ReferenceResolver referenceResolver)
        {
            if (referenceResolver == null)
            {
                throw new ArgumentNullException("referenceResolver");
            }

            // The resolver maps the old id, together with the object's name, to the id this object
            // should have in the target storage.
            obj.Id = referenceResolver.GetReferenceId<TDoc>(obj.Id, obj.Name);
        }
        #endregion
        #region Easy documents loader methods

        /// <summary>
        /// The stored object settings (one document for all objects).
        /// </summary>
        protected static InsightObjectsSettings GetSettings(IDocumentStorage storage)
        {
            // Loads the single settings document, creating it when none is stored.
            return storage.LoadOrCreateDocument<InsightObjectsSettings>();
        }

        protected static void SaveSettings(InsightObjectsSettings settings, IDocumentStorage storage, User user)
        {
            storage.SaveDocument(settings, user);
        }

        protected static T TryLoadDocument<T>(IDocumentStorage cache, Guid id) where T : InsightObject
        {
            T result;
            // Returns null when no document with this id exists, instead of throwing.
            return !cache.TryLoadDocument(id, out result) ? null : result;
        }
        #endregion
    }
}
