using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Storage.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;

using log4net;

namespace WcfDataService.Code
{
    /// <summary>
    /// Implementation of IDocumentProvider which interacts with IDocumentStorage.
    /// </summary>
    public class StorageDocumentProvider : IDocumentProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(StorageDocumentProvider));

        private IDocumentStorage _storage;

        public StorageDocumentProvider(IDocumentStorage storage)
        {
            // The storage is required for every operation, so a missing one fails at construction
            // time rather than on the first call.
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }

            _storage = storage;
        }

        #region IDocumentProvider Members
        /// <summary>
        /// Deletes a document from the document provider.
        /// </summary>
        /// <param name="documentId">The ID of the document to delete.</param>
        /// <param name="user">The user attempting to delete the document.</param>
        public void DeleteDocument(ComponentToken token, Guid documentId, User user)
        {
            try
            {
                _storage.Delete(documentId, user, null);
            }
            catch (DocumentConstraintException ex)
            {
                // A deletion refused because other items still reference the document is turned
                // into a typed service fault. This lets the client read the referencing items
                // instead of a generic error. Any other exception from the delete is not caught
                // here.
                var detailDocInfo = new Ixbedor.Insight.DocumentServiceClient.DocumentDeletingFault();
                detailDocInfo.References = ex.ReferenceItems;

                throw new FaultException<Ixbedor.Insight.DocumentServiceClient.DocumentDeletingFault>(detailDocInfo, ex.Message);
            }
        }

        /// <summary>
        /// Gets a document descriptor from the document storage based on an id.
        /// </summary>
        /// <param name="documentId">The ID of the document to retrieve.</param>
        /// <returns></returns>
        public IxbeDor.Insight.Common.RepositoryInterfaces.DocumentDescriptor GetDescriptor(ComponentToken token, Guid documentId)
        {
            return _storage.GetDescriptor(documentId);
        }

        /// <summary>
        /// Loads all document descriptors stored in the provider.
        /// </summary>
        /// <param name="documentCategories">The document categories to load.</param>
        /// <param name="user">The user requesting the descriptors.</param>
        /// <returns>An array of all document descriptors available from the document provider.</returns>
        public DocumentDescriptor[] LoadAllDescriptors(ComponentToken token, string[] documentCategories, User user)
        {
            // The user is not passed to the storage, so the descriptors returned do not depend on
            // who asks.
            return _storage.LoadDescriptors(documentCategories).ToArray();
        }

        /// <summary>
        /// Loads a document with the specified ID and category from the document provider.
        /// </summary>
        /// <param name="documentId">The document ID to load.</param>
        /// <param name="documentName">The ducument name.</param>
        /// <param name="documentCategory">The categ´ory of the document to load from the provider.</param>
        /// <param name="user">The user requesting the document.</param>
        /// <returns></returns>
        public DocumentBase LoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory, User user)
        {
           // The cast throws if the stored item is not a DocumentBase.
           return (DocumentBase)_storage.LoadDocument(documentId, documentName, documentCategory);
        }

        /// <summary>
        /// Tries to load single document from storage by document id;
        /// returns true if document is found, else false
        /// </summary>
        /// <param name="documentId">Document's id</param>
        /// <param name="documentName">Document's name</param>
        /// <param name="documentCategory">Document's category</param>
        /// <param name="document">The loaded document, if found</param>
        /// <returns>True - document is found, else false</returns>
        public bool TryLoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory, out DocumentBase document)
        {
            IIdentifiable res;
            bool retValue = _storage.TryLoadDocument(documentId, documentName, out res, documentCategory);
            // If the storage returns an item that is not a DocumentBase, the out value is null
            // even when the returned flag is true.
            document = res as DocumentBase;
            return retValue;
        }

        public IIdentifiable LoadIdentifiable(ComponentToken token, Guid documentId, string documentName, User user)
        {
            // The category and user are not passed on, so any stored item with this id and name
            // can be returned.
            return _storage.LoadDocument(documentId, documentName);
        }

        public DocumentBase[] LoadDocumentsByCategory(ComponentToken token, string[] documentCategories, User currentUser)
        {
            // Every item in the result must be a DocumentBase, or the cast throws while the array
            // is being built.
            return _storage.GetAllDocuments(documentCategories).Cast<DocumentBase>().ToArray();
        }

        /// <summary>
        /// Renames an existing document.
        /// </summary>
        /// <param name="document">The document to rename with the new name already assigned.</param>
        /// <param name="currentUser">The user performging the rename operation.</param>
        public void RenameDocument(ComponentToken token, DocumentDescriptor document, User currentUser)
        {
            IIdentifiable originalDocument = _storage.LoadDocument(document.Id, document.Name).DeepClone();
            // The old name must be taken before the next line overwrites it, because the rename
            // handler needs both the old and the new name.
            string oldName = originalDocument.Name;
            originalDocument.Name = document.Name;
            // Archetype
#if DOCUMENT_RENAME_HOOK // no IDocumentBuilder has a rename hook
            DirectDocumentStorage.GetDocumentBuilder(DocumentHandler.GetAccessInfo(originalDocument.GetType())).ProcessAfterRename(originalDocument, oldName, _storage, currentUser);
#endif
            // The descriptor passed in is what gets saved, with its new name. The loaded object is
            // used only by the rename handler.
            _storage.SaveDocument(document, currentUser);
        }

        /// <summary>
        /// Saves a document to a provider.
        /// </summary>
        /// <param name="document">DocumentBase to save.</param>
        /// <param name="currentUser">User requesting the save.</param>
        public SaveDocumentResponce SaveDocument(ComponentToken token, IIdentifiable document, User currentUser, string tenantId = null)
        {
            // The last-modified time is read before the save, so the response carries the time the
            // stored document had before this save, not the time of this save.
            DateTime dateSaved = _storage.GetLastModifiedTime(document.Id, DocumentHandler.GetCategory(document));

            // The response always has an empty definition list, whatever the save did.
            _storage.SaveDocument(document, currentUser);
            return new SaveDocumentResponce(dateSaved, new List<BaseDefinition>());
        }
        #endregion
    }
}
