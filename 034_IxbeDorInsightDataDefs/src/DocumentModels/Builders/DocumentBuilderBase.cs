/*
 * Adapts the untyped IDocumentBuilder calls to typed hooks for one document type T. Each public
 * entry point checks its arguments where it does so, casts the document with CheckDocumentType,
 * and hands the result to a protected Internal method that subclasses override. Most default hooks
 * do nothing or return empty results. Overloads that add a StorageContext or other parameters
 * forward to a simpler overload. The one-argument-short InternalGetReference and
 * InternalBeforeSave create a fresh StorageContext from the storage before forwarding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public abstract class DocumentBuilderBase<T> : IDocumentBuilder
        where T : class, IIdentifiable
    {
        /// <summary>
        /// A builder overrides this or the overload with a StorageContext; each one hands on to
        /// the other, so a builder must override at least one.
        /// </summary>
        protected virtual IEnumerable<DocumentReferenceInfo> InternalGetReference(T document,
            IDocumentStorage storage)
        {
            return InternalGetReference(document, storage, new StorageContext(storage));
        }

        protected virtual IEnumerable<DocumentReferenceInfo> InternalGetReference(T document,
            IDocumentStorage storage, StorageContext context)
        {
            // Drops the context and forwards to the overload without it.
            return InternalGetReference(document, storage);
        }

        #region IdocumentBuilder Members

        public IEnumerable<DocumentReferenceInfo> GetReference(IIdentifiable document, IDocumentStorage storage)
        {
            var typedDocument = CheckDocumentType(document);
            return InternalGetReference(typedDocument, storage);
        }

        public IEnumerable<DocumentReferenceInfo> GetReference(IIdentifiable document, IDocumentStorage storage, StorageContext context)
        {
            var typedDocument = CheckDocumentType(document);
            // A null context is replaced by a fresh one built from the storage, so overrides
            // always receive a context.
            return InternalGetReference(typedDocument, storage, context ?? new StorageContext(storage));
        }

        public virtual List<DocumentAttribute> GetAttributes(IIdentifiable document, IDocumentStorage storage)
        {
            // The storage argument is not used. Both GetAttributes overloads give the same result.
            return InternalGetAttributes(CheckDocumentType(document));
        }

        public virtual List<DocumentAttribute> GetAttributes(IIdentifiable document, LocaleCollection supportedLocales)
        {
            var typedDocument = CheckDocumentType(document);
            return InternalGetAttributes(typedDocument);
        }

        protected virtual List<DocumentAttribute> InternalGetAttributes(T typedDocument)
        {
            // Only a document implementing IDBName with a non-blank DBName gets a "TableName"
            // attribute. Every other document gets an empty list.
            var attributes = new List<DocumentAttribute>();
            if (typedDocument is IDBName)
            {
                var datasource = typedDocument as IDBName;
                if (!string.IsNullOrWhiteSpace(datasource.DBName))
                {
                    attributes.Add(new DocumentAttribute("TableName", datasource.DBName, null));
                }
            }
            return attributes;
        }

        public virtual void InsertOuterDocument([NotNull] List<IIdentifiable> documents, [NotNull] IIdentifiable currentDocument, [NotNull] IDocumentStorage storage)
        {
            if (documents == null)
            {
                throw new ArgumentNullException("documents");
            }
            if (currentDocument == null)
            {
                throw new ArgumentNullException("currentDocument");
            }
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }
            // Performs the same type check as CheckDocumentType, after the null checks.
            var typedDocument = currentDocument as T;
            if (typedDocument == null)
            {
                throw new RepositoryIOException("Document type is not supported by this builder. Document type:" + currentDocument.GetType().FullName + " need: " + typeof(T).FullName);
            }
            InternalInsertOuterDocument(documents, typedDocument, storage);
        }

        /// <summary>
        /// Does nothing by default, so the documents list is left unchanged.
        /// </summary>
        protected virtual void InternalInsertOuterDocument(List<IIdentifiable> documents, T currentDocument, IDocumentStorage storage)
        {
        }

        #endregion IdocumentBuilder Members

        /// <summary>
        /// Throws RepositoryIOException naming both the actual type and the expected type. Entry
        /// points that must reject null documents check for null before calling this.
        /// </summary>
        internal static T CheckDocumentType(IIdentifiable document)
        {
            var typedDocument = document as T;
            if (typedDocument == null)
            {
                throw new RepositoryIOException("Document type is not supported by this builder. Document type:" + document.GetType().FullName + " need: " + typeof(T).FullName);
            }
            return typedDocument;
        }

        public void ProcessAfterSave([NotNull] IIdentifiable document, [NotNull] IDocumentStorage storage, User user)
        {
            // The user is not checked and may reach the hook as null.
            if (document == null)
                throw new ArgumentNullException("document");
            if (storage == null)
                throw new ArgumentNullException("storage");
            var typedDocument = CheckDocumentType(document);
            InternalAfterSave(typedDocument, storage, user);
        }

        protected virtual void InternalAfterSave(T document, IDocumentStorage storage, User user)
        {
        }

        public virtual void ProcessBeforeSave(IIdentifiable document, IDocumentStorage storage, User user)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            if (storage == null)
                throw new ArgumentNullException("storage");
            var typedDocument = CheckDocumentType(document);
            // The default three-argument hook goes on to the overload with a fresh StorageContext.
            // Overrides of the three-argument hook that call base keep that second hook running.
            InternalBeforeSave(typedDocument, storage, user);
        }

        public void ChangeCopy(IIdentifiable document, IDocumentStorage storage, User user)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            if (storage == null)
                throw new ArgumentNullException("storage");
            var typedDocument = CheckDocumentType(document);
            InternalChangeCopy(typedDocument, storage, user);
        }

        public virtual void CopyData([NotNull] IIdentifiable originalDocument, [NotNull] IIdentifiable copyDocument, [NotNull] IDocumentStorage storage, [NotNull] ConnectionInformation publishDbConnection, User user)
        {
            if (originalDocument == null) throw new ArgumentNullException("originalDocument");
            if (copyDocument == null) throw new ArgumentNullException("copyDocument");
            if (storage == null) throw new ArgumentNullException("storage");
            if (publishDbConnection == null) throw new ArgumentNullException("publishDbConnection");
            // Both documents must be of type T, and the original is checked first.
            InternalCopyData(CheckDocumentType(originalDocument), CheckDocumentType(copyDocument), storage, publishDbConnection, user);           
        }

        protected virtual void InternalChangeCopy(T document, IDocumentStorage storage, User user)
        {
        }
        
        protected virtual void InternalCopyData(T originalDocument, T copyDocument, IDocumentStorage storage, ConnectionInformation publishDbConnection, User user)
        {
        }

        protected virtual void InternalBeforeSave(T document, IDocumentStorage storage, User user)
        {
            InternalBeforeSave(document, storage, user, new StorageContext(storage));
        }

        protected virtual void InternalBeforeSave(T document, IDocumentStorage storage, User user, StorageContext context)
        {
        }

        public virtual CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, LocaleCollection supportedLocales, IDocumentStorage collection, CheckDocumentAdditionParameters cdap)
        {
            // The default reports no updates. The other overloads end here unless overridden.
            return new CheckResponse();
        }

        public virtual CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, IDocumentStorage collection, CheckDocumentAdditionParameters cdap)
        {
            // Passes null for the supported locales.
            return CreateUpdates(newDocument, oldDocument, connection, null, collection, cdap);
        }

        public virtual CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, IDocumentStorage collection, StorageContext context)
        {
            // Ignores the given context and cdap and passes a new, empty parameter object.
            return CreateUpdates(newDocument, oldDocument, connection, null, collection, new CheckDocumentAdditionParameters());
        }

        public virtual List<IndexObject> GetIndex(DocumentBase document, Guid projectId, string projectName)
        {
            var typedDocument = CheckDocumentType(document);
            return InternalGetIndex(typedDocument, projectId, projectName);
        }

        protected virtual List<IndexObject> InternalGetIndex(T document, Guid projectId, string projectName)
        {
            // A set of search terms, so repeated strings collapse into one entry. For example, a
            // document named "Sales" with one item whose DisplayName is "North" and Id is "N"
            // yields three terms: Sales, North and N.
            var index = new HashSet<string>();
            Action<string> Push = s => { if (!index.Contains(s)) index.Add(s); };
            Push(document.Name);
            var holder = document as IDimensionItemsHolder;
            // Tests for IDBTable, which is a different interface from the IDBName check in
            // InternalGetAttributes.
            var dbName = document as IDBTable;
            if (dbName != null)
                Push(dbName.DBName);
            if (holder != null)
            {
                foreach (DimensionItem dimensionItem in holder.Items)
                {
                    Push(dimensionItem.DisplayName);

                    Push(dimensionItem.Id);

                    Push(dimensionItem.DisplayName);
                }
            }
            // Each term becomes one index entry, carrying the category of the document's runtime
            // type.
            return index.Select(s => new IndexObject(projectId, projectName, document.Id, document.Name, s, DocumentHandler.GetAccessInfo(document.GetType()).Category)).ToList();
        }

        public virtual void AfterDeserialize(IIdentifiable document, IDocumentStorage documentStorage)
        {
            InternalAfterDeserialize(CheckDocumentType(document), documentStorage);
        }

        public virtual void AfterDeserialize(IIdentifiable document, IDocumentStorage documentStorage, StorageContext context)
        {
            // Drops the context and goes through the type check in the overload without it.
            AfterDeserialize(document, documentStorage);
        }

        protected virtual void InternalAfterDeserialize(T document, IDocumentStorage documentStorage)
        {
        }

        /// <summary>
        /// Called before a document of this builder's type is deleted from the storage.
        /// </summary>
        public virtual void BeforeDelete(IDocumentStorage storage, Guid id, User user)
        {
        }

        /// <summary>
        /// Called after a document of this builder's type was deleted from the storage.
        /// </summary>
        public virtual void AfterDelete(IDocumentStorage storage, Guid id, User user)
        {
        }

        /// <summary>
        /// Id of the document this one belongs to (e.g. the process of a swimlane group); null
        /// when the document stands on its own.
        /// </summary>
        public virtual Guid? GetBaseDocumentId(IIdentifiable document)
        {
            // The default treats every document as standing on its own.
            return null;
        }

        public bool IsDocumentRelatedOn(IIdentifiable document, Guid baseDocumentId)
        {
            var typedDocument = document as T;
            // Unlike the other entry points, a document of another type returns false instead of
            // throwing.
            return typedDocument != null && InternalIsDocumentRelatedOn(typedDocument, baseDocumentId);
        }

        protected virtual bool InternalIsDocumentRelatedOn(T document, Guid baseDocumentId)
        {
            return false;
        }
    }
}
