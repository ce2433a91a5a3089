/*
 * Declares the per-document hooks that storage code calls: reading references and attributes, work
 * around a save, copying, building index entries, work after deserialization, and work before and
 * after a delete. Several members come as overloads, where one variant takes a StorageContext or
 * the storage in place of locales or addition parameters, so an implementation has to supply every
 * variant.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Builders
{
    public interface IDocumentBuilder
    {
        /// <summary>
        /// The document is marked NotNull; references come back as a sequence, not a list.
        /// </summary>
        IEnumerable<DocumentReferenceInfo> GetReference([NotNull] IIdentifiable document, IDocumentStorage storage);

        List<DocumentAttribute> GetAttributes([NotNull] IIdentifiable document, LocaleCollection supportedLocales = null);

        /// <summary>
        /// All three arguments are marked NotNull; there is no return value, so any effect lands in
        /// the arguments or the storage.
        /// </summary>
        void InsertOuterDocument([NotNull] List<IIdentifiable> documents, [NotNull] IIdentifiable currentDocument, [NotNull] IDocumentStorage storage);

        /// <summary>
        /// Gets the acting user along with the document and the storage.
        /// </summary>
        void ProcessAfterSave(IIdentifiable document, IDocumentStorage storage, User user);

        void ProcessBeforeSave(IIdentifiable document, IDocumentStorage storage, User user);

        void ChangeCopy(IIdentifiable document, IDocumentStorage storage, User user);
        
        /// <summary>
        /// Receives the source and the copy, and a publish database connection besides the storage.
        /// </summary>
        void CopyData(IIdentifiable originalDocument, IIdentifiable copyDocument, IDocumentStorage storage,
         ConnectionInformation publishDbConnection, User user);
        
        /// <summary>
        /// Returns a CheckResponse; of the other two overloads, both drop the locales and one takes
        /// a StorageContext in place of the addition parameters.
        /// </summary>
        CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection, LocaleCollection supportedLocales,
            IDocumentStorage collection, CheckDocumentAdditionParameters cdap);

        /// <summary>
        /// Takes a DocumentBase rather than IIdentifiable, together with the project's id and name.
        /// </summary>
        List<IndexObject> GetIndex(DocumentBase document, System.Guid projectId, string projectName);

        void AfterDeserialize(IIdentifiable document, IDocumentStorage documentStorage);

        /// <summary>
        /// Same hook as the overload above, with a StorageContext added.
        /// </summary>
        void AfterDeserialize(IIdentifiable document, IDocumentStorage documentStorage, StorageContext context);

        IEnumerable<DocumentReferenceInfo> GetReference([NotNull] IIdentifiable document, IDocumentStorage storage, StorageContext context);

        List<DocumentAttribute> GetAttributes([NotNull] IIdentifiable document, IDocumentStorage storage);

        CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection,
            IDocumentStorage collection, CheckDocumentAdditionParameters cdap);

        CheckResponse CreateUpdates(IIdentifiable newDocument, IIdentifiable oldDocument, ConnectionInformation connection,
            IDocumentStorage collection, StorageContext context);

        /// <summary>
        /// Delete hooks get only the document id, not the document, along with the storage and the
        /// user.
        /// </summary>
        void BeforeDelete(IDocumentStorage storage, System.Guid id, User user);

        void AfterDelete(IDocumentStorage storage, System.Guid id, User user);

        /// <summary>
        /// The result is nullable, so an implementation can report with null that there is no base
        /// document.
        /// </summary>
        System.Guid? GetBaseDocumentId(IIdentifiable document);

        bool IsDocumentRelatedOn(IIdentifiable document, System.Guid baseDocumentId);
    }
}
