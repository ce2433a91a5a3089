/*
 * Turns document and data change notifications into sets of affected object ids and clears the
 * project's component-time cache and readers cache in background tasks. The other members build
 * viewer and application models from a session, save bookmarks and snapshots, produce PDF reports
 * and edit records. They also load document descriptors filtered by the session user's rights and
 * translated when localization applies. Most entry points resolve the session from the token
 * first, then log and rethrow any failure. Dispose releases the login service, readers cache,
 * document provider, alert distributor, test project service and service container in that order.
 */
namespace WcfDataService.Code
{
    // ReSharper disable once InconsistentNaming

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web.Configuration;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.Alerts;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.Storage;
    using IxbeDor.Insight.DataDefs.HtmlDataService;
    using IxbeDor.Insight.DataDefs.Project;
    using IxbeDor.Insight.DataDefs.Reports;
    using IxbeDor.Insight.DataProcessing;
    using IxbeDor.Insight.InsightDataBaseManager;
    using Ixbedor.Insight.Pdf;
    using IxbeDor.Insight.DataService.Code.InsightService;
    using IxbeDor.Insight.DataService.Code.Mobile;
    using log4net;
    using Project = IxbeDor.Insight.DataProcessing.Project;
    using Task = System.Threading.Tasks.Task;
    using System.ServiceModel.Activation;
    using System.ServiceModel;
    using System.Data.OleDb;

    public partial class WebServiceProvider : IServiceProvider, IDisposable, IProgramType
    {
        #region Public methods

        /// <summary>
        /// Maps a document change to the ObjectIds it touches and, when there is at least one,
        /// clears caches in two tasks that are not awaited, so the method returns before clearing
        /// finishes. The component-time cache is cleared for the whole project, while the readers
        /// cache is cleared only for the collected ids.
        /// </summary>
        internal void OnDocumentChanged(ComponentToken token, DocumentChangedArgs documentChangedArgs)
        {
            if (token == null) throw new ArgumentNullException(nameof(token));
            if (documentChangedArgs == null) throw new ArgumentNullException(nameof(documentChangedArgs));

            // A metric pool expands to its own id followed by one id per generated metric, so
            // readers for derived metrics are cleared with the pool. A pool with two generated
            // metrics yields three ids; any other item yields exactly one.
            var objectIdsSelector = new Func<IIdentifiable, IEnumerable<ObjectId>>(value =>
            {
                var metricPool = value as MetricPool;

                if (metricPool != null)
                {
                    var generatedMetricIds = metricPool.GeneratedMetrics.Select(
                        metric => metric.ObjectId());

                    return Sequence.Single(metricPool.ObjectId()).Concat(generatedMetricIds);
                }

                return Sequence.Single(ObjectId.Create(value));
            });

            // A null collection gives an empty sequence, which leads to the early return below.
            // Items that are not IDimensionItemsHolder are dropped without raising an error.
            var collectionSelector = new Func<IEnumerable<IIdentifiable>, IEnumerable<ObjectId>>(items =>
            {
                if (items == null)
                {
                    return Enumerable.Empty<ObjectId>();
                }

                return items
                    .Where(item => item is IDimensionItemsHolder)
                    .SelectMany(item => objectIdsSelector(item), (item, id) => id);
            });

            IEnumerable<ObjectId> objectIds = null;

            // Operations other than Remove, Update and Change leave objectIds null, so nothing is
            // cleared.
            switch (documentChangedArgs.Operation)
            {
                case EOperationType.Remove:
                    // For removals, descriptors take precedence when present, and only
                    // SwimlaneGroup and ProcessFilterDefinition descriptors count, with the
                    // category passed as the object type. Otherwise only documents whose type
                    // resolves to Metric or MetricPool count, and the filter guarantees the
                    // nullable type has a value before .Value is read. Removed pools are not
                    // expanded into their generated metrics here.
                    objectIds = documentChangedArgs.Descriptors != null
                        ? documentChangedArgs.Descriptors.
                        Where(item => item.Category == "SwimlaneGroup"
                            || item.Category == "ProcessFilterDefinition")
                        .Select(item => ObjectId.Create(item, item.Category))
                        : documentChangedArgs.Documents.Select(
                            item => new
                            {
                                item, objectType = ObjectId.TryGetObjectType(item)
                            })
                        .Where(a => a.objectType == ObjectType.Metric || a.objectType == ObjectType.MetricPool)
                        .Select(a => ObjectId.Create(a.item, a.objectType.Value));
                    break;
                case EOperationType.Update:
                    objectIds = collectionSelector(documentChangedArgs.Documents);
                    break;
                case EOperationType.Change:
                    objectIds = collectionSelector(documentChangedArgs.Descriptors);
                    break;
            }

            // Materialising once keeps the lazy query from running again in Any and in the
            // background task, which then works on a fixed list.
            var idList = objectIds
                ?.ToList();

            if (idList == null || !idList.Any())
            {
                return;
            }

            Task.Run(() =>
            {
                ComponentTimeCalculatorCached.Instance.ClearCache(token.ProjectId);
            });

            Task.Run(() => { ReadersCache.Clear(token.ProjectId, idList); });
        }

        /// <summary>
        /// Records data load info with the load balancer, expands the infos with generated metrics
        /// of metric pools, clears the time and readers caches for them and stores each item's load
        /// time on the project holder. A null token throws before the try block; every later
        /// exception is logged and swallowed.
        /// </summary>
        internal void OnDataChanged(ComponentToken token, InfoContainer[] infos = null)
        {
            if (token == null) throw new ArgumentNullException(nameof(token));

            try
            {
                ProjectStorageHolder projectHolder = GetProjectHolder(token);

                LoadBalancerProvider.SaveDataLoadInfo(token, projectHolder.Project);

                // Get documents for infos
                Func<InfoContainer, IEnumerable<InfoContainer>> children = container =>
                {
                    // The container itself is always kept. When its document loads, the container
                    // is changed in place to the document's id and name, so the caller's
                    // InfoContainer objects are altered. A metric pool also adds one Segment
                    // container per generated metric, carrying the pool's DatLoadTime, so a pool
                    // with two generated metrics gives three containers.
                    var items = Sequence.Single(container);

                    DocumentBase document;
                    if (projectHolder.Work.TryLoadDocument(container.ObjectId, container.Name, out document))
                    {
                        container.ObjectId = document.Id;
                        container.Name = document.Name;

                        if (document is MetricPool)
                        {
                            var metricPool = (MetricPool)document;

                            var subItems = metricPool.GeneratedMetrics.Select(
                                metric => new InfoContainer(EExecuteObject.Segment, metric.Id)
                                {
                                    Name = metric.Name,
                                    DatLoadTime = container.DatLoadTime
                                });

                            return items.Concat(subItems);
                        }
                    }

                    return items;
                };

                // Only document types present in ExecuteObjectTypes are processed. The lookup
                // further down indexes that map by type, which relies on generated entries having
                // a type that is also in the map. A null infos array counts as empty.
                InfoContainer[] itemsToProcess = (infos ?? new InfoContainer[0])
                        .Where(item => ExecuteObjectTypes.ContainsKey(item.DocumentType))
                        .SelectMany(item => children(item), (item, info) => info)
                        .ToArray();

                // Raise cache events and write time into data load time dictionary
                if (itemsToProcess.Any())
                {
                    // Unlike OnDocumentChanged, this clears only the entries for the processed
                    // items rather than the whole project.
                    ComponentTimeCalculatorCached.Instance.ClearCache(token.ProjectId, itemsToProcess);

                    var objectIds = itemsToProcess.Select(
                         item => new
                         {
                             item,
                             objectType = ExecuteObjectTypes[item.DocumentType]
                         }).Select(a => new ObjectId(a.item.ObjectId, a.item.Name, a.objectType))
                             .ToList();

                    // The readers cache is cleared in a task that is not awaited; the load times
                    // below are written without waiting for it.
                    Task.Run(() => { ReadersCache.Clear(token.ProjectId, objectIds); });

                    foreach (InfoContainer info in itemsToProcess)
                    {
                        // Entries without an id are skipped so they do not all land on one key.
                        // Assignment overwrites, so when two items share an id, the later item's
                        // load time wins.
                        if (info.ObjectId != Guid.Empty)
                        {
                            projectHolder.DataLoadTimes[info.ObjectId] = info.DatLoadTime;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Can`t process method \"DataLoadComplete\" ", exception);
            }
        }

        /// <summary>
        /// Double-checked locking: the outer check avoids taking the lock when no instance exists,
        /// and the inner check repeats it under the lock.
        /// </summary>
        public static void DisposeInstance()
        {
            if (_instance != null)
            {
                lock (SyncStaticObject)
                {
                    if (_instance != null)
                    {
                        _instance.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the viewer model from the session and HTML parameter, using the session's own
        /// tenant.
        /// </summary>
        internal ViewerModel GetViewerModel(Guid sessionId, HtmlParameter htmlParameter)
        {
            try
            {
                var session = GetSession(sessionId);

                var generator = new ModelGenerator(session, htmlParameter, this);

                return generator.GenerateViewerModel(session.TenantId);
            }
            catch (Exception exception)
            {
                Log("Could not get model", exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Unlike GetViewerModel, the tenant comes from the caller, no HTML parameter is passed,
        /// and ThemeManager or unknown application types ignore tenantId.
        /// </summary>
        internal BaseModel GetModel(Guid sessionId, EApplicationType applicationType, string tenantId)
        {
            try
            {
                var generator = new ModelGenerator(GetSession(sessionId), null, this);

                switch (applicationType)
                {
                    case EApplicationType.Studio:
                        return generator.GenerateStudioModel(tenantId);
                    case EApplicationType.Admin:
                        return generator.GenerateAdminModel(tenantId);
                    case EApplicationType.ThemeManager:
                        return generator.GenerateThemeManagerModel();
                    default:
                        return generator.GenerateBaseModel();
                }
            }
            catch (Exception exception)
            {
                Log("Could not get model", exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// For a permanent save, the snapshot (if any) and the document are stored through
        /// LoginService and the returned text is Guid.Empty. For a temporary save, only the
        /// snapshot is stored under a new id, through LoginService when load balancing is on or in
        /// the local cache otherwise, and that new id is returned.
        /// </summary>
        public string SaveBookmark(ComponentToken token, BookmarkDocument document, DashboardSnapshot snapshot, bool temporary)
        {
            try
            {
                Session session = GetSession(token.SessionId);
                if ((snapshot != null) && (!temporary))
                {
                    LoginService.SaveObject(session.Id, snapshot);
                }
                Guid id = Guid.Empty;
                if (temporary)
                {
                    id = snapshot.Id = Guid.NewGuid();
                    if (LoadBalancingEnabled)
                    {
                        LoginService.SaveObject(session.Id, snapshot);
                    }
                    else
                    {
                        SetCachedValue(snapshot, true, id);
                    }
                }
                else
                {
                    LoginService.SaveObject(session.Id, document);
                }
                return id.ToString();
            }
            catch (Exception exception)
            {
                Log("Could not save document.", exception, ELogMessageType.Error);
                throw;
            }
        }

        public byte[] GetPdfReport(ComponentToken token, Report report)
        {
            try
            {
                Log($"Getting pdf report... Token: {token}.", null, ELogMessageType.Debug);
                // Delegates to GetReport with no extra options: null and Guid.Empty for the
                // optional identifiers and an empty list.
                return GetReport(token, report, null, null, Guid.Empty, new List<string>(), Guid.Empty);
            }
            catch (Exception exception)
            {
                Log("Could not get pdf report.", exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Resolves the session and the token's project before handing the edit to
        /// EditDataProvider.
        /// </summary>
        internal void EditRecord(ComponentToken token, EditRecordData data)
        {
            try
            {
                Session session = GetSession(token.SessionId);
                Project project = GetProject(token.ProjectId, session);

                Log("Editing data…", null, ELogMessageType.Debug);
                EditDataProvider.EditRecord(session, project, data);
            }
            catch (Exception exception)
            {
                Log("Could not edit data.", exception, ELogMessageType.Error);
                throw;
            }
        }

        #endregion

        #region IServiceProvider Members

        object IServiceProvider.GetService(Type serviceType)
        {
            // Falls back to the global optional service when there is no container or the
            // container returns null for the type.
            return ServiceContainer?.GetService(serviceType) ?? GlobalServiceProvider.GetOptionalService(serviceType);
        }

        #endregion

        public void Dispose()
        {
            LoginService.Dispose();

            // ReadersCache and ServiceContainer are disposed only when their runtime types
            // implement IDisposable.
            if (ReadersCache is IDisposable disposableReadersCache)
            {
                disposableReadersCache.Dispose();
            }

            DocumentProvider.Dispose();

            // The IsInit check makes sure GetInstance is called here only for a distributor that
            // already exists.
            if (AlertsDistribution.AlertDistributor.IsInit())
            {
                AlertsDistribution.AlertDistributor.GetInstance(null, Guid.Empty).Dispose();
            }

            TestProjectService.Dispose();

            if (ServiceContainer is IDisposable serviceContainer)
            {
                serviceContainer.Dispose();
            }
        }

        /// <summary>
        /// Loads descriptors for the given categories, keeps those the session user has a right to,
        /// and returns translated copies when localization applies. Null or whitespace categories
        /// are rejected before any lookup.
        /// </summary>
        public DocumentDescriptor[] LoadAllDescriptors(ComponentToken token, params string[] documentCategories)
        {
            if (token == null) throw new ArgumentNullException(nameof(token));
            if (documentCategories == null) throw new ArgumentNullException(nameof(documentCategories));

            if (documentCategories.Any(string.IsNullOrWhiteSpace)) throw new ArgumentException("Categories can not have empty entries.", nameof(documentCategories));

            var result = new List<DocumentDescriptor>();

            try
            {
                Session session = GetSession(token.SessionId);
                ProjectStorageHolder projectHolder = GetProjectHolder(token);

                Log($"Getting descriptors... Token: {token}.", null, ELogMessageType.Debug);
                var descriptors = DocumentProvider.LoadAllDescriptors(token, documentCategories);

                // Collects the Folder descriptors below rootFolderId, which the switch treats with
                // the same owner-based check as views.
                var viewFolderDescriptors = GetAllViewFolderDescriptors(descriptors);

                foreach (var descriptor in descriptors)
                {
                    switch (descriptor.Category)
                    {
                        // Views and reports are checked against the user's right including the
                        // descriptor's owner.
                        case "View":
                        case "Report":
                            if (AccessRightsHelper.CheckRight(session.User.GetRight(token.ProjectId, descriptor.Id, descriptor.OwnerId)))
                                result.Add(descriptor);
                            break;
                        case "Folder":
                            if (viewFolderDescriptors.Contains(descriptor))
                            {
                                if (AccessRightsHelper.CheckRight(session.User.GetRight(token.ProjectId, descriptor.Id, descriptor.OwnerId)))
                                    result.Add(descriptor);
                            }
                            else
                            {
                                // Folders outside that tree, like the default categories, are
                                // checked without an owner and with the extra true argument.
                                if (AccessRightsHelper.CheckRight(session.User.GetRight(token.ProjectId, descriptor.Id, null), true))
                                    result.Add(descriptor);
                            }
                            break;
                        default:
                            {
                                if (AccessRightsHelper.CheckRight(session.User.GetRight(token.ProjectId, descriptor.Id, null), true))
                                    result.Add(descriptor);
                            }
                            break;
                    }
                }

                if (projectHolder.LocalizationTables.UseLocalization(session.User))
                {
                    var translationMap = projectHolder.LocalizationTables.GetTranslationMap(session.User);

                    // Deep-cloning first means the translated names change only the returned
                    // copies, not the descriptor objects returned by DocumentProvider.
                    result = CloneUtils.DeepClone(result);
                    result.ForEach(descriptor =>
                    {
                        descriptor.Name = LocalizationTables.Translate(descriptor.Name, translationMap);
                    });
                }

                return result.ToArray();
            }
            catch (Exception exception)
            {
                Log("Could not get pdf report.", exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns the Folder descriptors whose parent is rootFolderId, followed by all their
        /// descendant folders. The folders query is lazy and is re-evaluated on each use in the
        /// recursion.
        /// </summary>
        private List<DocumentDescriptor> GetAllViewFolderDescriptors(IEnumerable<DocumentDescriptor> allDescriptors)
        {
            var viewFolderDescriptors = new List<DocumentDescriptor>();
            var folders = allDescriptors.Where(descr => descr.Category == "Folder");

            Guid rootFolderId;
            var parsed = Guid.TryParse("{C2A45932-6FC8-49F9-81CD-BF642F52D707}", out rootFolderId);
            if (parsed == true)
            {
                var folderDescriptors = folders.Where(descr => descr.ParentId == rootFolderId);
                viewFolderDescriptors.AddRange(folderDescriptors);

                viewFolderDescriptors.AddRange(GetViewFolderDescriptors(folderDescriptors, folders));
            }
            return viewFolderDescriptors;
        }

        /// <summary>
        /// Depth-first over the folder tree: for each folder, its direct children are added, then
        /// their descendants. For A with child B, which has child C, the result for A is B then C.
        /// </summary>
        private List<DocumentDescriptor> GetViewFolderDescriptors(IEnumerable<DocumentDescriptor> folders, IEnumerable<DocumentDescriptor> allFolders)
        {
            var viewFolderDescriptors = new List<DocumentDescriptor>();

            foreach (var folder in folders)
            {
                var childFolderDescriptors = allFolders.Where(f => f.ParentId == folder.Id);

                viewFolderDescriptors.AddRange(childFolderDescriptors);

                viewFolderDescriptors.AddRange(GetViewFolderDescriptors(childFolderDescriptors, allFolders));
            }

            return viewFolderDescriptors;
        }

        /// <summary>
        /// With load balancing off, one in-memory cache is shared by all tokens; with it on, a
        /// database-backed cache is obtained for the token's project.
        /// </summary>
        internal ICache<ProcessingResult> GetOperationResultCache(ComponentToken token)
        {
            if (!LoadBalancingEnabled)
            {
                return _operationResultCache;
            }

            var opearationResultCache = GetDatabaseCache<ProcessingResult>(token, projectExists: true);

            return opearationResultCache;
        }

        /// <summary>
        /// Looks the result id up in whichever cache GetOperationResultCache picks for the token.
        /// </summary>
        internal ProcessingResult GetOperationResult(ComponentToken token, Guid resultId)
        {
            return GetOperationResultCache(token).GetValue(resultId);
        }
    }
}
