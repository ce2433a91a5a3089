/*
 * Exposes WCF service operations that each begin with _serviceProvider.CheckStatus for the allowed
 * application types and then hand the work to providers held by _serviceProvider. The operations
 * cover project creation, publish and database checks, OLAP time grouping, profiler sessions, geo
 * layers, project status, log export and removal, settings, web-service calls, document lookup by
 * name, and repair of broken document references. Admin operations take a raw session Guid and
 * build a ComponentToken from it, while task-manager operations receive a ready token. Only the
 * reference repair combines several providers in one flow, saving its changed documents in a
 * single batch and then scanning again.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Olap;
using IxbeDor.Insight.DataDefs.Olap;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataService;
using ConnectionInformation = IxbeDor.Insight.DBCore.ConnectionInformation;
using ProfilerSession = IxbeDor.Insight.DataProcessing.ProfilerSession;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.Repository;
using DocumentFormat.OpenXml.Office2010.ExcelAc;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using WcfDataService.Code;
using WcfDataService.Code.AlertsDistribution.Threads;
using WcfDataService.Code.Projects;

namespace WcfDataService
{
    public partial class HtmlDataService : IHtmlDataService
    {
        public DataLoadInfoContainer CheckDeleteDataForDocument(ComponentToken token, Guid processId)
        {
            // Both TaskManager and DataLoader tokens are accepted, and the check runs before any
            // publish work, so the provider is reached only after CheckStatus returns.
            _serviceProvider.CheckStatus(token, EApplicationType.TaskManager, EApplicationType.DataLoader);

            // The scheduler provider is handed over together with processId, and the provider's
            // result is returned unchanged.
            return _serviceProvider.PublishProvider.CheckDeleteDataForDocument(token, _serviceProvider.SchedulerProvider, processId);
        }

        public bool CheckDatabaseExist(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.TaskManager);

            return _serviceProvider.PublishProvider.CheckDatabaseExist(token);
        }

        /// <summary>
        /// Creation is started asynchronously and only a Guid comes back, unlike CreateProject
        /// below, which returns the finished import result.
        /// </summary>
        public Guid StartCreateProject(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnectionInfo, ConnectionInformation stagingConnectionInfo, string importProjectZipPath, bool overrideIfExists, string tenantId = null)
        {
            var token = new ComponentToken(sessionId);
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);

            // Only the metadata connection and the data connection are required;
            // stagingConnectionInfo is not checked and is passed on as given.
            if (project.MetaConnection == null)
                throw new ArgumentException("Metadata connection is not defined", "project.MetaConnection");

            if (dataConnectionInfo == null)
                throw new ArgumentNullException("Data connection is not defined");

            // All three connections go through RestoreConnection before the parameters object
            // captures them, so whatever RestoreConnection changes on these objects is what the
            // project provider receives.
            RestoreConnection(token, project.MetaConnection);
            RestoreConnection(token, dataConnectionInfo);
            RestoreConnection(token, stagingConnectionInfo);

            // The import type is Project, and the two trailing flags are passed as fixed true
            // values rather than taken from the caller.
            var importParameters = new ImportProjectParameters(
                sessionId,
                ProjectProvider.ImportDataType.Project,
                project,
                dataConnectionInfo,
                stagingConnectionInfo,
                importProjectZipPath,
                true,
                true
            );

            // Storage is directed to the Project container and tenantId is forwarded as given, so
            // it may be null.
            return _serviceProvider.ProjectProvider.StartCreateOrUpdateProject(
                importParameters,
                true,
                false,
                tenantId,
                container: EStorageContainerType.Project
            );
        }

        /// <summary>
        /// Synchronous counterpart of StartCreateProject with the same checks and parameters; it
        /// does not call RestoreConnection on the connections before building the import
        /// parameters.
        /// </summary>
        public ProjectImportResult CreateProject(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnectionInfo, ConnectionInformation stagingConnectionInfo, string importProjectZipPath, bool overrideIfExists, string tenantId = null)
        {
            var token = new ComponentToken(sessionId);
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);

            if (project.MetaConnection == null)
                throw new ArgumentException("Metadata connection is not defined", "project.MetaConnection");

            if (dataConnectionInfo == null)
                throw new ArgumentNullException("Data connection is not defined");

            try
            {
                var importParameters = new ImportProjectParameters(
                    sessionId,
                    ProjectProvider.ImportDataType.Project,
                    project,
                    dataConnectionInfo,
                    stagingConnectionInfo,
                    importProjectZipPath,
                    true,
                    true);

                // The provider's third argument is passed as null, and the import result is
                // returned directly to the caller.
                return _serviceProvider.ProjectProvider.CreateOrUpdateProject(
                    importParameters,
                    true,
                    null,
                    false,
                    tenantId,
                    containerType: EStorageContainerType.Project);
            }
            catch (ExportFileVersionException e)
            {
                // ExportFileVersionException is turned into a typed WCF fault carrying the
                // exception's message as its reason, so a client can catch it as
                // FaultException<ExportFileVersionExceptionFault>; other exceptions propagate
                // unchanged.
                throw
                    new FaultException<ExportFileVersionExceptionFault>(
                        new ExportFileVersionExceptionFault(e),
                        new FaultReason(e.Message)
                    );
            }
        }

        /// <summary>
        /// Loads the OLAP cube document from the session's repository, extracts the time fields for
        /// the given field and level, and asks the time formats for the best grouping given the
        /// cube's stored date values.
        /// </summary>
        public FindBestGroupResult FindBestAppropriateGroup(ComponentToken token, Guid olapCubeId, string dateTimeField,
            string timeLevel)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.TaskManager);

            Session session = _serviceProvider.GetSession(token.SessionId);
            IReadDocumentStorage repo = _serviceProvider.DocumentProvider.GetRepository(token);
            var olapCube = repo.LoadDocument<OlapDataSourceTable>(olapCubeId);
            var timeFields = olapCube.GetTimeFields(dateTimeField, timeLevel);
            List<ETimeInterval> timeIntervals;
            // The time format definitions are read anew on every call rather than cached.
            OlapTimeFormats timeFormats = new OlapTimeFormatReader().Read();
            // DateValues pairs become a dictionary keyed by First; ToDictionary throws
            // ArgumentException if two pairs share the same First value.
            var result = new FindBestGroupResult
            {
                BestFormat = timeFormats.FindBestAppropriateGroup(timeFields,
                    olapCube.DateValues.ToDictionary(p => p.First, p => p.Second), out timeIntervals)
            };
            return result;
        }

        public void GenerateLocalizationTables(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.TaskManager);

            // Localization tables are created through the service provider with the flag passed as
            // false.
            _serviceProvider.CreateLocalizationTables(token, false);
        }

        /// <summary>
        /// Returns an empty array, so the public GetAllProfilerSessions yields no sessions whatever
        /// provider is passed.
        /// </summary>
        static IEnumerable<ProfilerSession> GetAllProfilerSessions(WebServiceProvider serviceProvider)
        {
            return Array.Empty<ProfilerSession>();
        }

        /// <summary>
        /// Each profiler method below still runs the Admin status check, so an invalid session
        /// fails, and then returns null.
        /// </summary>
        public ProfilerSession GetCurrentProfilerSession(Guid sessionId)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            return null;
        }

        /// <summary>
        /// Unlike the other profiler methods, this one returns an empty sequence instead of null,
        /// and it passes WebServiceProvider.Instance rather than _serviceProvider.
        /// </summary>
        public IEnumerable<IxbeDor.Insight.DataProcessing.ProfilerSession> GetAllProfilerSessions(Guid sessionId)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            return GetAllProfilerSessions(WebServiceProvider.Instance);
        }

        public ProfilerSession StartCurrentProfilerSession(Guid sessionId)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            return null;
        }

        public ProfilerSession StopCurrentProfilerSession(Guid sessionId)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            return null;
        }

        public ProfilerSession DeleteEndedProfilerSessions(Guid sessionId, IReadOnlyList<Guid> profilerSessionsIds)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            return null;
        }

        public ProfilerSession DeleteAllEndedProfilerSessions(Guid sessionId)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            return null;
        }

        public ProfilerSession UpdateProfilerSession(Guid sessionId, Guid profilerSessionId, string name, string description)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            return null;
        }

        public List<string> GetShapefileMetaFields(ComponentToken token, string fileName)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.TaskManager);

            return _serviceProvider.GetShapefileMetaFields(token, fileName);
        }

        /// <summary>
        /// Builds a GeoDataProvider from the project's geo database document and the project's data
        /// connection, with its third argument null, and returns the shape definitions for the
        /// layer after applying the filters.
        /// </summary>
        public List<GeoShapeDefinition> GetGeoLayerDataDef(ComponentToken token, Guid layer, Dictionary<Guid, string> filters)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.TaskManager);

            var projectHolder = _serviceProvider.GetProjectHolder(token);
            // LoadOrCreateDocument means a project without a geo database document still yields an
            // instance here rather than null.
            GeoDatabaseDocument geoSource = projectHolder.Work.LoadOrCreateDocument<GeoDatabaseDocument>();

            return new GeoDataProvider(geoSource, RepositoryDocumentHelper.GetDataConnection(projectHolder.Work, projectHolder.Project), null).GetLayerDataDef(layer, filters);
        }

        /// <summary>
        /// The tenant is resolved through GetTenantId from the session and the optional tenantId
        /// before the status is written; no load-balancing check is made on this path.
        /// </summary>
        public void WriteStatus(Guid sessionId, EProjectStatus status, string tenantId = null)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            _serviceProvider.WriteProjectStatus(sessionId, GetTenantId(sessionId, tenantId), status);
        }
        public EProjectStatus ReadStatus(Guid sessionId, string tenantId = null)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            // With load balancing off, Idle is returned without reading any stored status, so a
            // status set by WriteStatus is not reported in that mode.
            if (!_serviceProvider.LoginService.LoadBalancingEnabled)
                return EProjectStatus.Idle;

            return _serviceProvider.ReadStatus(GetTenantId(sessionId, tenantId));
        }

        /// <summary>
        /// Zips the selected log files for the interval, copies the messages produced while zipping
        /// into the result, and caches the archive as a temporary zip so the client downloads it
        /// later by DownloadId.
        /// </summary>
        public FileDownloadResult ExportLogArchive(Guid sessionId, List<ELogFilesType> logfiles, DateTimeInterval interval)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);
            var result = new FileDownloadResult();
            // The tenant comes from the session alone, because null is passed as the explicit
            // tenant.
            var tenantId = GetTenantId(sessionId, null);

            // Uses WebServiceProvider.Instance instead of the injected _serviceProvider for both
            // the log provider and the temporary file cache.
            var archive = WebServiceProvider.Instance.LogProvider.GetZippedLogs(logfiles, interval, out var messages, tenantId);
            result.Messages = messages;
            result.DownloadId = WebServiceProvider.Instance.CacheTempFileData(sessionId, archive, "application/zip", "ExportLogArchive", "zip", "ExportLogArchive");
            return result;
        }

        public void RemoveLogs(Guid sessionId, List<ELogFilesType> logfiles, DateTimeInterval interval)
        {
            var token = new ComponentToken(sessionId);
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);

            // If an ICloudUpdater service is registered, its log buffers are flushed before
            // removal begins; without one, removal runs directly.
            if (GlobalServiceProvider.TryGetService<ICloudUpdater>(out var cloudUpdater))
                cloudUpdater.FlushLogBuffers(token);

            _serviceProvider.LogProvider.RemoveLogs(logfiles, interval);
        }

        public void ReSaveAll(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.TaskManager);

            _serviceProvider.DocumentProvider.ReSaveAll(token);
        }

        public List<string> GetSettings(Guid sessionId, List<string> names, string tenantId = null)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            // Settings are read for the requested names, with tenantId passed through as given.
            return _serviceProvider.GetSettings(sessionId, names, tenantId);
        }

        public void SaveSettings(Guid sessionId, Dictionary<string, string> namesValues, string tenantId = null)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            // The provider takes tenantId before the name and value map, which is a different
            // order from this method's own parameters.
            _serviceProvider.SaveSettings(sessionId, tenantId, namesValues);
        }

        public void SaveParameters(ComponentToken token, List<DimensionFilterValues> parameterFilters)
        {
            // The status check uses a fresh token built only from the session id, while the
            // original token is still what SaveParameters receives.
            _serviceProvider.CheckStatus(new ComponentToken(token.SessionId), EApplicationType.TaskManager, EApplicationType.Scheduler);

            _serviceProvider.SaveParameters(token, parameterFilters);
        }

        /// <summary>
        /// Builds a WSCallHelper from the call configuration, the field values, the project holder
        /// and the session, and returns whatever response it produces.
        /// </summary>
        public WSCallResponse ExecuteWSCall(ComponentToken token, WSCallConfiguration wsCall, List<WSCallFieldParam> fieldValues)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.TaskManager, EApplicationType.Scheduler);

            var projectHolder = _serviceProvider.GetProjectHolder(token);
            var session = _serviceProvider.GetSession(token.SessionId);
            WSCallHelper wsCallHelper = new WSCallHelper(wsCall, fieldValues, projectHolder, session);
            return wsCallHelper.GetResponse();
        }

        /// <summary>
        /// Normalizes the category, then loads matching objects either from the login service or
        /// from the document provider, depending on how the category is classified.
        /// </summary>
        public IIdentifiable[] LoadDocumentsByName(ComponentToken token, string category, string documentName)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);

            IIdentifiable[] objs = null;
            category = IxbeDor.Insight.DataDefs.ArchetypeDataHandlers.DocumentHandler.GetCategory(category);
            // An unknown category, or one whose access info marks it as an admin document, is
            // served by the login service; an unknown category is treated as non-singleton.
            if (!IxbeDor.Insight.DataDefs.ArchetypeDataHandlers.DocumentHandler.TryGetAccessInfo(category, out var accessInfo) || accessInfo.GetIsAdminDocument())
            {
                // A second status check is made with a session-only token and no application types
                // before the login service is queried.
                _serviceProvider.CheckStatus(new ComponentToken(token.SessionId));
                objs = _serviceProvider.LoginService.GetObjects(token.SessionId, category, documentName, accessInfo?.IsSingleton ?? false).ToArray();
            }

            // ToArray never returns null, so this fallback runs only when the login-service branch
            // was skipped.
            if (objs == null)
                objs = _serviceProvider.DocumentProvider.LoadDocumentsByName(token, category, documentName);

            return objs;
        }

        public List<BrokenLink> GetBrokenReferences(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.TaskManager);
            return _serviceProvider.DocumentProvider.GetRepository(token).GetBrokenReferences();
        }

        /// <summary>
        /// Repairs broken links that have a replacement id, grouping them by base document so each
        /// document is loaded, updated and saved once, then returns a fresh scan. For example, two
        /// links on one document, one with a null NewDocumentId, leave a single fix for that
        /// document.
        /// </summary>
        public List<BrokenLink> FixBrokenReferences(ComponentToken token, BrokenLink[] brokenLinks)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.TaskManager);
            var session = _serviceProvider.GetSession(token.SessionId);

            var repository = _serviceProvider.DocumentProvider.GetRepository(token);
            var context = new StorageContext(repository);
            List<IIdentifiable> objectsToSave = new List<IIdentifiable>();
            foreach (var documentGroup in brokenLinks
                 .Where(link => link.NewDocumentId.HasValue)
                 .GroupBy((link) => new { Id = link.BaseDocumentId, Name = link.BaseDocumentName, Category = link.BaseDocumentCategory }))
            {
                var document = repository.LoadDocument(documentGroup.Key.Id, documentGroup.Key.Name, documentGroup.Key.Category);

                // Joining the document's references on reference id against each link's
                // OldDocumentId gives one fix per matching pair.
                using (var enumerator =
                    DirectDocumentStorage.GetDocumentBuilder(document).GetReference(document, repository, context)
                    .Join(documentGroup, reference => reference.Reference.Id, brokenLink => brokenLink.OldDocumentId, (reference, brokenLink) => new {reference, brokenLink})
                    .Where(a => a.brokenLink.NewDocumentId.HasValue)
                    .Select(a => new {Reference = a.reference, NewDocumentId = a.brokenLink.NewDocumentId.Value})
                    .GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var fix = enumerator.Current;

                        // The id is changed before the DataSource check, so a reference still
                        // points to the new id even when the table step below is skipped.
                        fix.Reference.Reference.Id = fix.NewDocumentId;

                        // A DataSource child reference whose new id has no stored document gets a
                        // table document built from the data source's own table list.
                        if (fix.Reference.ParentReference?.Reference.DocumentType == typeof(DataSource) && !repository.IsDocumentExists(fix.NewDocumentId))
                        {
                            var dataSource = (DataSource) repository.LoadDocument((IDocumentReference) fix.Reference.ParentReference.Reference);
                            var table = dataSource.Tables.FirstOrDefault(tb => tb.Id == fix.NewDocumentId);

                            if (table == null)
                            {
                                // The reference keeps its new id even though no table document is
                                // created for it.
                                Logger.Warn($"Can not fix reference to table. There is no table document and no table with id {fix.NewDocumentId} in Data Source");
                                continue;
                            }

                            var dataAccessService = GetDataAccessService(token, dataSource.Connection);

                            var tableDocument = new DataSourceTable
                            {
                                Id = table.Id,
                                Name = table.Name
                            };
                            // The table's fields are read from the data source's connection by
                            // table name.
                            tableDocument.Fields.Add(dataAccessService.GetTableFields(dataSource.Connection, table.Name));
                            // The table document is saved immediately and separately from the
                            // batch save of base documents below.
                            SaveDocument(token, tableDocument);
                        }
                    }
                }

                // Each loaded base document is queued for saving, even when none of its references
                // matched.
                objectsToSave.Add(document);
            }

            // All changed base documents are saved in one call under the session's user.
            repository.SaveDocuments(objectsToSave, session.User);

            // A new scan is returned so the caller sees which links are still broken after the
            // repair.
            return GetBrokenReferences(token);
        }

    }
}
