/*
 * Builds service results for a partial ServiceProvider class: it turns info containers into object
 * updates, builds UI models, saves bookmarks, produces PDF reports, edits records and lists
 * project document descriptors. Most instance methods resolve the caller's Session from the
 * token's SessionId first, then hand the work to a collaborator: ModelGenerator, LoginService,
 * EditDataProvider or DocumentProvider. Failures are logged as errors and rethrown unchanged. The
 * descriptor listing filters by the user's rights and may rename entries through localization
 * tables. A recursive folder walk decides which folders count as view folders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security;
using System.ServiceModel;
using System.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Pdf;
using WcfDataService.Code.AlertsDistribution;
using WcfDataService.Code.InsightService;
using IxbeDor.Insight.DataService.Code.InsightService;
using WcfDataService.Code.Mobile;

namespace WcfDataService.Code
{
    public partial class ServiceProvider : IServiceProvider, IDisposable, IProgramType
    {
        #region Static methods

        /// <summary>
        /// Maps each InfoContainer to an ObjectUpdate tied to the project's SourceId. A container
        /// is kept only if its DocumentType converts to an ObjectType and its From is not after its
        /// To. For example, a List container with From later than To is dropped. A container with
        /// an unsupported type is also dropped.
        /// </summary>
        private static ObjectUpdate[] GetUpdatesFromInfoContainers(Project project, InfoContainer[] infos)
        {
            // The project is always dereferenced for SourceId, so it is checked up front even when
            // infos is empty.
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            // A null array yields the shared EmptyUpdates rather than an exception.
            if (infos == null)
            {
                return EmptyUpdates;
            }

            // The delete range is null when a DataListLoad has an infinite overwrite interval. In
            // every other case the overwrite dates are converted through ToNullableRange.
            // RecordInTheFuture is passed through as the includeRight flag.
            return (from info in infos
                    let objectType = ConvertObjectType(info.DocumentType)
                    where objectType.HasValue && info.From <= info.To
                    let objectId = new ObjectId(info.ObjectId, info.Name, objectType.Value)
                    let loadTimeRange = new DateTimeRange(info.From, info.To)
                    let deleteInterval = new DateTimeInterval(info.StartOverwriteDate, info.EndOverwriteDate)
                    let deleteTimeRange = objectType == ObjectType.DataListLoad && deleteInterval.IsInfinity
                        ? (DateTimeRange?)null
                        : DateTimeExtensions.ToNullableRange(deleteInterval)
                    let includeRight = info.RecordInTheFuture
                    select new ObjectUpdate(project.SourceId, objectId, loadTimeRange, deleteTimeRange, includeRight))
                .ToArray();
        }

        /// <summary>
        /// Only Node, Alert, Input and List have mappings; every other value returns null, so
        /// GetUpdatesFromInfoContainers skips it.
        /// </summary>
        private static ObjectType? ConvertObjectType(EExecuteObject objectType)
        {
            switch (objectType)
            {
                case EExecuteObject.Node:
                    return ObjectType.Query;

                case EExecuteObject.Alert:
                    return ObjectType.Alert;

                case EExecuteObject.Input:
                    return ObjectType.Conversion;

                case EExecuteObject.List:
                    return ObjectType.DataListLoad;
            }

            return null;
        }

        #endregion Static methods

        /// <summary>
        /// Checks _instance before taking the lock so that calls with no instance skip locking. The
        /// null-conditional inside the lock re-reads the field after the lock is acquired.
        /// </summary>
        public static void DisposeInstance()
        {
            if (_instance != null)
            {
                lock (SyncStaticObject)
                {
                    _instance?.Dispose();
                }
            }
        }

        #region Methods

        /// <summary>
        /// A new ModelGenerator is built per call from the caller's session and the HTML
        /// parameters. Errors from session lookup or generation are logged and rethrown.
        /// </summary>
        internal ViewerModel GetViewerModel(Guid sessionId, HtmlParameter htmlParameter)
        {
            try
            {
                ModelGenerator modelGenerator = new ModelGenerator(GetSession(sessionId), htmlParameter, this);
                return modelGenerator.GenerateViewerModel();
            }
            catch (Exception e)
            {
                Log("Couldn't get model", e, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Studio, Admin and ThemeManager get their own models. Any other application type falls
        /// back to the base model. No HTML parameter is passed to the generator here.
        /// </summary>
        internal BaseModel GetModel(Guid sessionId, EApplicationType applicationType)
        {
            try
            {
                ModelGenerator modelGenerator = new ModelGenerator(GetSession(sessionId), null, this);
                switch (applicationType)
                {
                    case EApplicationType.Studio:
                        {
                            return modelGenerator.GenerateStudioModel();
                        }
                    case EApplicationType.Admin:
                        {
                            return modelGenerator.GenerateAdminModel();
                        }
                    case EApplicationType.ThemeManager:
                        {
                            return modelGenerator.GenerateThemeManagerModel();
                        }
                    default:
                        {
                            return modelGenerator.GenerateBaseModel();
                        }
                }
            }
            catch (Exception e)
            {
                Log("Couldn't get model", e, ELogMessageType.Error);
                throw;
            }
        }

        public string SaveBookmark(ComponentToken token, BookmarkDocument document, DashboardSnapshot snapshot, bool temporary)
        {
            try
            {
                // Resolving the session first makes an unknown session fail before anything is
                // saved.
                var session = this.GetSession(token.SessionId);
                // A permanent save stores the snapshot, when one is given, and then the document
                // through LoginService.
                if (snapshot!=null && !temporary)
                {
                    LoginService.SaveObject(session.Id, snapshot);
                }

                Guid id = Guid.Empty;
                // A temporary save gives the snapshot a fresh Guid, which becomes the return
                // value. With load balancing it is stored through LoginService; otherwise it goes
                // to this instance's cache under that id.
                if (temporary)
                {
                    id = snapshot.Id = Guid.NewGuid();
                    if (LoadBalancingEnabled)
                        LoginService.SaveObject(session.Id, snapshot);
                    else
                        this.SetCachedValue(snapshot, true, id);
                }
                else
                {
                    LoginService.SaveObject(session.Id, document);
                }

                // Only temporary saves produce a new id. Permanent saves return the text of
                // Guid.Empty.
                return id.ToString();
            }
            catch (Exception e)
            {
                Log("Couldn't save document.", e, ELogMessageType.Error);
                throw;
            }
        }

        public byte[] GetPdfReport(ComponentToken token, Report report)
        {
            try
            {
                Log($"Getting pdf report... Token: {token}.", null, ELogMessageType.Debug);
                // Delegates to GetReport with no extra filters, an empty string list and
                // Guid.Empty for both id arguments.
                return this.GetReport(token, report, null, null, Guid.Empty, new List<string>(), Guid.Empty);
            }
            catch (Exception e)
            {
                Log("Couldn't get pdf report.", e, ELogMessageType.Error);
                throw;
            }
        }

        internal void EditRecord(ComponentToken token, EditRecordData data)
        {
            try
            {
                // The project is looked up with the session, so the session must resolve before
                // EditDataProvider receives both.
                var session = GetSession(token.SessionId);
                Project project = GetProject(token.ProjectId, session);
                Log("Editing data…", null, ELogMessageType.Debug);
                this.EditDataProvider.EditRecord(session, project, data);
            }
            catch (Exception e)
            {
                Log("Could not edit data.", e, ELogMessageType.Error);
                throw;
            }
        }

        #endregion Methods

        #region IServiceProvider implementation

        /// <summary>
        /// Answers only two service types: IReadersCache returns ReadersCache, and
        /// InsightServiceProvider returns LoginService. Any other type yields null. A null type
        /// throws.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            if (serviceType == typeof(IReadersCache))
            {
                return this.ReadersCache;
            }

            if (serviceType == typeof(InsightServiceProvider))
            {
                return this.LoginService;
            }

            return null;
        }

        #endregion IServiceProvider implementation

        #region IDisposable implementation

        /// <summary>
        /// Disposes the collaborators in order and stops the timer last. ReadersCache is disposed
        /// only if it implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            this.LoginService.Dispose();
            (ReadersCache as IDisposable)?.Dispose();
            this.DocumentProvider.Dispose();
            // The alert distributor is fetched only after IsInit confirms it exists, so shutdown
            // does not call GetInstance on an uninitialized distributor.
            if (AlertDistributor.IsInit())
                AlertDistributor.GetInstance(null, Guid.Empty).Dispose();
            this.DataProcessingService.Dispose();
            _timer?.Stop();
        }

        #endregion IDisposable implementation

        /// <summary>
        /// Loads objects descriptors of all elements of a project for the user represented by the token.
        /// </summary>
        /// <param name="token">Identifies user, project and session.</param>
        /// <param name="documentCategories">Document of which categories to load.</param>
        /// <returns>Descriptors of objects.</returns>
        public DocumentDescriptor[] LoadAllDescriptors([NotNull] ComponentToken token, [NotNull] string[] documentCategories)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }

            if (documentCategories == null)
            {
                throw new ArgumentNullException("documentCategories");
            }

            // Whitespace-only or null category entries are rejected before any session or project
            // lookup happens.
            if (documentCategories.Any(string.IsNullOrWhiteSpace))
            {
                throw new ArgumentException("Categories can not have empty entries.", "documentCategories");
            }

            List<DocumentDescriptor> allDocuments = new List<DocumentDescriptor>();

            try
            {
                Session session = GetSession(token.SessionId);
                // The project holder is needed later for localization tables.
                var holder = GetProjectHolder(token);

                Log($"Getting descriptors... Token: {token}.", null, ELogMessageType.Debug);

                IEnumerable<DocumentDescriptor> documentDescriptors = DocumentProvider.LoadAllDescriptors(token,
                    documentCategories);

                // View folders are computed once over all descriptors so that each folder in the
                // loop can be classified by a Contains check.
                var allViewFolders = GetAllViewFolderDescriptors(documentDescriptors);

                foreach (DocumentDescriptor documentDescriptor in documentDescriptors)
                {

                    switch (documentDescriptor.Category)
                    {
                        case "View":
                        case "Report":
                            {
                                // Views and reports are checked against their OwnerId with
                                // CheckRight(false). Descriptors that fail the check are skipped.
                                if (!session.User.GetRight(token.ProjectId, documentDescriptor.Id, documentDescriptor.OwnerId)
                                    .CheckRight(false))
                                {

                                    continue;
                                }

                                allDocuments.Add(documentDescriptor);
                                break;
                            }
                        case "Folder":
                            {
                                // Folders inside the view tree are checked like views, with the
                                // owner and CheckRight(false). Other folders are checked without
                                // an owner, using CheckRight(true).
                                var isViewsFolder = allViewFolders.Contains(documentDescriptor);
                                if (isViewsFolder)
                                {
                                    if (!session.User.GetRight(token.ProjectId, documentDescriptor.Id, documentDescriptor.OwnerId)
                                    .CheckRight(false))
                                    {
                                        continue;
                                    }

                                    allDocuments.Add(documentDescriptor);

                                    break;
                                }

                                if (!session.User.GetRight(token.ProjectId, documentDescriptor.Id, null).CheckRight(true))
                                {
                                    continue;
                                }

                                allDocuments.Add(documentDescriptor);

                                break;
                            }
                        default:
                            {
                                // Every other category is checked without an owner, using
                                // CheckRight(true), and added only when the check passes.
                                if (session.User.GetRight(token.ProjectId, documentDescriptor.Id, null).CheckRight(true))
                                {
                                    allDocuments.Add(documentDescriptor);
                                }

                                break;
                            }
                    }
                }

                // Localization
                if (holder.LocalizationTables.UseLocalization(session.User))
                {
                    ReadOnlyDictionary<string, string> map = holder.LocalizationTables.GetTranslationMap(session.User);

                    // Deep cloning before renaming means the translated names are written onto
                    // copies, not onto the descriptor objects DocumentProvider returned.
                    allDocuments = CloneUtils.DeepClone<List<DocumentDescriptor>>(allDocuments);
                    // Each name is replaced by its translation through the user's translation map.
                    allDocuments.ForEach(descriptor => descriptor.Name = LocalizationTables.Translate(descriptor.Name, map));
                }
                return allDocuments.ToArray();
            }
            catch (Exception e)
            {
                Log("Couldn't get pdf report.", e, ELogMessageType.Error);
                throw;
            }
        }


        /// <summary>
        /// Collects the folders whose ParentId equals rootFolderId, then all of their descendant
        /// folders. Only descriptors in the Folder category are considered. If the literal did not
        /// parse, the list would be empty.
        /// </summary>
        private List<DocumentDescriptor> GetAllViewFolderDescriptors(
            IEnumerable<DocumentDescriptor> allDescriptors)
        {
            List<DocumentDescriptor> foldersDescriptors = new List<DocumentDescriptor>();
            var allFolders = allDescriptors.Where(descr => descr.Category == "Folder");

            Guid rootFolderId = Guid.Empty;
            if (Guid.TryParse("{C2A45932-6FC8-49F9-81CD-BF642F52D707}", out rootFolderId))
            {
                var firstLevelFolders = allFolders.Where(descr => descr.ParentId == rootFolderId);
                foldersDescriptors.AddRange(firstLevelFolders);
                // The first-level folders come first, followed by their descendants in depth-first
                // order.
                foldersDescriptors.AddRange(GetViewFolderDescriptors(firstLevelFolders, allFolders));
            }

            return foldersDescriptors;
        }

        /// <summary>
        /// Recursive depth-first walk over the folder tree. For each folder it adds the folders
        /// whose ParentId equals that folder's Id, then recurses into those children. For example,
        /// A containing B, which contains C, yields [B, C] when called with [A].
        /// </summary>
        private List<DocumentDescriptor> GetViewFolderDescriptors(
            IEnumerable<DocumentDescriptor> folders, IEnumerable<DocumentDescriptor> allFolders)
        {
            List<DocumentDescriptor> foldersDescriptors = new List<DocumentDescriptor>();
            foreach (var folder in folders)
            {
                var descendatnts = allFolders.Where(f => f.ParentId == folder.Id);
                foldersDescriptors.AddRange(descendatnts);
                foldersDescriptors.AddRange(GetViewFolderDescriptors(descendatnts, allFolders));
            }

            return foldersDescriptors;
        }
    }


}
