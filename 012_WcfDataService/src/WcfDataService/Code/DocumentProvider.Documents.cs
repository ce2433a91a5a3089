/*
 * Exposes the project's documents to the service by resolving the repository from the token for
 * each call and handing writes the token's user. Deletes and most saves (documents, renames,
 * copies, full re-saves, table updates) raise a change notification through OnDocumentChanged once
 * the repository call returns. That notification carries an operation kind and either the
 * documents (updates, creates) or descriptors (deletes). Container saves, attribute and
 * description writes, and dimension id changes send no notification. UpdateTablesAndSave runs
 * table changes and the document save in one data-database transaction and notifies only after
 * commit. Database property and version checks sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DBCore;

namespace WcfDataService.Code
{
    /// <summary>
    /// Documents of the token's project: each call goes to the project's repository, under the
    /// session's user where the repository asks for one; saves and deletes tell the service.
    /// </summary>
    public partial class DocumentProvider
    {
        /// <summary>
        /// The call goes through dynamic, so the method on _provider is bound at run time; a
        /// provider without a matching OnDocumentChanged fails only when this line runs. Callers
        /// pass documents for updates and creates and descriptors for deletes, leaving the other
        /// argument null.
        /// </summary>
        private void OnDocumentChanged(ComponentToken token, EOperationType operation, IEnumerable<IIdentifiable> documents, IEnumerable<DocumentDescriptor> descriptors)
        {
            ((dynamic)_provider).OnDocumentChanged(token, new DocumentChangedArgs(operation, documents, descriptors));
        }

        /// <summary>
        /// The publish (data) database of the project.
        /// </summary>
        public ConnectionInformation GetPublishDbConnection(ComponentToken token)
        {
            // The publish database is the project's data connection; no separate connection is
            // looked up.
            return GetDataConnection(token);
        }

        /// <summary>
        /// fireEvent false lets a caller save silently, e.g. when it notifies for a batch itself.
        /// </summary>
        public void SaveDocument(ComponentToken token, IIdentifiable document, bool fireEvent = true)
        {
            GetRepository(token).SaveDocument(document, GetUser(token));
            // The notification follows the repository save, so a save that throws sends no event.
            if (fireEvent)
            {
                OnDocumentChanged(token, EOperationType.Update, new[] { document }, null);
            }
        }

        /// <summary>
        /// Unlike the document overload, a container save raises no change notification.
        /// </summary>
        public void SaveDocument(ComponentToken token, DocumentContainer container)
        {
            GetRepository(token).SaveDocument(container, GetUser(token));
        }

        public void SaveDocuments(ComponentToken token, IEnumerable<IIdentifiable> documents)
        {
            // Materialising once means the repository and the notification see the same list, and
            // a lazy sequence is not evaluated twice.
            var savedDocuments = documents.ToList();
            GetRepository(token).SaveDocuments(savedDocuments, GetUser(token));
            OnDocumentChanged(token, EOperationType.Update, savedDocuments, null);
        }

        /// <summary>
        /// Attributes are written without a change notification.
        /// </summary>
        public void SaveAttributes(ComponentToken token, DocumentDescriptor container)
        {
            GetRepository(token).SaveAttributes(container);
        }

        /// <summary>
        /// Deletes the document and what goes with it. With checkReferences a document other
        /// documents still use is not deleted: a DocumentDeletingFault lists the references.
        /// </summary>
        public IEnumerable<DocumentDescriptor> DeleteDocument(ComponentToken token, Guid documentId, bool checkReferences = false)
        {
            var repository = GetRepository(token);
            // When the descriptor cannot be found, or FindUsages returns null or no references,
            // the check lets the delete go ahead.
            if (checkReferences)
            {
                DocumentDescriptor descriptor;
                if (repository.TryGetDescriptor(documentId, out descriptor))
                {
                    var usages = repository.FindUsages(documentId, descriptor.Category);
                    if (usages != null && usages.References.Count > 0)
                    {
                        // The fault is thrown before Delete runs, so nothing is removed when
                        // references exist.
                        throw new FaultException<DocumentDeletingFault>(
                            new DocumentDeletingFault { References = usages.References.ToArray() },
                            String.Format("Document {0} is used by other documents.", documentId));
                    }
                }
            }
            // The repository's answer is the set of deleted descriptors; one list serves both the
            // notification and the caller.
            var deleted = repository.Delete(documentId, GetUser(token)).ToList();
            OnDocumentChanged(token, EOperationType.Delete, null, deleted);
            return deleted;
        }

        /// <summary>
        /// Deletes the documents of the category without looking at references.
        /// </summary>
        public void UnsafeDelete(ComponentToken token, string documentCategory, Guid[] documentIds)
        {
            var repository = GetRepository(token);
            var user = GetUser(token);
            // Deletes go one by one; if one throws, those before it stay deleted and no
            // notification is sent.
            foreach (var id in documentIds)
            {
                repository.UnsafeDelete(id, documentCategory, user);
            }
            // The descriptors are rebuilt from the ids and the category alone, without names. An
            // empty id array still sends a DeleteMany with an empty list.
            OnDocumentChanged(token, EOperationType.DeleteMany, null,
                documentIds.Select(id => new DocumentDescriptor { Id = id, Category = documentCategory }).ToList());
        }

        public string GetDocumentDescription(ComponentToken token, Guid id)
        {
            return GetRepository(token).GetDocumentDescription(id);
        }

        public void SetDocumentDescription(ComponentToken token, Guid id, string description)
        {
            GetRepository(token).SetDocumentDescription(id, description);
        }

        public DateTime GetLastModifiedTime(ComponentToken token, Guid guid, string category)
        {
            return GetRepository(token).GetLastModifiedTime(guid, category);
        }

        public DocumentReference FindUsages(ComponentToken token, Guid id, string category)
        {
            return GetRepository(token).FindUsages(id, category);
        }

        public DocumentReference FindDocumentPartUsage(ComponentToken token, Guid documentId, string category, string documentPart)
        {
            return GetRepository(token).FindDocumentPartUsage(documentId, category, documentPart);
        }

        public DocumentDescriptor[] GetDocumentsReferencedTo(ComponentToken token, Guid guid)
        {
            return GetRepository(token).GetDocumentsReferencedTo(guid);
        }

        public IEnumerable<DocumentReference> GetDocumentReferences(ComponentToken token, DocumentDescriptor container, ELoadReferenceOptions dead)
        {
            return GetRepository(token).GetDocumentReferences(container, dead);
        }

        public Guid CheckCyclicRelations(ComponentToken token, Guid usedInDocumentId, Guid[] documentIds)
        {
            return GetRepository(token).CheckCyclicRelations(usedInDocumentId, documentIds);
        }

        public List<DocumentContainer> GetContainers(ComponentToken token, params string[] category)
        {
            return GetRepository(token).GetContainers(category);
        }

        public DocumentDescriptor GetContainerById(ComponentToken token, Guid id)
        {
            return GetRepository(token).GetContainerById(id, null).Descriptor;
        }

        public IEnumerable<DocumentDescriptor> GetDocumentsByString(ComponentToken token, string name)
        {
            return GetRepository(token).GetDocumentsByString(name);
        }

        public List<DocumentDescriptor> FindChildDocuments(ComponentToken token, Guid id, string name, string category)
        {
            return GetRepository(token).FindChildDocuments(id, name, category);
        }

        public List<DocumentAttribute> GetDocumentAttributes(ComponentToken token, string attributeName, string category)
        {
            return GetRepository(token).GetDocumentAttributes(attributeName, category);
        }

        public bool IsDocumentExists(ComponentToken token, Guid id, string name, params string[] category)
        {
            return GetRepository(token).IsDocumentExists(id, name, category);
        }

        public bool TryGetDescriptor(ComponentToken token, Guid id, out DocumentDescriptor descriptor)
        {
            return GetRepository(token).TryGetDescriptor(id, out descriptor);
        }

        public DocumentDescriptor[] LoadAllDescriptors(ComponentToken token, params string[] categories)
        {
            return GetRepository(token).LoadDescriptors(categories);
        }

        public DocumentBase[] LoadDocumentsByCategory(ComponentToken token, params string[] categories)
        {
            // Every document of the categories must be a DocumentBase, or Cast throws while the
            // array is built.
            return GetRepository(token).GetAllDocuments(categories).Cast<DocumentBase>().ToArray();
        }

        public DocumentBase LoadOrCreateDocument(ComponentToken token, string category)
        {
            return (DocumentBase)GetRepository(token).LoadOrCreateDocument(category);
        }

        public ChangeDimensionIdResult ChangeDimensionId(ComponentToken token, DocumentReferenceBase document, string currentId, string newId)
        {
            return GetRepository(token).ChangeDimensionId(document, currentId, newId, GetUser(token));
        }

        public CheckResponse CheckDocumentBeforeSave(ComponentToken token, IIdentifiable newDocument, CheckDocumentAdditionParameters cdap)
        {
            return GetRepository(token).CheckDocumentBeforeSave(newDocument, cdap);
        }

        /// <summary>
        /// Documents of the category with the given name.
        /// </summary>
        public IIdentifiable[] LoadDocumentsByName(ComponentToken token, string category, string documentName)
        {
            // All documents of the category are loaded and then filtered by an exact,
            // case-sensitive name comparison; no match gives an empty array.
            return GetRepository(token).GetAllDocuments(category).Where(document => document.Name == documentName).ToArray();
        }

        /// <summary>
        /// Changes the data database tables as the updates say and saves the document, in one
        /// transaction of the data database; the answer carries the document's new change time.
        /// </summary>
        public SaveDocumentResponce UpdateTablesAndSave(ComponentToken token, List<TableUpdater> updates, IIdentifiable document, bool fireEvent = true)
        {
            var repository = GetRepository(token);
            var user = GetUser(token);
            var dataConnection = GetDataConnection(token);
            // Disposing the connection at the end of the using block closes it on both the success
            // and the failure path.
            using (IDbConnection connection = IxbeDor.Insight.DataBaseManager.ConnectionManager.GetDBConnection(dataConnection))
            {
                IxbeDor.Insight.DataBaseManager.ConnectionManager.OpenConnection(connection, dataConnection);
                // The transaction is passed to TableUpdaterUtil, so the table changes and the
                // document save commit or roll back together.
                IDbTransaction transaction = connection.BeginTransaction();
                try
                {
                    TableUpdaterUtil.UpdateTablesAndSave(repository, document, updates, dataConnection, transaction, user);
                    transaction.Commit();
                }
                catch
                {
                    // Any failure undoes the table updates and the save, and the original
                    // exception is rethrown.
                    transaction.Rollback();
                    throw;
                }
            }
            // The notification is sent only after commit and outside the using block, so listeners
            // see committed data.
            if (fireEvent)
            {
                OnDocumentChanged(token, EOperationType.Update, new[] { document }, null);
            }
            DocumentDescriptor descriptor;
            var changed = new List<BaseDefinition>();
            // Only a document that is a BaseDefinition is reported as changed; any other document
            // yields an empty list.
            if (document is BaseDefinition definition)
            {
                changed.Add(definition);
            }
            // The change time comes from the stored descriptor; if none is found, the service's
            // local current time is answered instead.
            return new SaveDocumentResponce(
                repository.TryGetDescriptor(document.Id, out descriptor) ? descriptor.LastChangedTime : DateTime.Now, changed);
        }

        /// <summary>
        /// A property of the project's meta database (metaDb) or of its data database.
        /// </summary>
        public string GetProperty(ComponentToken token, string propertyName, bool metaDb)
        {
            var project = GetProject(token);
            // metaDb true reads from the meta database, false from the data database.
            return GetProperty(token, propertyName, metaDb ? project.MetaConnection : project.DataConnection);
        }

        public string GetProperty(ComponentToken token, string propertyName, ConnectionInformation connectionInfo)
        {
            return IxbeDor.Insight.DataBaseManager.PropertyManager.GetProperty(propertyName, connectionInfo);
        }

        public void SetProperty(ComponentToken token, string propertyName, string value, ConnectionInformation connectionInfo)
        {
            IxbeDor.Insight.DataBaseManager.PropertyManager.SetProperty(propertyName, value, connectionInfo);
        }

        /// <summary>
        /// Whether the project's meta database and (when it has one) its data database are of the
        /// versions this service expects.
        /// </summary>
        public bool CheckDatabaseVersion(ComponentToken token)
        {
            var holder = GetHolder(token);
            // A meta database of an unexpected version fails the check before the data database is
            // looked at.
            if (!IxbeDor.Insight.DataBaseManager.DBVersion.TestVersion(EDBType.RepositoryDb, holder.GetMetaVersion()))
            {
                return false;
            }
            var dataVersion = holder.GetDataVersion();
            // A null data version counts as a project without a data database and passes.
            return dataVersion == null || IxbeDor.Insight.DataBaseManager.DBVersion.TestVersion(EDBType.DeployDb, dataVersion);
        }

        /// <summary>
        /// Gives the document the descriptor's name.
        /// </summary>
        public void RenameDocument(ComponentToken token, DocumentDescriptor descriptor)
        {
            var repository = GetRepository(token);
            // The document is loaded by id and category, with no name given, since the descriptor
            // already carries the new name.
            var document = repository.LoadDocument(descriptor.Id, null, descriptor.Category);
            document.Name = descriptor.Name;
            repository.SaveDocument(document, GetUser(token));
            OnDocumentChanged(token, EOperationType.Update, new[] { document }, null);
        }

        /// <summary>
        /// Loads and saves every document of the project again.
        /// </summary>
        public void ReSaveAll(ComponentToken token)
        {
            var repository = GetRepository(token);
            // Each descriptor is loaded in full and any that fails to load as null is dropped, so
            // it is neither saved nor reported.
            var documents = repository.GetDocuments()
                .Select(descriptor => repository.LoadDocument(descriptor.Id, descriptor.Name, descriptor.Category))
                .Where(document => document != null)
                .ToList();
            // All documents go to the repository in one SaveDocuments call, then one Update
            // notification lists them all.
            repository.SaveDocuments(documents, GetUser(token));
            OnDocumentChanged(token, EOperationType.Update, documents, null);
        }

        /// <summary>
        /// Copies the document under a new id and name into the new parent, with copies of its
        /// child documents under the copy.
        /// </summary>
        public DocumentWithChilds CopyDocument(ComponentToken token, Guid documentId, string documentName, string newName, Guid newParentId)
        {
            var repository = GetRepository(token);
            var user = GetUser(token);
            var original = repository.LoadDocument(documentId, documentName);
            // The repository's copy keeps the original's id until it is replaced here; the new id
            // keeps the copy from overwriting the original.
            var copy = repository.CopyDocument(original);
            copy.Id = Guid.NewGuid();
            copy.Name = newName;
            copy.ParentId = newParentId;
            var saved = new List<IIdentifiable> { copy };
            // The category and the child search both use the original's id and name, read before
            // anything new is saved.
            var category = repository.GetDescriptor(documentId).Category;
            foreach (var child in repository.FindChildDocuments(documentId, documentName, category))
            {
                var childCopy = repository.CopyDocument(repository.LoadDocument(child.Id, child.Name, child.Category));
                childCopy.Id = Guid.NewGuid();
                // Child copies keep their names but get new ids and point at the copy, not the
                // original.
                childCopy.ParentId = copy.Id;
                saved.Add(childCopy);
            }
            // The copy is saved first, then its children, in one call. Skip(1) below depends on
            // the copy being at index 0: with two children, saved holds three documents and
            // ChildDocuments two descriptors.
            repository.SaveDocuments(saved, user);
            OnDocumentChanged(token, EOperationType.Create, saved, null);
            // Descriptors are read back after the save, so they reflect what the repository
            // stored; ChangedDocuments lists only the copies that are BaseDefinition.
            return new WcfDataService.DocumentWithChilds
            {
                MainDocument = repository.GetDescriptor(copy.Id),
                ChildDocuments = saved.Skip(1).Select(document => repository.GetDescriptor(document.Id)).ToArray(),
                ChangedDocuments = saved.OfType<BaseDefinition>().ToList()
            };
        }
    }
}
