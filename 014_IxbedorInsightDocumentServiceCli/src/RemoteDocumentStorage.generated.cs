/*
 * Implements the document storage interface on the client side by sending most operations to a
 * remote component data service. Each remote operation is a lambda passed to the inherited Do
 * helper. The lambda calls _componentDataService with the inherited _token as its first argument.
 * Generic overloads first resolve the categories for T through DocumentHandler access info, then
 * call a non-generic overload and convert the result back to T. A few values (project name,
 * storage type, load balancing flag, connection information) are kept only on this object, and
 * several members throw NotImplementedException or NotSupportedException without reaching the
 * service. Close, which Dispose also calls, logs out using the cached login parameters and the
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;

namespace Ixbedor.Insight.DocumentServiceClient
{
    public class RemoteDocumentStorage : ServiceClient, IDocumentStorage, IDisposable
    {
        /// <summary>
        /// The url goes to the ServiceClient base together with a fixed second argument of 0.
        /// Nothing else is set up here, so ProjectName and ConnectionInformation start unset.
        /// </summary>
        public RemoteDocumentStorage(string url) : base(url, 0)
        {
        }

        private string _projectName;
        public bool IsDirectStorage => false;
        public DateTime LastChangedTime => throw new NotImplementedException();
        private ConnectionInformation _info;
        public ConnectionInformation ConnectionInformation
        {
            // Reading this before anything has been assigned throws ApplicationException, so
            // client code must set it explicitly before any read.
            get => _info ?? throw new ApplicationException("Connection does not allow on the client side.");
            set => _info = value;
        }
        public string ProjectName { get => _projectName; set => _projectName = value; }
        public ProjectDefinition Project => throw new NotImplementedException();
        public string GetVersion(EDBType type)
        {

            return Do(() => _componentDataService.GetVersion(_token, type));
        }
        /// <summary>
        /// The version of the project repository (metadata) database.
        /// </summary>
        public string GetVersion() => GetVersion(EDBType.RepositoryDb);
        /// <summary>
        /// Backs SetDataBaseType and GetDataBaseType only; until it is set, GetDataBaseType returns
        /// the default EStorageType value.
        /// </summary>
        private EStorageType _storageType;
        /// <summary>
        /// Kept on the client, as the owner set it; the service is not told.
        /// </summary>
        public void SetDataBaseType(EStorageType type) => _storageType = type;
        public EStorageType GetDataBaseType() => _storageType;
        public void ClearVersion()
        {
            Do(() => _componentDataService.ClearVersion(_token));
        }
        /// <summary>
        /// Accepts the value and drops it. GetDoNotUseCache throws NotImplementedException, so the
        /// flag can't be read back either.
        /// </summary>
        public void SetDoNotUseCache(bool value)
        {
        }
        public bool GetDoNotUseCache() => throw new NotImplementedException();
        /// <summary>
        /// Kept on the client; the service decides its own caching.
        /// </summary>
        public bool LoadBalancingEnabled { get; set; }
        /// <summary>
        /// The save argument is not sent; the service call carries only the token.
        /// </summary>
        public void LoadAllDocumentIntoCache(bool save = false)
        {
            Do(() => _componentDataService.LoadAllDocumentIntoCache(_token));
        }
        /// <summary>
        /// Uses the single category from GetCategory. The direct cast throws InvalidCastException
        /// if the service returns something that is not a T.
        /// </summary>
        public T LoadOrCreateDocument<T>() where T : IIdentifiable
        {
            var category = DocumentHandler.GetAccessInfo<T>().GetCategory();
            return (T) LoadOrCreateDocument(category);
        }
        public IIdentifiable LoadOrCreateDocument(string category)
        {
            return Do(() => _componentDataService.LoadOrCreateDocuments(_token, category));
        }
        /// <summary>
        /// Passes every category from T's access info as the params array, then casts the result
        /// directly to T.
        /// </summary>
        public T LoadDocument<T>(Guid id, string name) where T : IDocumentMarker
        {
            var categories = DocumentHandler.GetAccessInfo<T>().GetCategories();
            return (T) LoadDocument(id, name, categories);
        }
        public T LoadDocument<T>(Guid id) where T : IDocumentMarker
        {
            // T can't be inferred from (id, ""), so this resolves to the non-generic overload.
            // That overload then gets an empty categories array, unlike LoadDocument<T>(id, name),
            // which sends T's categories.
            return (T) LoadDocument(id, "");
        }
        public IIdentifiable LoadDocument(Guid documentId, string documentName, params string[] categories)
        {
            return Do(() => _componentDataService.LoadDocumentNew(_token, documentId, documentName, categories));
        }
        public IIdentifiable LoadDocument(IDocumentReference documentReference)
        {
            if (documentReference == null)
            {
                throw new ArgumentNullException(nameof(documentReference));
            }

            // Falls back to the category registered for the reference's DocumentType when the
            // reference has none. For example, a reference whose Category is "" loads with the
            // access-info Category of its type, while a non-empty Category is used as is.
            var category = string.IsNullOrEmpty(documentReference.Category)
                ? DocumentHandler.GetAccessInfo(documentReference.DocumentType).Category
                : documentReference.Category;
            return LoadDocument(documentReference.Id, documentReference.Name, category);
        }
        public T LoadDocument<T>(DocumentReference<T> documentReference) where T : IIdentifiable
        {
            if (documentReference == null)
            {
                throw new ArgumentNullException(nameof(documentReference));
            }

            // The reference's own category is ignored here; the categories come from T's access
            // info, as in LoadDocument<T>(id, name).
            var categories = DocumentHandler.GetAccessInfo<T>().GetCategories();
            return (T) LoadDocument(documentReference.Id, documentReference.Name, categories);
        }
        public T[] GetAllDocuments<T>() where T : IDocumentMarker
        {
            var categories = DocumentHandler.GetAccessInfo(typeof(T))
                .GetCategories();
            // Cast<T> throws InvalidCastException on the first element that is not a T, and
            // ToArray forces the whole sequence at once.
            return GetAllDocuments(categories).Cast<T>().ToArray();
        }
        public IIdentifiable[] GetAllDocuments(string[] documentCategory)
        {
            return Do(() => _componentDataService.LoadDocumentsByCategory(_token, documentCategory));
        }
        public DocumentContainer GetContainerById(Guid id, string name)
        {
            return Do(() => _componentDataService.GetContainerById(_token, id, name));
        }
        public bool TryLoadDocument<T>(Guid id, out T document) where T : IDocumentMarker
        {
            var categories = DocumentHandler.GetAccessInfo(typeof(T)).GetCategories();
            // Sends an empty name. This returns false both when the service reports failure and
            // when the loaded object is not a T, and in either case leaves document at its
            // default.
            if (TryLoadDocument(id, "", out var ot, categories)
                && ot is T a)
            {
                document = a;
                return true;
            }

            document = default;
            return false;
        }
        public bool TryLoadDocument<T>(Guid id, string name, out T document) where T : IDocumentMarker
        {
            var categories = DocumentHandler.GetAccessInfo(typeof(T)).GetCategories();
            if (TryLoadDocument(id, name, out var ot, categories)
                            && ot is T a)
            {
                document = a;
                return true;
            }

            document = default;
            return false;
        }
        public bool TryLoadDocument(Guid documentId, string documentName, out IIdentifiable document,
            params string[] documentCategory)
        {
            // A lambda can't capture an out parameter, so the service writes into this local and
            // it is copied to document only after Do returns.
            DocumentBase doc = null;
            var result = Do(() => _componentDataService.TryLoadDocument(_token, documentId, documentName, documentCategory, out doc));
            document = doc;
            return result;
        }
        public bool TryLoadDocument(IDocumentReference documentReference, out IIdentifiable document)
        {
            // The reference's Category goes as a single-element array, without the type fallback
            // LoadDocument(IDocumentReference) applies. A null reference throws
            // NullReferenceException here, not ArgumentNullException.
            if (TryLoadDocument(documentReference.Id, documentReference.Name, out var identifiable,
                    documentReference.Category))
            {
                document = identifiable;
                return true;
            }

            document = null;
            return false;
        }
        public bool TryLoadDocument<T>(DocumentReference<T> documentReference, out T document) where T : IIdentifiable
        {
            var categories = DocumentHandler.GetAccessInfo(typeof(T)).GetCategories();
            // Uses T's categories rather than the reference's, and reports false if the loaded
            // object is not a T.
            if (TryLoadDocument(documentReference.Id, documentReference.Name, out var ot, categories) && ot is T a )
            {
                document = a;
                return true;
            }

            document = default;
            return false;
        }
        public DocumentDescriptor[] LoadDescriptors<T>() where T : IDocumentMarker
        {
            var category = DocumentHandler
                           .GetAccessInfo(typeof(T))
                           .GetCategories();
            // Sends all of T's categories to the plural descriptor query; the string[] overload
            // below makes the same call with the caller's array.
            return Do(() => _componentDataService.GetDescriptorsByCategoryies(_token, category));
        }
        public DocumentDescriptor[] LoadDescriptors(string[] categories)
        {
            return Do(() => _componentDataService.GetDescriptorsByCategoryies(_token, categories));
        }
        public DocumentDescriptor[] GetDocuments()
        {
            // Sends null as the category to the single-category descriptor query.
            return Do(() => _componentDataService.GetDescriptorsByCategory(_token, null));
        }
        public DocumentDescriptor GetDescriptor(Guid id)
        {
            return Do(() => _componentDataService.GetDescriptorById(_token, id));
        }
        public bool TryGetDescriptor(Guid id, out DocumentDescriptor descriptor)
        {
            DocumentDescriptor documentDescriptor = null;
            // The service's out value reaches descriptor through a captured local, for the same
            // lambda reason as TryLoadDocument.
            var result = Do(() => _componentDataService.TryGetDescriptor(_token, id, out documentDescriptor));
            descriptor = documentDescriptor;
            return result;
        }
        public bool TryGetDescriptor(Guid id, out DocumentDescriptor descriptor, string name)
        {
            DocumentDescriptor documentDescriptor = null;
            // Makes the same call as the two-argument overload; the name argument is not sent to
            // the service.
            var result = Do(() => _componentDataService.TryGetDescriptor(_token, id, out documentDescriptor));
            descriptor = documentDescriptor;
            return result;
        }
        public List<DocumentAttribute> GetDocumentAttributes(string attributeName, string category)
        {
            return Do(() => _componentDataService.GetDocumentAttributes(_token, attributeName, category));
        }
        /// <summary>
        /// The user argument is not forwarded; only the token and the descriptor reach the service.
        /// </summary>
        public void SaveDocument(DocumentDescriptor container, User user = null)
        {
            Do(() => _componentDataService.SaveDescriptor(_token, container));
        }
        public void SaveAttributes(DocumentDescriptor container)
        {
            Do(() => _componentDataService.SaveAttributes(_token, container));
        }
        public void SaveDocument(DocumentContainer container, User user = null)
        {
            Do(() => _componentDataService.SaveContainer(_token, container));
        }
        public IEnumerable<DocumentDescriptor> Delete(Guid id, User user = null, string category = null)
        {
            // Only the id is sent; user and category have no effect on the remote delete.
            return Do(() => _componentDataService.DeleteDocumentNew(_token, id));
        }
        /// <summary>
        /// Same as calling the three-argument Delete with a null category.
        /// </summary>
        public IEnumerable<DocumentDescriptor> Delete(Guid id, User user) => Delete(id, user, null);
        /// <summary>
        /// The single-id form throws NotSupportedException. The batch UnsafeDelete further down
        /// does forward to the service.
        /// </summary>
        public void UnsafeDelete(Guid id, string category, User user) =>
            throw new NotSupportedException("Unsafe deleting is not supported by remote storage");
        public DateTime GetLastModifiedTime(Guid guid, string category)
        {
            return Do(() => _componentDataService.GetLastModifiedTime(_token, guid, category));
        }
        /// <summary>
        /// Copies locally through CloneUtils.DeepClone with no service call, so the copy keeps the
        /// original's id.
        /// </summary>
        public T CopyDocument<T>(T originalDocument) where T : IIdentifiable => CloneUtils.DeepClone<T>(originalDocument);
        public void Dispose()
        {
            // Disposing logs out through Close, so a disposed instance has ended its session.
            Close();
        }
        public void Close()
        {
            // Uses _cashedLoginParameters and _token from the base class.
            Do(() => _componentDataService.Logout(_cashedLoginParameters, _token));
        }
        public DocumentReference FindUsages(Guid id, string category)
        {
            return Do(() => _componentDataService.FindUsages(_token, id, category));
        }

        public bool IsDocumentExists(Guid id, string name, params string[] category)
        {
            return Do(()=> _componentDataService.IsDocumentExists(_token, id, name, category));
        }

        public bool IsDocumentExists(Guid id, params string[] category)
        {
            // Sends a null name, unlike the overload above, which forwards the caller's name.
            return Do(() => _componentDataService.IsDocumentExists(_token, id, null, category));
        }

        public DocumentDescriptor[] GetDocumentsReferencedTo(Guid guid)
        {
            return Do(() => _componentDataService.GetDocumentsReferencedTo(_token, guid));
        }

        public IEnumerable<DocumentReference> GetDocumentReferences(DocumentDescriptor container, ELoadReferenceOptions dead)
        {
            return Do(() => _componentDataService.GetDocumentReferences(_token, container, dead));
        }
        public Guid CheckCyclicRelations(Guid usedInDocumentId, params Guid[] documentIds)
        {
            return Do(() => _componentDataService.CheckCyclicRelations(_token, usedInDocumentId, documentIds));
        }
        public List<DocumentContainer> GetContainers(params string[] category)
        {
            return Do(() => _componentDataService.GetContainers(_token, category));
        }
        public IEnumerable<DocumentDescriptor> GetDocumentsByString(string name)
        {
            return Do(() => _componentDataService.GetDocumentsByString(_token, name));
        }
        public void SaveDocuments(IEnumerable<IIdentifiable> list, User user = null)
        {
            Do(() => _componentDataService.SaveDocuments(_token, list));
        }
        public ChangeDimensionIdResult ChangeDimensionId(DocumentReferenceBase document, string currentId, string newId, User user = null)
        {
            return Do(() => _componentDataService.ChangeDimensionId(_token, document, currentId, newId));
        }
        public void ClearCache()
        {
             // Asks the service to clear its document cache; nothing is cached on this client
             // object.
             Do(() => _componentDataService.ClearDocumentCache(_token));
        }

        public void SaveDocument(IIdentifiable document, User user)
        {
            // The direct cast throws InvalidCastException for any IIdentifiable that is not a
            // DocumentBase, before the service is reached. The user argument is not sent.
            Do(() => _componentDataService.SaveDocumentNew(_token, (DocumentBase)document));
        }

        public List<DocumentDescriptor> FindChildDocuments(Guid id, string name, string category)
        {
            return Do(() => _componentDataService.FindChildDocuments(_token, id, name, category));
        }

        public List<DocumentDescriptor> FindChildDocuments<T>(Guid id, string name) where T : IIdentifiable
        {
            // Only the first of T's categories is used; if T had no categories, the index would
            // throw.
            var category = DocumentHandler.GetAccessInfo(typeof(T)).GetCategories()[0];
            return Do(() => _componentDataService.FindChildDocuments(_token, id, name, category));
        }

        public CheckResponse CheckDocumentBeforeSave(IIdentifiable newDocument, CheckDocumentAdditionParameters cdap) => Do(() => _componentDataService.CheckDocumentBeforeSave(_token, newDocument, cdap));

        public SerializableDictionary<string, DateTime> GetLastModificationTimeForDocuments()
        {
            return Do(() => _componentDataService.GetLastModificationTimeForDocuments(_token));
        }

        public List<IIdentifiable> GetDependedDocument(IIdentifiable identifiable)
        {
            return Do(() => _componentDataService.GetDependedDocument(_token, identifiable));
        }

        public MaxDbNameLength GetMaxDbNameLength() => Do(() => _componentDataService.GetMaxDbNameLength(_token));

        public string GetDocumentPath(Guid id) => Do(() => _componentDataService.GetDocumentPath(_token, id));

        public IIdentifiable[] GetAllDocuments(string category, string documentName)
        {
            return Do(() => _componentDataService.LoadDocumentsByName(_token, category, documentName));
        }

        public List<T> GetRelatedDocuments<T>(Guid baseDocumentId) where T: IIdentifiable
        {
            var category = DocumentHandler.GetAccessInfo(typeof(T)).GetCategory();
            // Uses T's single category. Cast<T> throws InvalidCastException when the service
            // returns an item that is not a T.
            return Do(() => _componentDataService.GetRelatedDocuments(_token, baseDocumentId, category)).Cast<T>().ToList();
        }
        public List<BrokenLink> GetBrokenReferences()
        {
            return Do(() => _componentDataService.GetBrokenReferences(_token));
        }
        public void UnsafeDelete(string documentCategory, Guid[] documentIds, User user)
        {
            // ToArray sends a new array rather than the caller's, and throws ArgumentNullException
            // if documentIds is null.
            Do(() => _componentDataService.UnsafeDelete(_token, documentCategory, documentIds.ToArray()));
        }

        /// <summary>
        /// This and the three members below throw NotSupportedException without contacting the
        /// service.
        /// </summary>
        public void CleanupReferences() => throw new NotSupportedException();

        public string GetDocumentDescription(Guid id) => throw new NotSupportedException();

        public void SetDocumentDescription(Guid id, string description) => throw new NotSupportedException();

        public DocumentReference FindDocumentPartUsage(Guid documentId, string category, string documentPart) => throw new NotSupportedException();
    }
}
