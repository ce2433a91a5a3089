/*
 * Routes document loading, lookup, saving and deletion either to per-type insight object
 * repositories or to the base document storage. For each category or document type,
 * GetInsightObjectRepository resolves the registered access info to a repository. Where one
 * exists, the override works from that repository's LoadAll result and matches ids in memory;
 * otherwise it defers to the base class. The transaction given to BeginTransaction is stored and
 * passed to every repository call, so it must be set before work that should run inside it. A
 * lock-guarded id-to-type cache lets TryGetContainerById find a category when the caller gives
 * none.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.Storage.InsightObjectStorage;

namespace IxbeDor.Insight.Storage.Repository
{
    public class InsightDirectDocumentStorage : DirectDocumentStorage
    {
        /// <summary>
        /// Null until BeginTransaction runs; repository calls made before then receive a null
        /// transaction.
        /// </summary>
        IDbTransaction _transaction = null;
        /// <summary>
        /// Maps each known insight object id to its runtime type. It is rebuilt wholesale on a
        /// miss, and only accessed under _syncObjCategoryById.
        /// </summary>
        Dictionary<Guid, Type> _documentTypeById = new Dictionary<Guid, Type>();
        readonly object _syncObjCategoryById = new object();

        #region Construction

        public InsightDirectDocumentStorage(ConnectionInformation information)
            : base(information)
        {
            // Auditing is switched off for every instance, because the other constructors chain to
            // the two that set it.
            UseAudit = false;
        }

        public InsightDirectDocumentStorage(ConnectionInformation information, bool loadBalancingEnabled)
            : base(information, loadBalancingEnabled)
        {
            UseAudit = false;
        }

        /// <summary>
        /// The admin storage of one tenant (multi-tenant mode).
        /// </summary>
        public InsightDirectDocumentStorage(ConnectionInformation information, bool loadBalancingEnabled, string tenantId)
            : this(information, loadBalancingEnabled)
        {
            TenantId = tenantId;
        }

        /// <summary>
        /// Empty for the single tenant (single-tenant mode and storages opened without a tenant).
        /// The class is no IAdminStorage: the builders and the updater keep their tenant handling.
        /// </summary>
        public string TenantId { get; } = string.Empty;

        #endregion

        #region Overrides

        /// <summary>
        /// Builds a container for every object of every registered insight object repository. Each
        /// container is marked as not new and carries the object's id, category, name and parent
        /// id. It is paired with the loaded object, and the object gets its builder's AfterLoad
        /// call. The settings are loaded once up front; First() throws if the settings repository
        /// returns no rows.
        /// </summary>
        protected override List<Pair<DocumentContainer, IIdentifiable>> GetAdditionalContaners()
        {
            List<Pair<DocumentContainer, IIdentifiable>> result = new List<Pair<DocumentContainer, IIdentifiable>>();

            InsightObjectsSettings settings = new InsightObjectsSettingsRepository().LoadAll(ConnectionInformation, _transaction).First();

            foreach (IInsightObjectRepository insightObjectRepository in BaseInsightObjectRepository<InsightObject>.GetAllRepository())
            {
                DocumentHandler.DocumentAccessInfo accessInfo = DocumentHandler.GetAccessInfo(insightObjectRepository.ObjectType);
                foreach (InsightObject insightObject in insightObjectRepository.LoadAll(ConnectionInformation, _transaction))
                {
                    DocumentContainer container = new DocumentContainer(new DocumentDescriptor(insightObject.Id, accessInfo.Category, insightObject.Name, false, insightObject.ParentId))
                    {
                        IsNew = false
                    };
                    // The object's XML, as a save gives it: the updater's XML scripts read it from the container.
                    if (accessInfo.Engine != DocumentSerializationEngine.Empty)
                        _handler.GetSerializer(insightObject.GetType()).Save(container, insightObject);
                    result.Add(new Pair<DocumentContainer, IIdentifiable>(container, insightObject));

                    // AfterLoad runs only when the category's builder implements
                    // IInsightObjectBuilder.
                    IInsightObjectBuilder insightObjectRepositoryBuilder = GetDocumentBuilder(accessInfo) as IInsightObjectBuilder;
                    if (insightObjectRepositoryBuilder != null)
                        insightObjectRepositoryBuilder.AfterLoad(this, insightObject, settings);
                }
            }
        
            return result;
        }

        protected override void CheckVersion()
        {
            DBVersion.CheckVersion(EDBType.InsightDb, GetVersion());
        }

        /// <summary>
        /// Each requested category is handled on its own. An unregistered category throws, and a
        /// repository-backed one returns all its objects after AfterLoad. Any other category is
        /// delegated to the base with just that category, so mixed lists combine both sources in
        /// request order.
        /// </summary>
        protected override IEnumerable<IIdentifiable> LoadDocuments(List<DocumentContainer> containers, params string[] notLoadedCategory)
        {
            List<IIdentifiable> result = new List<IIdentifiable>();

            foreach (string category in notLoadedCategory)
            {

                if (!DocumentHandler.DocumentTypes.ContainsKey(category))
                    throw new InvalidOperationException(string.Format("Category '{0}' is not registered in Document Types", category));

                IInsightObjectRepository insightObjectRepository = GetInsightObjectRepository(category);
                if (insightObjectRepository != null)
                {

                    var objectDocuments = insightObjectRepository.LoadAll(ConnectionInformation, _transaction);
                    IDocumentBuilder documentBuilder = GetDocumentBuilder(DocumentHandler.GetAccessInfo(category));
                    IInsightObjectBuilder insightObjectBuilder = documentBuilder as IInsightObjectBuilder;
                    if (insightObjectBuilder != null)
                    {
                        // Settings are reloaded for each category that has an insight object
                        // builder.
                        InsightObjectsSettings settings = new InsightObjectsSettingsRepository().LoadAll(ConnectionInformation, _transaction).First();
                        objectDocuments.ForEach(o => insightObjectBuilder.AfterLoad(this, o, settings));
                    }

                    result.AddRange(objectDocuments);
                }
                else
                {
                    result.AddRange(base.LoadDocuments(containers, category));
                }
            }
            return result;
        }

        /// <summary>
        /// For repository-backed categories this returns null when no stored object has the
        /// container's id, rather than throwing.
        /// </summary>
        protected override IIdentifiable LoadDocument(DocumentContainer sourceContainer)
        {
            if (!DocumentHandler.DocumentTypes.ContainsKey(sourceContainer.Descriptor.Category))
                throw new InvalidOperationException(string.Format("Category '{0}' is not registered in Document Types", sourceContainer.Descriptor.Category));

            IInsightObjectRepository insightObjectRepository = GetInsightObjectRepository(sourceContainer.Descriptor.Category);
            if (insightObjectRepository != null)
                return insightObjectRepository.LoadAll(ConnectionInformation, _transaction).FirstOrDefault(d => d.Id == sourceContainer.Id);

            return base.LoadDocument(sourceContainer);
        }

        /// <summary>
        /// Only the first category is consulted and only that one is passed on to the base. For a
        /// repository-backed category there are three outcomes. An existing object gives a non-new
        /// container, a missing one with createNew gives a new container with the requested name,
        /// and otherwise DocumentNotFoundIOException is thrown.
        /// </summary>
        public override DocumentContainer GetContainerById(Guid id, string name, bool createNew, params string[] documentCategory)
        {
            DocumentContainer result;
            var category = documentCategory.FirstOrDefault();
            IInsightObjectRepository insightObjectRepository = GetInsightObjectRepository(category);

            if (insightObjectRepository != null)
            {
                var documentEntity = insightObjectRepository.LoadAll(ConnectionInformation, _transaction).FirstOrDefault(d => d.Id == id);
                if (documentEntity != null)
                {
                    result = new DocumentContainer(new DocumentDescriptor(documentEntity.Id, category, documentEntity.Name, false, documentEntity.ParentId));
                }
                else if (createNew)
                {
                    result = new DocumentContainer(new DocumentDescriptor(id, category, name, true));
                }
                else
                {
                    throw new DocumentNotFoundIOException(RM.EXCEPTION_DocumentNotFound(id));
                }
            }
            else
            {
                result = base.GetContainerById(id, name, createNew, category);
            }

            return result;
        }


        protected override List<DocumentContainer> GetContainers(List<string> notLoadedCategory)
        {
            List<DocumentContainer> result = new List<DocumentContainer>();

            foreach (var category in notLoadedCategory)
            {
                IInsightObjectRepository insightObjectRepository = GetInsightObjectRepository(category);
                if (insightObjectRepository != null)
                {
                    // Null entries from LoadAll are skipped so each container has a real id and
                    // name.
                    var documentEntities = insightObjectRepository
                        .LoadAll(ConnectionInformation, _transaction)
                        .Where(o => o != null);

                    result.AddRange(documentEntities.Select(
                           o => new DocumentContainer(new DocumentDescriptor(o.Id, category, o.Name, false, o.ParentId))));
                }
                else
                {
                    result.AddRange(base.GetContainers(new List<string> { category }));
                }
            }

            return result;
        }

        /// <summary>
        /// The repository is picked by the document's runtime type, not by the container's
        /// category. New containers are inserted and existing ones updated. References are written
        /// in the same transaction whichever storage handled the save, but only when the container
        /// has any.
        /// </summary>
        protected override DateTime RepositorySave(DocumentContainer container, IIdentifiable document, User user)
        {
            DateTime result;
            IInsightObjectRepository insightObjectRepository = GetInsightObjectRepository(document.GetType());

            if (insightObjectRepository != null)
            {
                if (container.IsNew)
                {
                    insightObjectRepository.Insert(ConnectionInformation, (InsightObject)document, _transaction);
                    // Marking the container as stored makes the next save of it take the Update
                    // branch.
                    container.IsNew = false;
                }
                else
                {
                    // The callback gives Update the currently stored copy, loaded across all
                    // categories of the document's type. Any exception during that load yields
                    // null instead of propagating.
                    insightObjectRepository.Update(ConnectionInformation, (InsightObject)document, user, () =>
                    {
                        string[] categories = DocumentHandler.GetAccessInfo(document.GetType()).GetCategories();
                        try
                        {
                            return (InsightObject)LoadDocument(document.Id, string.Empty, categories);
                        }
                        catch
                        {
                            return null;
                        }
                    }, _transaction);
                }

                // The save time is the local clock at this point, not a value read back from the
                // database.
                result = DateTime.Now;
            }
            else
            {
                result = base.RepositorySave(container, document, user);
            }

            if (container.References != null)
                Repository.UpdateDocumentReferences(container, _transaction);
            
            return result;
        }

        protected override List<DocumentDescriptor> RepositoryDelete(Guid id, string documentCategory, User user)
        {
            List<DocumentDescriptor> result;

            IInsightObjectRepository insightObjectRepository = GetInsightObjectRepository(documentCategory);
            if (insightObjectRepository != null)
            {
                insightObjectRepository.Delete(ConnectionInformation, id, _transaction);
                // The result holds only the deleted id and its category; related documents are not
                // reported for repository-backed categories.
                result = new List<DocumentDescriptor>(){new DocumentDescriptor(id, documentCategory)};
            }
            else
            {
                result = base.RepositoryDelete(id, documentCategory, user);
            }

            return result;
        }

        #endregion

        #region Private mathod


        /// <summary>
        /// Returns null when the category has no registered access info. Otherwise the access
        /// info's Type selects the repository, which may itself be null for types without one.
        /// </summary>
        static IInsightObjectRepository GetInsightObjectRepository(string documentCategory)
        {
            DocumentHandler.DocumentAccessInfo passportAccessInfo;
            DocumentHandler.TryGetAccessInfo(documentCategory, out passportAccessInfo);

            return passportAccessInfo != null ? BaseInsightObjectRepository<InsightObject>.GetObjectRepository(passportAccessInfo.Type) : null;
        }

        static IInsightObjectRepository GetInsightObjectRepository(Type documentType)
        {
            DocumentHandler.DocumentAccessInfo passportAccessInfo;
            DocumentHandler.TryGetAccessInfo(documentType, out passportAccessInfo);

            return passportAccessInfo != null ? BaseInsightObjectRepository<InsightObject>.GetObjectRepository(passportAccessInfo.Type) : null;
        }

        #endregion

        public override void BeginTransaction(IDbTransaction transaction)
        {
            _transaction = transaction;
            // The same transaction is forwarded to the base repository so both storages write
            // within it.
            Repository.BeginTransaction(transaction);
        }

        /// <summary>
        /// The base lookup is tried first. When it fails and no category was given, the category is
        /// derived from the object's type through the id cache. On a cache miss the cache is
        /// cleared, refilled from every repository and queried once more. If no category can be
        /// found, the result is false.
        /// </summary>
        protected override bool TryGetContainerById(Guid id, string name, string[] category, out DocumentContainer descriptor)
        {
            if (base.TryGetContainerById(id, name, category, out descriptor))
                return true;
            string catagory = category.FirstOrDefault();

            if (string.IsNullOrEmpty(catagory))
            {
                Type result = null;
                lock (_syncObjCategoryById)
                {
                    if (!_documentTypeById.TryGetValue(id, out result))
                    {
                        // Clearing before the refill drops ids of objects that no longer exist in
                        // any repository.
                        _documentTypeById.Clear();
                        var repositories = BaseInsightObjectRepository<InsightObject>.GetAllRepositories();
                        foreach (var repository in repositories)
                        {
                            var loadAll = repository.LoadAll(ConnectionInformation, _transaction);
                            foreach (var document in loadAll)
                            {
                                _documentTypeById[document.Id] = document.GetType();
                            }
                        }
                        _documentTypeById.TryGetValue(id, out result);
                    }
                }

                if (result != null)
                {
                    catagory = DocumentHandler.GetAccessInfo(result).Category;
                }
            }

            // Even with a known category, only a repository-backed category can succeed here;
            // others return false.
            return !string.IsNullOrEmpty(catagory) && TryGetContainerById(id, ref descriptor, catagory);
        }

        /// <summary>
        /// Leaves descriptor unchanged and returns false when the category has no repository or no
        /// object with the id exists.
        /// </summary>
        bool TryGetContainerById(Guid id, ref DocumentContainer descriptor, string documentCategory)
        {
            IInsightObjectRepository repository = GetInsightObjectRepository(documentCategory);
            if (repository != null)
            {
                var documentEntity = repository.LoadAll(ConnectionInformation, _transaction).FirstOrDefault(d => d.Id == id);
                if (documentEntity != null)
                {
                    descriptor = new DocumentContainer(new DocumentDescriptor(documentEntity.Id, documentCategory, documentEntity.Name, false, documentEntity.ParentId))
                    {
                        IsNew = false
                    };
                    return true;
                }
            }
            return false;

        }
    }
}
