using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// DocumentStorage
    /// </summary>
    public interface IDocumentStorage : IDisposable, IReadDocumentStorage
    {
        /// <summary>
        /// Gets the connection information.
        /// </summary>
        /// <value>The connection information.</value>
        ConnectionInformation ConnectionInformation { get; }

        /// <summary>
        /// The project whose documents the storage holds.
        /// </summary>
        ProjectDefinition Project { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is a direct storage.
        /// </summary>
        bool IsDirectStorage { get; }

        /// <summary>
        /// Whether other service instances share the database (high availability): documents
        /// are then not kept in the cache.
        /// </summary>
        bool LoadBalancingEnabled { get; set; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <returns></returns>
        string GetVersion();

        /// <summary>
        /// Whether the storage reads past its document cache.
        /// </summary>
        bool GetDoNotUseCache();

        void SetDoNotUseCache(bool value);

        /// <summary>
        /// References from the storage's documents to documents it lacks.
        /// </summary>
        List<DocumentModels.BrokenLink> GetBrokenReferences();

        /// <summary>
        /// Gets or creates the document.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T LoadOrCreateDocument<T>() where T : IIdentifiable;

        /// <summary>
        /// Loads or create document by category
        /// </summary>
        /// <param name="category">Document category</param>
        /// <returns>Exist or new document</returns>
        IIdentifiable LoadOrCreateDocument(String category);

        /// <summary>
        /// Loads the document.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        T LoadDocument<T>(Guid id) where T : IDocumentMarker;

        /// <summary>
        /// Loads the document if name is provided will also validate name.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        T LoadDocument<T>(Guid id, string name) where T : IDocumentMarker;

        /// <summary>
        /// Loads the document.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="documentName">Name of the document.</param>
        /// <param name="category"></param>
        /// <returns></returns>
        IIdentifiable LoadDocument(Guid documentId, String documentName, params string[] category);

        /// <summary>
        /// Loads the document by document reference
        /// </summary>
        /// <param name="documentReference">The document reference.</param>
        /// <returns></returns>
        IIdentifiable LoadDocument([NotNull] IDocumentReference documentReference);

        /// <summary>
        /// Loads the document.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="documentReference">The document reference.</param>
        /// <returns></returns>
        T LoadDocument<T>([NotNull] DocumentReference<T> documentReference) where T : IIdentifiable;

        /// <summary>
        /// Gets all documents.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T[] GetAllDocuments<T>() where T : IDocumentMarker;

        /// <summary>
        /// Gets all documents.
        /// </summary>
        /// <param name="documentCategory">The container category.</param>
        /// <returns></returns>
        IIdentifiable[] GetAllDocuments(params string[] documentCategory);

        /// <summary>
        /// Returns true if document is cointained in repository
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <Patam name="id">The id.</Patam>
        /// <PatamName="document">The document.</PatamName>
        /// <returns></returns>
        bool TryLoadDocument<T>(Guid id, out T document) where T : IDocumentMarker;

        /// <summary>
        /// Returns true if document is cointained in repository see DocumentReference
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <PatamName="id">The id.</PatamName>
        /// <PatamName="document">The document.</PatamName>
        /// <returns></returns>
        bool TryLoadDocument<T>(Guid id,String name, out T document) where T : IDocumentMarker;

        /// <summary>
        /// Returns true if document is cointained in repository by guid and name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <PatamName="name">The name.</PatamName>
        /// <PatamName="id">The id.</PatamName>
        /// <returns></returns>
        bool TryLoadDocument(Guid documentId, string documentName, out IIdentifiable document, params string[] documentCategory);

        /// <summary>
        /// Returns true if document is cointained in repository by reference
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <PatamName="document">The document.</PatamName>
        /// <PatamName="documentReference">The document reference.</PatamName>
        /// <returns></returns>
        bool TryLoadDocument<T>(DocumentReference<T> documentReference, out T document) where T : IIdentifiable;


        /// <summary>
        /// Loads only descriptors for documents of type T, without the document bodies, so listings
        /// stay cheap compared with GetAllDocuments.
        /// </summary>
        DocumentDescriptor[] LoadDescriptors<T>() where T : IDocumentMarker;
        /// <summary>
        /// Category-based overload of LoadDescriptors; the params array allows several categories
        /// to be queried in one call.
        /// </summary>
        DocumentDescriptor[] LoadDescriptors(params string[] categories);

        /// <summary>
        /// Gets all documents as documentdescribtors
        /// </summary>
        DocumentDescriptor[] GetDocuments();

        /// <summary>
        /// Gets Descriptor by id
        /// </summary>
        /// <param name="id"></param>
        DocumentDescriptor GetDescriptor(Guid id);

        /// <summary>
        /// Try get Descriptor by id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="descriptor"></param>
        /// <param name="name"></param>
        bool TryGetDescriptor(Guid id, out DocumentDescriptor descriptor, string name = null);

        /// <summary>
        /// Gets all document attributes.
        /// </summary>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="category"></param>
        /// <returns></returns>
        List<DocumentAttribute> GetDocumentAttributes(string attributeName, string category = null);

        /// <summary>
        /// Saves the attributes for document container
        /// </summary>
        /// <param name="container">The container.</param>
        void SaveAttributes(DocumentDescriptor container);

        /// <summary>
        /// Saves the document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="user"> </param>
        void SaveDocument(IIdentifiable document, User user);

        /// <summary>
        /// Saves the document.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="user"> </param>
        void SaveDocument(DocumentDescriptor container, User user);

        /// <summary>
        /// Internal method to save data to the database.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="user"> </param>
        void SaveDocument(DocumentContainer container, User user);

        /// <summary>
        /// Documents the description.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        string GetDocumentDescription(Guid id);

        /// <summary>
        /// Sets the document description.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="description">The description.</param>
        void SetDocumentDescription(Guid id, string description);

        /// <summary>
        /// Deletes document from the current DBName and erases record from Registry
        /// </summary>
        /// <param name="id"></param>
        /// <param name="user"></param>
        IEnumerable<DocumentDescriptor> Delete(Guid id, User user);

        /// <summary>
        /// Delete with the document's category known to the caller (null: looked up as Delete).
        /// </summary>
        IEnumerable<DocumentDescriptor> Delete(Guid id, User user, string category);

        /// <summary>
        /// Delete variant that returns nothing, unlike Delete, which reports the affected
        /// descriptors to the caller.
        /// </summary>
        void UnsafeDelete(Guid id, string category, User user);

        /// <summary>
        /// Gets last modified document version time stamp.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <param name="category">The category.</param>
        /// <returns></returns>
        DateTime GetLastModifiedTime(Guid guid, String category);

        /// <summary>
        /// Copies the document.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="originalDocument">The original document.</param>
        /// <returns></returns>
        T CopyDocument<T>(T originalDocument) where T : IIdentifiable;

        /// <summary>
        /// Sets the type of the data base.
        /// </summary>
        /// <param name="type">The type.</param>
        void SetDataBaseType(EStorageType type);

        /// <summary>
        /// Gets the type of the data base.
        /// </summary>
        /// <returns></returns>
        EStorageType GetDataBaseType();

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();


        /// <summary>
        /// Returns a reference describing where the document with this id and category is used; see
        /// FindDocumentPartUsage for a narrower search on one named part.
        /// </summary>
        DocumentReference FindUsages(Guid id, string category);

        /// <summary>
        /// Finds the part usages.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="category">The category.</param>
        /// <param name="documentPart">The document part.</param>
        /// <returns></returns>
        DocumentReference FindDocumentPartUsage(Guid documentId, string category, string documentPart);

        /// <summary>
        /// Determines wheather document with documen id already exists.
        /// </summary>
        /// <PatamName="id">Id of checking document.</PatamName>
        /// <returns>
        /// 	<c>true</c> if document is exists in the specified connection info; otherwise, <c>false</c>.
        /// </returns>
        bool IsDocumentExists(Guid id, params string[] category);

        /// <summary>
        /// Determines wheather document with documen id already exists.
        /// </summary>
        /// <PatamName="id">Id of checking document.</PatamName>
        /// <param name="name">The Name.</param>
        /// <returns>
        /// 	<c>true</c> if document is exists in the specified connection info; otherwise, <c>false</c>.
        /// </returns>
        bool IsDocumentExists(Guid id, string name, params string[] category);

        /// <summary>
        /// Returns descriptors of documents that hold a reference to the given id, which is the
        /// reverse direction of GetDocumentReferences.
        /// </summary>
        DocumentDescriptor[] GetDocumentsReferencedTo(Guid guid);

        /// <summary>
        /// Checks the cyclic relations.
        /// </summary>
        /// <param name="usedInDocumentId">The used in document id.</param>
        /// <param name="documentIds">The document ids.</param>
        Guid CheckCyclicRelations(Guid usedInDocumentId, params Guid[] documentIds);


        /// <summary>
        /// Lists the references held by the given container; the ELoadReferenceOptions value
        /// controls which references are included.
        /// </summary>
        IEnumerable<DocumentReference> GetDocumentReferences(DocumentDescriptor container, ELoadReferenceOptions dead);

        /// <summary>
        /// Returns raw repository containers instead of descriptors; params allows several
        /// categories, and the same call exists on ILowLevelRepository.
        /// </summary>
        List<DocumentContainer> GetContainers(params string[] category);

        /// <summary>
        /// Looks up descriptors by a name string, so callers should expect zero, one or several
        /// matches.
        /// </summary>
        IEnumerable<DocumentDescriptor> GetDocumentsByString(String name);

        /// <summary>
        /// Saves the documents in high load modex`s.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="user"> </param>
        void SaveDocuments(IEnumerable<IIdentifiable> list, User user);


        /// <summary>
        /// Changes a dimension id from currentId to newId inside the referenced document, performed
        /// as the given user; the outcome is returned as a ChangeDimensionIdResult.
        /// </summary>
        ChangeDimensionIdResult ChangeDimensionId(DocumentReferenceBase document, string currentId, string newId, User user);


        /// <summary>
        /// Drops cached documents so that later loads read from storage again; pairs with
        /// LoadAllDocumentIntoCache.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Finds documents that are more than 1 step lower in document link graph
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="category"></param>
        List<DocumentDescriptor> FindChildDocuments(Guid id, string name, String category);

        /// <summary>
        /// Generic form of FindChildDocuments in which the category comes from T instead of a
        /// string.
        /// </summary>
        List<DocumentDescriptor> FindChildDocuments<T>(Guid id, string name) where T : IIdentifiable;

        /// <summary>
        /// Validation run before SaveDocument; the CheckResponse tells the caller whether the
        /// document may be saved as it stands.
        /// </summary>
        CheckResponse CheckDocumentBeforeSave(IIdentifiable newDocument, CheckDocumentAdditionParameters cdap);

        /// <summary>
        /// Maps a string key to the last modification time of each document, letting callers
        /// compare timestamps without loading the documents.
        /// </summary>
        SerializableDictionary<String, DateTime> GetLastModificationTimeForDocuments();

        /// <summary>
        /// The newest modification time of the storage's documents (DateTime.MinValue when empty).
        /// </summary>
        DateTime LastChangedTime { get; }

        /// <summary>
        /// Fetches a single raw container by id and name; ILowLevelRepository has the same lookup
        /// with extra category filters.
        /// </summary>
        DocumentContainer GetContainerById(Guid id, string name);

        /// <summary>
        /// Gets the depended document.
        /// </summary>
        /// <param name="identifiable">The identifiable.</param>
        List<IIdentifiable> GetDependedDocument(IIdentifiable identifiable);


        /// <summary>
        /// Fills the cache with every document up front; ClearCache empties it again.
        /// </summary>
        void LoadAllDocumentIntoCache(bool save = false);

        /// <summary>
        /// Sets the default null version number.
        /// </summary>
        void ClearVersion();
    }
}
