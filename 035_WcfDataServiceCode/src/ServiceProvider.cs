using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Xml;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Validation;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.Datasources;
using IxbeDor.Insight.DataDefs.DocumentModels.Snapshot;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DataDefs.LicenseManagement;
using IxbeDor.Insight.DataDefs.Notifications;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.AlertMessages;
using IxbeDor.Insight.DataProcessing.Editing;
using IxbeDor.Insight.DataProcessing.Readers;
using IxbeDor.Insight.DataProcessing.Readers.CycleReaders;
using IxbeDor.Insight.DataProcessing.Readers.DataReaders;
using IxbeDor.Insight.DataProcessing.Readers.DataReaders.SimpleReaders;
using IxbeDor.Insight.DataProcessing.Readers.MetricReaders.MetricPoolReaders;
using IxbeDor.Insight.DataProcessing.Readers.MetricReaders.MetricReaders.Specialized;
using IxbeDor.Insight.DataProcessing.Readers.MetricReaders.MetricReaders.StandardReaders;
using IxbeDor.Insight.DataProcessing.Readers.ProcessAnalysis;
using IxbeDor.Insight.DataProcessing.Readers.ResourceReaders;
using IxbeDor.Insight.DataProcessing.Readers.SummaryReaders.Dimensional;
using IxbeDor.Insight.DataProcessing.Readers.SummaryReaders.DimensionalFlags.OldDimensionalFlagsReaders.OldActivityInstancesFlags;
using IxbeDor.Insight.DataProcessing.Readers.SummaryReaders.DimensionalMetrics;
using IxbeDor.Insight.DataProcessing.Readers.SummaryReaders.EventResponseTime;
using IxbeDor.Insight.DataProcessing.Readers.SummaryReaders.ProcessActivityDimensional;
using IxbeDor.Insight.DataProcessing.Readers.SummaryReaders.ResourcesReaders;
using IxbeDor.Insight.DataProcessing.Settings;
using IxbeDor.Insight.DataProcessing.Splitting;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataFileProcessor.FileDesign;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.InsightDataBaseManager.Locking;
using Ixbedor.Insight.Node;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using IxbeDor.Insight.Storage.File;
using Ixbedor.Insight.Node.Client;
using Ixbedor.Insight.ICCC.BLL;
using DatabaseUpdaterTo431;
using Newtonsoft.Json;
using WcfDataService.Code.AlertsDistribution;
using WcfDataService.Code.AlertsDistribution.Code;
using WcfDataService.Code.GridComponentData;
using WcfDataService.Code.ImportExport;
using WcfDataService.Code.InsightService;
using WcfDataService.Code.Mobile;
using WcfDataService.Code.Nodes;
using WcfDataService.Code.PdfHelpers;
using WcfDataService.Code.ProcessSimulation;
using WcfDataService.Code.ReportGenerator;
using WcfDataService.Properties;
using log4net;
using Ixbedor.Insight.Node.Analyzer.Lineage.Processors;

namespace WcfDataService.Code
{
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode=System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Allowed)]
    internal sealed class ServiceProvider : IServiceProvider, IDisposable, IProgramType
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (ServiceProvider));
        private static readonly object SyncStaticObject = new object();
        private static ServiceProvider _instance;
        /// <summary>
        /// Shared zero-length result so callers with no update infos get an empty array instead of
        /// null, without allocating a new one each time.
        /// </summary>
        private static readonly ObjectUpdate[] EmptyUpdates = new ObjectUpdate[0];

        public SnapshotClient SnapshotClient { get; private set; }

        /// <summary>
        /// Private because construction goes only through Instance, which also starts the
        /// distribution threads once.
        /// </summary>
        private ServiceProvider()
        {
            // Set first so the environment variable is already in place before any connection
            // opened by the services created below.
            Environment.SetEnvironmentVariable("ORA_NCHAR_LITERAL_REPLACE", "TRUE");
            // The application physical path is registered before log4net is configured and before
            // any provider is created, so file lookups made during their construction resolve
            // against the web application folder.
            FileDataProvider.SetCurrentAssemblyPath(HostingEnvironment.ApplicationPhysicalPath, true);
            log4net.Config.XmlConfigurator.Configure();

            // Registered before the providers below are built, so anything resolving
            // IDataAccessService during construction finds it.
            IxbeDor.Insight.Common.ServiceProvider.RegisterService<IDataAccessService>(new DirectDataAccessService());

            Log(string.Format("'{0}' is started.", "Insight Component Data Service"), null, ELogMessageType.Info);
            Log("Initializing component data service...", null, ELogMessageType.Debug);
            this.LoginService = new InsightServiceProvider();
            this.CommonDataProvider = new CommonDataProvider(this);
            ImportExportProvider = new ImportExportProvider(this);
            this.DocumentProvider = new DocumentProvider(this);
            // The thread count comes from settings; ExecuteInStaApartment runs work on these
            // threads.
            this.StaThreadExecutor = new StaThreadExecutor(Settings.Default.NumberOfStaThreads);
            // When reader caching is off, a no-op cache is used so callers never need a null
            // check.
            this.ReadersCache = Settings.Default.CacheReadersResults ? new ReadersCache() : ReadersCacheExtensions.Empty();
            this.EditDataProvider = new EditDataProvider();
            this.DataProcessingService = new DataProcessingService(this);
            this.SnapshotClient = new SnapshotClient();

            // Registered only after every service above is assigned, because other code reaching
            // IProgramType may use them.
            IxbeDor.Insight.Common.ServiceProvider.RegisterService<IProgramType>(this);
            // Both start-up jobs run in the background so construction, and so the first request,
            // does not wait on them. UpdateMasterNode catches and logs its own failures.
            Task.Factory.StartNew(() =>
            {
                this.InitializeProfilerService();
            });
            Task.Factory.StartNew(() =>
            {
                UpdateMasterNode();
            });

            Log("End of initializing component data service...", null, ELogMessageType.Debug);
        }

        public IStaThreadExecutor StaThreadExecutor { get; private set; }

        public IReadersCache ReadersCache { get; private set; }

        public EditDataProvider EditDataProvider { get; private set; }

        public DataProcessingService DataProcessingService { get; private set; }

        public InsightServiceProvider LoginService { get; private set; }

        public CommonDataProvider CommonDataProvider { get; private set; }

        public ImportExportProvider ImportExportProvider { get; private set; }

        public DocumentProvider DocumentProvider { get; private set; }

        /// <summary>
        /// Returns null when there is no HTTP runtime cache or the key is absent or expired.
        /// </summary>
        public object GetCachedValue(Guid key)
        {
            object result = null;
            if (HttpRuntime.Cache != null)
            {
                result = HttpRuntime.Cache[key.ToString()];
            }

            return result;
        }

        private void RemoveCachedValue(Guid key)
        {
            if (HttpRuntime.Cache != null)
            {
                HttpRuntime.Cache.Remove(key.ToString());
            }
        }

        /// <summary>
        /// Temporary entries live 5 minutes of inactivity, others as long as a login session.
        /// Passing an existing key replaces that entry; otherwise a new Guid is made and returned.
        /// </summary>
        internal Guid SetCachedValue(object value, bool temp, Guid? key = null)
        {
            Guid resultKey = key ?? Guid.NewGuid();
            SetCachedValue(resultKey, value, temp ? TimeSpan.FromMinutes(5) : LoginService.SessionTimeout);
            return resultKey;
        }

        private static void SetCachedValue(Guid key, object value, TimeSpan expiration)
        {
            if (HttpRuntime.Cache != null)
            {
                Logger.DebugFormat("Inserting cache value: key = {0}, expiration = {1}, {2}", key, expiration, HttpRuntime.Cache[key.ToString()] != null ? "replacing" : "creating new");
                // Sliding expiration, so each read pushes the expiry back. NotRemovable keeps
                // entries from being evicted under memory pressure; they go only on expiry or
                // explicit removal.
                HttpRuntime.Cache.Insert(key.ToString(), value, null, System.Web.Caching.Cache.NoAbsoluteExpiration, expiration, CacheItemPriority.NotRemovable, DashboardCacheRemovedCallback);
            }
        }

        /// <summary>
        /// Only logs the reason an entry left the cache; nothing is cleaned up here.
        /// </summary>
        private static void DashboardCacheRemovedCallback(string key, object value, CacheItemRemovedReason reason)
        {
            switch (reason)
            {
                case CacheItemRemovedReason.Expired:
                    Log(String.Format("Cache key: {0} has expired!", key), null, ELogMessageType.Info);
                    break;
                case CacheItemRemovedReason.Underused:
                    Log(String.Format("Cache key: {0} has been removed to free system memory!", key), null, ELogMessageType.Info);
                    break;
                case CacheItemRemovedReason.Removed:
                    Log(String.Format("Cache key: {0} has been removed.", key), null, ELogMessageType.Info);
                    break;
                case CacheItemRemovedReason.DependencyChanged:
                    Log(String.Format("Cache key: {0} has been removed. (DependencyChanged)", key), null, ELogMessageType.Info);
                    break;
            }
        }

        internal ProjectStorageHolder GetProjectHolder(ComponentToken token)
        {
            return this.DocumentProvider.GetHolder(token);
        }

        internal IxbeDor.Insight.DataProcessing.Project GetProject(Guid projectId, Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            return GetProject(projectId, session.Id);
        }

        /// <summary>
        /// Both the metadata and the data database versions are checked before the project is
        /// built, so a version mismatch surfaces here rather than deep inside a reader.
        /// </summary>
        internal IxbeDor.Insight.DataProcessing.Project GetProject(Guid projectId, Guid sessionId)
        {
            ProjectStorageHolder projectHolder = this.DocumentProvider.GetHolder(new ComponentToken(sessionId, projectId));

            DBVersion.CheckVersion(EDBType.Metadata, projectHolder.GetMetaVersion());
            DBVersion.CheckVersion(EDBType.Data, projectHolder.GetDataVersion());

            return new IxbeDor.Insight.DataProcessing.Project(projectHolder.Project, projectHolder.Work, projectHolder.LocalizationTables);
        }

        internal static ServiceProvider Instance
        {
            // Double-checked locking: the outer check skips the lock once created, the inner one
            // stops two threads that both saw null from building two instances.
            get
            {
                if (_instance == null)
                {
                    lock (SyncStaticObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new ServiceProvider();
                            // Report and alert distribution threads run only for non-cloud
                            // licenses, and only once, right after the single instance is made.
                            if (!_instance.IsCloud)
                            {
                                ReportDistributor.RunThread(_instance);
                                AlertDistributor.RunThread(_instance);
                            }
                        }
                    }
                }

                return _instance;
            }
        }

        internal Guid Login(ParametersDictionary parameters, out User user)
        {
            try
            {
                // user is the out value from the login provider and may be null; the session is
                // still saved and returned in that case.
                Guid sessionId = LoginService.LoginProvider.Login(parameters, out user);
                if (user != null)
                {
                    user.IsReadersCacheEnabled = Settings.Default.CacheReadersResults;
                    // The locale is resolved after login because the viewer path needs the new
                    // session id to load the user's default project.
                    user.UserCultureInfo = new UserCultureInfo(GetUserLocale(user, parameters, sessionId));
                }
                // Saved after the culture is set on the user, so the stored session includes it.
                SessionHelper.SaveSessionToDB(sessionId);
                return sessionId;
            }
            catch (Exception exception)
            {
                Log("Couldn't login user.", exception, ELogMessageType.Error);
                throw;
            }
        }

        internal Guid ChangePassword(ParametersDictionary parameters, string password, out User user)
        {
            try
            {
                Log("Trying to login user with change password.", null, ELogMessageType.Debug);

                Guid sessionId = LoginService.ChangePassword(parameters, password, out user);
                if (user != null)
                {
                    user.IsReadersCacheEnabled = Settings.Default.CacheReadersResults;
                    user.UserCultureInfo = new UserCultureInfo(GetUserLocale(user, parameters, sessionId));
                }
                SessionHelper.SaveSessionToDB(sessionId);
                return sessionId;
            }
            catch (Exception exception)
            {
                Log("Couldn't login user with change password.", exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Only the viewer picks a locale from the project; all other application types, including
        /// unlisted ones, get "en-us".
        /// </summary>
        private string GetUserLocale(User user, ParametersDictionary parameters, Guid sessionId)
        {
            switch (parameters.ApplicationType)
            {
                case EApplicationType.Designer:
                case EApplicationType.Admin:
                case EApplicationType.RivetIntegration:
                case EApplicationType.Studio:
                case EApplicationType.MonitoringCenter:
                    return GetInsightLocale(parameters, sessionId);
                case EApplicationType.Viewer:
                    return GetViewerLocale(user, parameters, sessionId);
                default:
                    return "en-us";
            }
        }

        private string GetInsightLocale(ParametersDictionary parameters, Guid sessionId)
        {
            return "en-us";
        }

        /// <summary>
        /// Uses the requested locales only when there are some and the user has a default project.
        /// Any failure loading that project is swallowed, and the result falls back to the project
        /// default locale, then to "en-us", so this never throws for locale reasons.
        /// </summary>
        private string GetViewerLocale(User user, ParametersDictionary parameters, Guid sessionId)
        {
            var locales = parameters.Locales;
            string locale = String.Empty;
            if (locales.Any() && user.DefaultForPC.ProjectId != Guid.Empty)
            {
                try
                {
                    var projectHolder = GetProjectHolder(new ComponentToken(sessionId, user.DefaultForPC.ProjectId));
                    locale = projectHolder.LocalizationTables.GetLocale(locales);
                    if (String.IsNullOrEmpty(locale))
                    {
                        locale = projectHolder.LocalizationTables.GetDefaultLocale();
                    }
                }
                catch (Exception)
                {
                }
            }

            if (String.IsNullOrEmpty(locale))
            {
                locale = "en-us";
            }

            return locale;
        }

        /// <summary>
        /// Linear search over the user's projects; throws rather than returning null when the id is
        /// not among them.
        /// </summary>
        internal static ProjectDefinition GetProjectConnection(User user, Guid projectId)
        {
            foreach (ProjectDefinition project in user.Projects)
            {
                if (project.ProjectId == projectId)
                {
                    return project;
                }
            }

            throw new Exception(String.Format("Project with id {0} is not found.", projectId));
        }

        public Session GetSession(Guid sessionId)
        {
            return this.LoginService.GetSession(sessionId, false);
        }

        /// <summary>
        /// Get session by user id and locale.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="locale">The locale.</param>
        /// <returns>Session for the user.</returns>
        public Session GetSession(string userId, string locale)
        {
            Session session = null;
            var loginTime = DateTime.MinValue;
            Session s;
            foreach (DictionaryEntry o in HttpRuntime.Cache)
            {
                s = o.Value as Session;

                if (s != null && s.User.ID == userId && s.ApplicationType == EApplicationType.Viewer && s.User.UserCultureInfo.Locale == locale)
                {
                    // Strictly greater, so with equal login times the first session found is kept.
                    if (loginTime < s.LoginTime)
                    {
                        session = s;
                        loginTime = s.LoginTime;
                    }
                }                
            }
            if (session == null)
            {
                throw new ApplicationException(string.Format("Cannot find session for user. UserId = {0}.", userId));
            }

            return session;
        }

        /// <summary>
        /// A single view is exported as is; with no view the report's views are loaded and get the
        /// report's default filters first. The result is cached as a temporary download and its key
        /// returned.
        /// </summary>
        internal Guid ExtractToFormattedExcel(ComponentToken token, ViewComponent viewComponent, GridPrintSettings gridPrintSettings, Report report)
        {
            SessionDocuments sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);

            ProjectStorageHolder project = GetProjectHolder(token);

            IList<ViewComponent> views = new List<ViewComponent>();
            string viewName = null;
            if (viewComponent != null)
            {
                // The view is cloned and re-parented to the token project so the caller's object
                // is not changed by the export.
                var viewClone = viewComponent.DeepClone();
                viewClone.ParentId = token.ProjectId;
                views.Add(viewClone);
                viewName = viewComponent.Name;
            }
            else
            {
                views = GetReportViews(sessionDocuments, project, report);

                foreach (var view in views)
                {
                    PdfHelpers.FiltrationHelper.ApplyDefaultFilters(sessionDocuments, report, null, view, view.ParentId);
                }
            }

            var componentsData = AdvancedReportHelper.GetGridComponentsData(views, report.Filters, gridPrintSettings, project);

            // The view name, if any, becomes the file name; otherwise ExportToExcel derives one.
            return SetCachedValue(ExportToExcel(componentsData, sessionDocuments, project, gridPrintSettings, null, viewName), true);
        }

        /// <summary>
        /// The extension follows the format, e.g. Csv gives "csv", DataSetExcel gives "xml". Any
        /// other format throws before anything is generated.
        /// </summary>
        internal DownloadFileDescription ExportToExcel(IList<GridComponentData.GridComponentData> gridComponentsData, SessionDocuments sessionDocuments, ProjectStorageHolder project, GridPrintSettings gridPrintSettings, LoginDataMap userProperties, string fileName = null)
        {
            GridComponentData.BaseExcelGenerator generator = null;
            string fileExt = null;
            switch (gridPrintSettings.ExportFormat)
            {
                case EExportFormat.Excel:
                    generator = new GridComponentData.FormattedExcelGenerator(gridComponentsData, sessionDocuments, project, userProperties, gridPrintSettings.FlatExport);
                    fileExt = "xlsx";
                    break;
                case EExportFormat.DataSetExcel:
                    generator = new ExcelGenerator(gridComponentsData, sessionDocuments, project, userProperties, gridPrintSettings.FlatExport);
                    fileExt = "xml";
                    break;
                case EExportFormat.Csv:
                    generator = new CSVGenerator(gridComponentsData, sessionDocuments, project, userProperties, gridPrintSettings.FlatExport);
                    fileExt = "csv";
                    break;
                case EExportFormat.Tsv:
                    generator = new TsvGenerator(gridComponentsData, sessionDocuments, project, userProperties, gridPrintSettings.FlatExport);
                    fileExt = "tsv";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(gridPrintSettings.ExportFormat.ToString(), "Unexpected export format.");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                // Name fallback order: the given name, then the first grid's title, then "Empty"
                // when there are no grids, then "Export" when the title is blank.
                fileName = gridComponentsData.Count > 0 ? gridComponentsData[0].Component.ComponentAppearance.GetTitleText() : "Empty";
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Export";
                }
            }

            byte[] data = generator.Generate();

            // A copy is also written to disk; that step logs and swallows its own errors, so the
            // export still returns.
            SaveDataToDisk(data, fileExt, "Report");
            // The content type is the same for every format, including CSV and TSV.
            return new DownloadFileDescription { Data = data, ContentType = "application/excel", FileExt = fileExt, FileName = fileName };
        }

        internal Guid ExportToExcel(ComponentToken token, BaseComponent baseComponent, List<GroupFilter> filters, Guid[] parentIds)
        {
            try
            {
                // Only Component instances can be exported; other BaseComponent types throw and
                // are logged below.
                Component component = baseComponent as Component;
                if (component == null)
                {
                    throw new Exception(string.Format("Unexpected component type: '{0}'", baseComponent.GetType().Name));
                }

                Log(string.Format("Preparing export to excel... Token: {0}.", token), null, ELogMessageType.Debug);

                SessionDocuments sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);

                GridAppearance gridAppearance = component.TryGetGridAppearance();
                // Grid print settings come from the component's grid appearance, so the export
                // format is the one stored on the grid.
                GridComponentData.GridComponentData gridComponentData = new GridComponentData.GridComponentData(component, gridAppearance, filters, gridAppearance.GridPrintSettings.AffectedDriverGroups, parentIds, null);
                var componentsData = new List<GridComponentData.GridComponentData>
                {
                    gridComponentData
                };

                return SetCachedValue(ExportToExcel(componentsData, sessionDocuments, GetProjectHolder(token), gridAppearance.GridPrintSettings, null), true);
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't make export to excel."), exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// The report is deep-cloned before use because GetReportViews removes and adds filters on
        /// the report it gets.
        /// </summary>
        internal Guid PrintReport(ComponentToken token, Report report, LoginDataMap userProperties, ViewComponent viewComponent, Guid bookmarkId, List<string> urlParameters)
        {
            try
            {
                this.CheckSession(token.SessionId);

                Log(string.Format("Preparing report... Token: {0}.", token), null, ELogMessageType.Debug);

                report = report.DeepClone();
                var data = GetReport(token, report, userProperties, viewComponent, bookmarkId, urlParameters);

                return CacheTempFileData(data, "application/pdf", "Report", "pdf", "Report");
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't prepare report."), exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Writes the data to disk, then caches it as a 5-minute temporary download and returns the
        /// key the client uses to fetch it.
        /// </summary>
        internal Guid CacheTempFileData(byte[] data, string contentType, string fileName, string extension, string type)
        {
            SaveDataToDisk(data, extension, type);
            var downloadFileDescription = new DownloadFileDescription { Data = data, ContentType = contentType, FileName = fileName, FileExt = extension };
            return SetCachedValue(downloadFileDescription, true);
        }

        /// <summary>
        /// One log record is written per call: PrintView for a single view, or PrintReport naming
        /// all report views joined by spaces.
        /// </summary>
        internal byte[] GetReport(ComponentToken token, Report report, LoginDataMap userProperties, ViewComponent viewComponent, Guid bookmarkId, List<string> urlParameters)
        {
            SessionDocuments sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);

            IList<ViewComponent> views = new List<ViewComponent>();
            if (viewComponent != null)
            {
                var viewClone = viewComponent.DeepClone();
                viewClone.ParentId = token.ProjectId;
                views.Add(viewClone);
                LoginService.AddInsightLog(token.SessionId, new InsightLogRecord
                {
                    User = sessionDocuments.Session.User,
                    ProjectId = token.ProjectId.ToString(),
                    Event = InsightLogRecord.EventType.PrintView,
                    Value = viewClone.Name
                });
            }
            else
            {
                views = GetReportViews(sessionDocuments, GetProjectHolder(token), report);

                foreach (var view in views)
                {
                    PdfHelpers.FiltrationHelper.ApplyDefaultFilters(sessionDocuments, report, userProperties, view, view.ParentId);
                }
                LoginService.AddInsightLog(token.SessionId, new InsightLogRecord
                {
                    User = sessionDocuments.Session.User,
                    ProjectId = token.ProjectId.ToString(),
                    Event = InsightLogRecord.EventType.PrintReport,
                    Value = String.Join(" ", views.Select(v => v.Name))
                });
            }

            // The bookmark id and URL parameters are passed straight to the PDF generator.
            PdfGenerator generator = new PdfGenerator(sessionDocuments, report, userProperties, views,bookmarkId, urlParameters);
            byte[] data = generator.Generate();
            return data;
        }

        /// <summary>
        /// Same view selection and logging as GetReport, but with the given session object, and the
        /// cache report processor does the work instead of a PDF generator.
        /// </summary>
        public void ProcessCacheReport(ComponentToken token, Report report, ViewComponent viewComponent, Session session, LoginDataMap userProperties)
        {
            SessionDocuments sessionDocuments = LoginService.GetSessionDocuments(session);

            IList<ViewComponent> views = new List<ViewComponent>();
            if (viewComponent != null)
            {
                var viewClone = viewComponent.DeepClone();
                viewClone.ParentId = token.ProjectId;
                views.Add(viewClone);
                LoginService.AddInsightLog(token.SessionId, new InsightLogRecord
                {
                    User = session.User,
                    ProjectId = token.ProjectId.ToString(),
                    Event = InsightLogRecord.EventType.PrintView,
                    Value = viewClone.Name
                });
            }
            else
            {
                views = GetReportViews(sessionDocuments, GetProjectHolder(token), report);
                foreach (var view in views)
                {
                    FiltrationHelper.ApplyDefaultFilters(sessionDocuments, report, userProperties, view, view.ParentId);
                }
                LoginService.AddInsightLog(token.SessionId, new InsightLogRecord
                {
                    User = session.User,
                    ProjectId = token.ProjectId.ToString(),
                    Event = InsightLogRecord.EventType.PrintReport,
                    Value = String.Join(" ", views.Select(v => v.Name))
                });
            }
            CacheReportProcessor processor = new CacheReportProcessor(sessionDocuments, report, views, userProperties);
            processor.Process();
        }

        /// <summary>
        /// This changes report.Filters. Filters whose group is a local filter group are taken out,
        /// then a clone of each is added back per view, with its group name resolved for that view.
        /// With two such filters and three views, six filters are added back.
        /// </summary>
        internal IList<ViewComponent> GetReportViews(SessionDocuments sessionDocuments, ProjectStorageHolder project, Report report)
        {
            List<ViewComponent> resultViews = new List<ViewComponent>();
            IDriverGroup[] driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, sessionDocuments.DriverGroups);
            // The list is materialized with ToList before removing, because removing from
            // report.Filters while enumerating it would throw.
            List<GroupFilter> globalDrivers = report.Filters.Where(filter => FilterGroupHelper.IsLocalFilterGroup(filter.GroupName, driverGroups)).ToList();
            foreach (GroupFilter globalDriver in globalDrivers)
            {
                report.Filters.Remove(globalDriver);
            }
            foreach (var reportView in report.Views)
            {
                try
                {
                    // An empty project id on a report view means the view is in the report's own
                    // project.
                    Guid viewProject = (reportView.ProjectId != Guid.Empty) ? reportView.ProjectId : project.Project.ProjectId;
                    var view = LoadView(new ComponentToken(sessionDocuments.Session.Id, viewProject), reportView.ViewId, reportView.ViewName);
                    var viewClone = view.DeepClone();
                    viewClone.ParentId = viewProject;
                    resultViews.Add(viewClone);

                    foreach (GroupFilter driver in globalDrivers)
                    {
                        GroupFilter clone = driver.DeepClone();
                        clone.GroupName = FilterGroupHelper.GetFilterGroup(clone.GroupName, view.Id, driverGroups).GroupValue;
                        report.Filters.Add(clone);

                    }
                }
                catch (Exception exception)
                {
                    Log(String.Format("Couldn't get view component. Id: '{0}', Name: '{1}'.", reportView.ViewId, reportView.ViewName), exception, ELogMessageType.Error);
                }
            }
            return resultViews;
        }

        /// <summary>
        /// The file name carries the time to the second, e.g. "Report (01.31.2024 14-05-09).pdf";
        /// two saves of one type in the same second share a name. Failures are logged and not
        /// rethrown.
        /// </summary>
        internal void SaveDataToDisk(byte[] data, string extension, string type)
        {
            try
            {
                var directoryInfo = new DirectoryInfo(string.Format("c:\\temp\\{0}s", type));
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                }

                FileDataProvider.SaveFile(string.Format("{0}\\{3} ({1}).{2}", directoryInfo.FullName, DateTime.Now.ToString("MM.dd.yyyy HH-mm-ss"), extension, type), data);
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't save file."), exception, ELogMessageType.Error);
            }
        }

        internal List<ReportSubscription> GetUserReportSubscriptions(ComponentToken token)
        {
            try
            {
                Session session = GetSession(token.SessionId);
                ProjectStorageHolder projectHolder = GetProjectHolder(token);
                // Distributed-insight and manifest-backup reports are left out of the user's list.
                return DocumentDataProvider.GetReports(projectHolder, session.User).Where(subscription => subscription.ReportType != ReportType.DistributedInsight && subscription.ReportType != ReportType.ManifestBackup).ToList();
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't get user report subscription."), exception, ELogMessageType.Error);
                throw;
            }
        }

        internal void SaveUserReportSubscription(ComponentToken token, Guid reportId, List<string> emails)
        {
            try
            {
                this.CheckSession(token);
                ProjectStorageHolder projectHolder = GetProjectHolder(token);
                ReportSchedule reportSchedule;
                // Nothing is saved when the schedule document is not found. The emails are stored
                // in the database and also set on the loaded schedule object.
                if (projectHolder.Work.TryLoadDocument(reportId, out reportSchedule))
                {
                    var userReportSubscription = new UserReportSubscriptionProvider(projectHolder.Work.GetDataConnection());
                    userReportSubscription.SaveSubscription(reportId, emails);
                    reportSchedule.UsersEmailSubscription = emails;
                }
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't save user report subscription."), exception, ELogMessageType.Error);
                throw;
            }
        }

        internal IxbeDor.Insight.DataDefs.AuthenticationCore.User GetCurrentUser(ComponentToken token, bool removeConnections = false)
        {
            try
            {
                // Unlike GetSession, this passes true as the second argument to the login service.
                Session session = this.LoginService.GetSession(token.SessionId, true);
                Log(string.Format("Getting user. Token: {0}.", token), null, ELogMessageType.Debug);

                // With removeConnections, RemoveConnections is called on the user and its result
                // returned instead of the session's user.
                return removeConnections ? session.User.RemoveConnections() : session.User;
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't get user."), exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Formats and writes the message only when the flag is set.
        /// </summary>
        private static void LogTempObject(string s, object o, bool logTempObject)
        {
            if (logTempObject)
            {
                Logger.DebugFormat(s, o);
            }
        }

        /// <summary>
        /// Error and Fatal go to the error log with the exception; every other type, Info included,
        /// is written at debug level and the exception is dropped.
        /// </summary>
        public static void Log(string message, Exception exception, ELogMessageType logMessageType)
        {
            if (logMessageType == ELogMessageType.Error || logMessageType == ELogMessageType.Fatal)
            {
                Logger.Error(message, exception);
            }
            else
            {
                Logger.Debug(message);
            }
        }

        /// <summary>
        /// Gets xml for tree of projects to Insight Studio.
        /// </summary>
        /// <param name="viewerUri">The viewer URI.</param>
        internal string GetProjectsTreeXml(ComponentToken token, string viewerUri, bool includeCharts = false)
        {
            try
            {
                Session session = GetSession(token.SessionId);

                Log(string.Format("GetProjectsTreeXML... Token: {0}.", token), null, ELogMessageType.Debug);

                XmlDocument xmlDocument = new XmlDocument();
                XmlElement parent = xmlDocument.CreateElement("xml");
                xmlDocument.AppendChild(parent);
                // With a project id, only that project is added, and only if the user has it. With
                // an empty id every project of the user is added; a project that fails is logged
                // and skipped.
                if (token.ProjectId != Guid.Empty)
                {
                    var item = session.User.Projects.FirstOrDefault(p => p.ProjectId == token.ProjectId);
                    if (item != null)
                    {
                        try
                        {
                            GenerateComponentsXml(xmlDocument, parent, item, token, viewerUri, includeCharts);
                        }
                        catch (Exception exception)
                        {
                            Log(String.Format("Couldn't Project: {0}.", item.ProjectId), exception, ELogMessageType.Error);
                        }
                    }
                }
                else
                {
                    foreach (ProjectDefinition project in session.User.Projects)
                    {
                        // The token's project id is overwritten on each pass, so after the loop
                        // the caller's token holds the last project's id.
                        token.ProjectId = project.ProjectId;
                        try
                        {
                            GenerateComponentsXml(xmlDocument, parent, project, token, viewerUri, includeCharts);
                        }
                        catch (Exception exception)
                        {
                            Log(String.Format("Couldn't Project: {0}.", project.ProjectId), exception, ELogMessageType.Error);
                        }
                    }
                }

                return xmlDocument.OuterXml;
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't GetProjectsTreeXML."), exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Builds Project, View and optional Chart nodes, each with Name and NavigateUrl
        /// attributes. Views nested in folders get a Folder attribute with the folder path joined
        /// by backslashes.
        /// </summary>
        private void GenerateComponentsXml(XmlDocument resultXmlDocument, XmlNode parent, ProjectDefinition project, ComponentToken token, string viewerUri, bool includeCharts)
        {
            DocumentBase[] documents = this.DocumentProvider.LoadDocumentsByCategory(token, "View");
            DocumentDescriptor[] folders = this.DocumentProvider.LoadAllDescriptors(token, "Folder");

            var projectXmlNode = AddXmlNode(
                resultXmlDocument,
                parent,
                "Project",
                project.Name,
                String.Format("{0}?ProjectId={1}", viewerUri, project.ProjectId));
            var views = new Dictionary<Guid, XmlNode>();
            // Every document in the "View" category is cast to ViewComponent here and below.
            var allCharts = documents.SelectMany(view => ((ViewComponent)view).Children);
            foreach (var documentBase in documents)
            {
                var view = AddXmlNode(
                    resultXmlDocument,
                    projectXmlNode,
                    "View",
                    ((ViewComponent)documentBase).Name,
                    String.Format("{0}?ProjectId={1}&ViewId={2}", viewerUri, project.ProjectId, documentBase.Id));
                // Dictionary.Add throws on a duplicate view id.
                views.Add(documentBase.Id, view);

                List<string> path = new List<string>();
                Guid parentId = documentBase.ParentId;
                // Walks up through folders until the project root or an empty id. A parent not
                // among the folders ends the walk, so the path stays partial.
                while (parentId != project.ProjectId && parentId != Guid.Empty)
                {
                    DocumentDescriptor parentFolder = folders.FirstOrDefault(item => item.Id == parentId);
                    if (parentFolder != null)
                    {
                        parentId = parentFolder.ParentId;
                        // Names are added from the nearest folder outward, so the joined path
                        // reads innermost first.
                        path.Add(parentFolder.Name);
                    }
                    else
                    {
                        parentId = Guid.Empty;
                    }
                }
                if (path.Count > 0)
                {
                    XmlAttribute f = resultXmlDocument.CreateAttribute("Folder");
                    f.Value = String.Join("\\", path);
                    view.Attributes.Append(f);
                }
            }

            if (includeCharts)
            {
                foreach (BaseComponent chart in allCharts)
                {
                    // Charts whose parent was not added as a view are skipped.
                    if (views.ContainsKey(chart.ParentId))
                    {
                        AddXmlNode(
                            resultXmlDocument,
                            views[chart.ParentId],
                            "Chart",
                            chart.Name,
                            String.Format("{0}?ProjectId={1}&ViewId={2}&ComponentId={3}", viewerUri, project.ProjectId, chart.ParentId, chart.Id));
                    }
                }
            }
        }

        private static XmlElement AddXmlNode(XmlDocument resultXmlDocument, XmlNode parent, string type, string name, string url)
        {
            var view = resultXmlDocument.CreateElement(type);
            parent.AppendChild(view);
            XmlAttribute nameAttribute = resultXmlDocument.CreateAttribute("Name");
            nameAttribute.Value = name;
            view.Attributes.Append(nameAttribute);
            XmlAttribute urlAttribute = resultXmlDocument.CreateAttribute("NavigateUrl");
            urlAttribute.Value = url;
            view.Attributes.Append(urlAttribute);
            return view;
        }

        /// <summary>
        /// Checks the session, then hands out the cached value once and removes it; a second call
        /// with the same id returns null.
        /// </summary>
        internal object GetTempFileData(Guid sessionId, Guid dataId)
        {
            try
            {
                Log(string.Format("Getting data... SessionId: {0}, data id: {1}.", sessionId, dataId), null, ELogMessageType.Debug);
                GetSession(sessionId);
                var result = GetCachedValue(dataId);
                RemoveCachedValue(dataId);
                return result;
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't get export data."), exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// ".." segments are dropped from the folder part of the name and the combined path is
        /// checked to stay under the upload folder before writing. Missing folders are created, and
        /// an existing file is overwritten.
        /// </summary>
        internal string UploadFile(ComponentToken token, byte[] uploadData, string fileName)
        {
            try
            {
                var uploadPath = "C:\\Temp\\";
                var session = GetSession(token.SessionId);
                // The project's sample directory, when set, replaces the default upload folder.
                var project = session.User.Projects.FirstOrDefault(p => p.Id == token.ProjectId);
                if (project != null && project.FileParserSampleDirectory != null)
                {
                    uploadPath = project.FileParserSampleDirectory;
                }
                var pathParts = Path.GetDirectoryName(fileName).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                var folder = Path.Combine(pathParts.Where(p => !p.Equals("..")).ToArray());
                folder = Path.Combine(uploadPath, folder);
                var path = Path.Combine(folder, Path.GetFileName(fileName));
                if (!IsInsideFolder(uploadPath, path))
                {
                    throw new UnauthorizedAccessException(string.Format("File name '{0}' is outside of the upload folder.", fileName));
                }
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllBytes(path, uploadData);
                return path;
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't complete upload file."), exception, ELogMessageType.Error);
                throw;
            }
        }

        internal bool IsFileExist(ComponentToken token, string fileName)
        {
            try
            {
                var uploadPath = "C:\\Temp\\";
                var session = GetSession(token.SessionId);
                var project = session.User.Projects.FirstOrDefault(p => p.Id == token.ProjectId);
                if (project != null && project.FileParserSampleDirectory != null)
                {
                    uploadPath = project.FileParserSampleDirectory;
                }
                var pathParts = Path.GetDirectoryName(fileName).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                var folder = Path.Combine(pathParts.Where(p => !p.Equals("..")).ToArray());
                var path = Path.Combine(uploadPath, folder, Path.GetFileName(fileName));
                if (!IsInsideFolder(uploadPath, path))
                {
                    return false;
                }

                return File.Exists(path);
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't complete check file exists."), exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// A separator is added to the base before the prefix test, so for base "C:\Temp" a path in
        /// "C:\TempOther" does not match. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // An empty base means the current directory.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        internal void CheckSession(ComponentToken token)
        {
            this.CheckSession(token.SessionId);
        }

        internal void CheckSession(Guid sessionId)
        {
            this.LoginService.CheckSession(sessionId, false);
        }

        internal void CreateLocalizationTables(ComponentToken token, bool clearOld)
        {
            try
            {
                Log(string.Format("Creating localization tables... Token: {0}.", token), null, ELogMessageType.Debug);

                var projectStorageHolder = GetProjectHolder(token);
                HashSet<string> keys = ComponentLocalizationHelper.GenerateComponentsKeys(projectStorageHolder);

                // The configured empty dimension name is always among the keys, as is every
                // component and document key.
                string emptyDimensionName = projectStorageHolder.Work.LoadOrCreateDocument<ConfigurationSettings>().EmptyDimensionName;
                if (!keys.Contains(emptyDimensionName))
                {
                    keys.Add(emptyDimensionName);
                }
                keys.AddRange(DocumentsLocalizationHelper.GetDocumentsKeys(projectStorageHolder));

                // clearOld is passed through to the tables.
                projectStorageHolder.LocalizationTables.UpdateTables(keys, clearOld);
                Log(String.Format("Successfull created localization tables."), null, ELogMessageType.Debug);
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't create localization tables."), exception, ELogMessageType.Error);
                throw;
            }
        }

        internal List<ComponentValidationItem> ValidateComponents(ComponentToken token)
        {
            try
            {
                this.CheckSession(token);

                Log(string.Format("Validating components... Token: {0}.", token), null, ELogMessageType.Debug);

                // Only components with at least one validation message are returned.
                var validationItems = ValidateComponents(GetProjectHolder(token).Work).Where(el => el.ValidationMessages != null && el.ValidationMessages.Count > 0).ToList();
                foreach (ComponentValidationItem item in validationItems)
                {
                    // The folder path of each item's view is joined with backslashes; each lookup
                    // loads all descriptors again.
                    item.ComponentPath = string.Join("\\", Instance.GetDocumentFolders(token, new List<DocumentItem>(new[] { new DocumentItem { Category = "View", Id = item.ComponentId } }))[0].Folders);
                }
                return validationItems;
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't validate components."), exception, ELogMessageType.Error);
                throw;
            }
        }

        private static List<ComponentValidationItem> ValidateComponents(IDocumentStorage storage)
        {
            List<ComponentValidationItem> result = new List<ComponentValidationItem>();
            ViewComponent[] views = storage.GetAllDocuments<ViewComponent>();
            foreach (ViewComponent view in views)
            {
                foreach (BaseComponent component in view.Children)
                {
                    ComponentValidationItem item = ValidateComponent(component, storage);
                    result.Add(item);
                }
            }
            // Sorted by view id; List.Sort is not stable, so the order of components within one
            // view is not fixed.
            result.Sort(
                (a, b) => a.ViewId.CompareTo(b.ViewId)
            );
            return result;
        }

        private static ComponentValidationItem ValidateComponent(BaseComponent component, IDocumentStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }

            var item = new ComponentValidationItem();
            item.ComponentId = component.Id;
            item.ViewId = component.ParentId;
            item.ComponentTitle = component.ComponentAppearance.GetTitleText();
            item.ValidationMessages = ComponentValidator.Validate(component, storage, true);

            return item;
        }

        /// <summary>
        /// Returns null, not an error, when the view is missing or the user lacks the right. A deep
        /// copy is returned so translation and validation do not change the stored document.
        /// </summary>
        internal ViewComponent LoadView(ComponentToken token, Guid componentId, string componentName, bool translate = true)
        {
            try
            {
                var session = GetSession(token.SessionId);
                Log(string.Format("Loading components... Token: {0}, component Id = {1}.", token, componentId), null, ELogMessageType.Debug);
                ProjectStorageHolder project = GetProjectHolder(token);

                ViewComponent view;
                project.Work.TryLoadDocument(componentId, componentName, out view);
                if (view == null || !AccessRightsHelper.CheckRight(session.User.GetRight(token.ProjectId, componentId, view.OwnerId), false))
                {
                    return null;
                }
                else
                {
                    view = view.DeepClone();
                }

                LoginService.AddInsightLog(token.SessionId, new InsightLogRecord
                {
                    User = session.User,
                    ProjectId = token.ProjectId.ToString(),
                    Event = InsightLogRecord.EventType.OpenView,
                    Value = view.Name
                });

                ComponentValidator.Validate(view, project.Work);

                // The translated form is the default; callers pass false to get the untranslated
                // copy.
                return translate ? view.TranslateComponent(project.LocalizationTables, session.User) : view;
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't load components."), exception, ELogMessageType.Error);
                throw;
            }
        }

        internal AlertMessageData GetAlertData(ComponentToken token, Guid alertId, DateTimeInterval dateTimeInterval)
        {
            // A temporary session runs the alert queries; it is logged out in finally on every
            // path.
            var sessionContainer = new AutoSession(this, EApplicationType.Reports, string.Empty);
            try
            {
                CheckSession(token);

                Log(String.Format("Getting alert data... Component token: {0}; alert id: {1}.", token, alertId), null, ELogMessageType.Debug);

                ProjectStorageHolder projectHolder = GetProjectHolder(token);
                BaseAlertDocument alertDocument = projectHolder.Work.LoadDocument<BaseAlertDocument>(alertId);
                switch (alertDocument.AlertType)
                {
                    case EAlertType.Record:
                        var recordAlert = new RecordAlertDescriptor((RecordAlertDocument)alertDocument, DateTime.Now, token.ProjectId, sessionContainer);
                        return new AlertMessageData { Data = recordAlert.GetObjects(dateTimeInterval.To) };
                    case EAlertType.Metric:
                        var metricAlert = new MetricAlertDescriptor((MetricAlertDocument)alertDocument, DateTime.Now, token.ProjectId, sessionContainer);
                        return new AlertMessageData { Data = metricAlert.GetMetricValues(dateTimeInterval).Cast<object>().ToList() };
                    case EAlertType.Process:
                        var processAlert = new ProcessAlertDescriptor((ProcessAlertDocument)alertDocument, DateTime.Now, token.ProjectId, sessionContainer);
                        return new AlertMessageData { Data = processAlert.GetObjects() };
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (IxbeDor.Insight.Common.UnknownSessionException unknownSessionException)
            {
                Log(string.Format("Couldn't get data for component."), unknownSessionException, ELogMessageType.Error);
                throw;
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't get data for component."), exception, ELogMessageType.Error);
                return new AlertMessageData
                {
                    Data = new List<object>()
                };
            }
            finally
            {
                LoginService.Logout(sessionContainer.SessionId);
            }
        }

        internal string TestConnection(ConnectionInformation connection)
        {
            return TC(connection);
        }

        /// <summary>
        /// Returns the error message on failure and an empty string on success. Open and version
        /// failures and ApplicationException come back as text; any other exception from the
        /// version check is rethrown.
        /// </summary>
        private string TC(ConnectionInformation connection)
        {
            try
            {
                Logger.InfoFormat("Testing connection... {0}", connection);
                try
                {
                    using (IDbConnection connect = ConnectionManager.GetDBConnection(connection))
                    {
                        connect.Open();
                        connect.Close();
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error("Test connection is wrong.", exception);
                    return exception.Message;
                }

                DBVersion.Check(connection, EDBType.Manifest);
                return string.Empty;
            }
            catch (DbVersionException exception)
            {
                return exception.Message;
            }
            catch (ApplicationException exception)
            {
                return exception.Message;
            }
            catch (Exception exception)
            {
                Logger.Error("Couldn't test connection.", exception);
                throw;
            }
        }

        internal void ExecuteAction(ComponentToken token, MenuItem executableItem, List<GroupFilter> filters)
        {
            try
            {
                var session = GetSession(token.SessionId);

                Log("Execute action...", null, ELogMessageType.Debug);
                ProjectStorageHolder project = GetProjectHolder(token);

                switch (executableItem.ExecuteAction)
                {
                    case EExecuteAction.DataLoad:
                        DataLoad(token, session, project, executableItem, filters);
                        break;
                }
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't execute action."), exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Every missing input (plan, filter group, dimension values) logs at info and returns
        /// without starting anything. Only the first selected dimension value is used.
        /// </summary>
        private void DataLoad(ComponentToken token, Session session, ProjectStorageHolder project, MenuItem executableItem, List<GroupFilter> filters)
        {
            if (executableItem.ExecutionPlan == null || String.IsNullOrEmpty(executableItem.ExecutionPlan.Name))
            {
                Log("Execution plan was not defined.", null, ELogMessageType.Info);
                return;
            }
            var executionPlan = project.Work.LoadDocument<ExecutionPlan>(Guid.Empty, executableItem.ExecutionPlan.Name);
            if (executionPlan == null)
            {
                Log(String.Format("There is no execution plan '{0}' in the project.", executableItem.ExecutionPlan.Name), null, ELogMessageType.Info);
                return;
            }

            var groupFilter = filters.FirstOrDefault(filter => filter.GroupName == executableItem.Group);
            if (groupFilter == null)
            {
                Log(String.Format("Filter is not set in the group '{0}'.", executableItem.Group), null, ELogMessageType.Info);
                return;
            }

            var dimensionFilterValues = groupFilter.DimensionValues.FirstOrDefault(values => values.DimensionId == executableItem.Dimension);
            if (dimensionFilterValues == null || dimensionFilterValues.Values.Count == 0)
            {
                Log(String.Format("Filter for the dimension '{0}' is not set in the group '{1}'.", executableItem.Dimension, executableItem.Group), null, ELogMessageType.Info);
                return;
            }

            // With no time filter in the group the interval is infinite.
            DateTimeInterval timeFilter = ReaderParametersBuilder.GetTimeFilter(groupFilter) ?? DateTimeInterval.Infinity();

            string dataLoadFileName = ConfigurationManager.AppSettings["DataLoadFile"];
            if (String.IsNullOrEmpty(dataLoadFileName))
            {
                dataLoadFileName = "data_load.bat";
            }
            string path = System.IO.Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), dataLoadFileName);
            // With no batch file the load is scheduled through the scheduler; otherwise the batch
            // file is started with seven quoted arguments.
            if (!File.Exists(path))
            {
                Log(String.Format("File '{0}' doesn't exists.", path), null, ELogMessageType.Info);
                DataLoadParameter dataLoadParameter = new DataLoadParameter();
                dataLoadParameter.DocumentIds = new[] { executableItem.ExecutionPlan.Id };
                dataLoadParameter.DocumentNames = new[] { executableItem.ExecutionPlan.Name };
                dataLoadParameter.From = timeFilter.From;
                dataLoadParameter.To = timeFilter.To;
                dataLoadParameter.Filters.Add(new Pair<string, string>(executableItem.Dimension, dimensionFilterValues.Values[0].Id));
                SchedulerProvider.Instance.StartDataLoad(token, dataLoadParameter);
                return;
            }
            else
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = path;
                ConnectionInformation metaConnection = project.Work.GetDataConnection();
                // Double quotes are removed from the values so none can close its quoted argument
                // early. The connection string is passed through CryptoManager.Crypt first. Times
                // use a fixed, culture-independent pattern.
                processStartInfo.Arguments = String.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\" \"{6}\"",
                    SanitizeArgument(CryptoManager.Crypt(metaConnection.ConnectionString)), SanitizeArgument(metaConnection.DatabaseTypeName), SanitizeArgument(metaConnection.ProviderName),
                    SanitizeArgument(executableItem.ExecutionPlan.Name), SanitizeArgument(dimensionFilterValues.Values[0].Id), timeFilter.From.ToString("yyyy-MM-dd HH:mm:ss"), timeFilter.To.ToString("yyyy-MM-dd HH:mm:ss"));
                processStartInfo.WorkingDirectory = FileDataProvider.GetCurrentAssemblyPath();
                processStartInfo.CreateNoWindow = true;
                Process dataLoad = new Process();
                dataLoad.StartInfo = processStartInfo;
                Log(String.Format("Execute file: '{0}'.", processStartInfo.FileName), null, ELogMessageType.Info);
                // The process is started and not awaited; its exit code is not read.
                dataLoad.Start();
            }
        }

        /// <summary>
        /// Removes double quotes; null stays null.
        /// </summary>
        private static string SanitizeArgument(string value)
        {
            return value == null ? null : value.Replace("\"", string.Empty);
        }

        internal ProcessSimulationData SimulateProcess(ComponentToken token, ProcessSimulationConfiguration configuration)
        {
            try
            {
                var sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);
                var project = this.GetProject(token.ProjectId, token.SessionId);
                Log("Simulation process...", null, ELogMessageType.Debug);
                return ProcessSimulationEngine.Run(sessionDocuments, project, configuration);
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't simulate process."), exception, ELogMessageType.Error);
                throw;
            }
        }

        internal ProcessSimulationData GetSimulationData(ComponentToken token, ProcessSimulationConfiguration configuration)
        {
            try
            {
                var sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);
                var project = this.GetProject(token.ProjectId, token.SessionId);
                Log("Simulation process...", null, ELogMessageType.Debug);
                return ProcessSimulationEngine.GetProcessSimulationData(sessionDocuments, project, configuration);
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't simulate process."), exception, ELogMessageType.Error);
                throw;
            }
        }

        internal void ClearCache(ComponentToken token)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }

            ReadersCache.Clear(token.ProjectId);
        }

        internal void OnDocumentChanged(ComponentToken token, DocumentChangedArgs documentChangedArgs)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }
            if (documentChangedArgs == null)
            {
                throw new ArgumentNullException("documentChangedArgs");
            }

            // For a metric pool the ids of its generated metrics are included too.
            var children = new Func<IIdentifiable, IEnumerable<Guid>>(value =>
            {
                var ids = Enumerable.Repeat(value.Id, 1);
                var pool = value as MetricPool;
                if (pool != null)
                {
                    var generated = pool.GeneratedMetrics.Select(metric => metric.Id);
                    return ids.Concat(generated);
                }

                return ids;
            });
            // Only items that are IDimensionItemsHolder count; a null list gives no ids.
            var flat = new Func<IEnumerable<IIdentifiable>, IEnumerable<Guid>>(items => items == null
                ? Enumerable.Empty<Guid>()
                : items
                    .Where(item => item is IDimensionItemsHolder)
                    .SelectMany(item => children(item), (item, id) => id));
            Guid[] documents = null;
            // Deletes use the documents and creates use the descriptors; other operations clear
            // nothing.
            switch (documentChangedArgs.Operation)
            {
                case EOperationType.Delete:
                    documents = flat(documentChangedArgs.Documents).ToArray();
                    break;
                case EOperationType.Create:
                    documents = flat(documentChangedArgs.Descriptors).ToArray();
                    break;
            }
            if (documents != null && documents.Any())
            {
                // Both clears run in the background, so the method returns before the caches are
                // cleared.
                Task.Factory.StartNew(() => ComponentTimeCalculatorCached.Instance.ClearCache(token.ProjectId));
                Task.Factory.StartNew(() => ReadersCache.Clear(token.ProjectId, documents));                
            }
        }

        /// <summary>
        /// infos must not be null: SelectMany on it throws, even though the default is null.
        /// </summary>
        internal void OnDataChanged(ComponentToken token, InfoContainer[] infos = null)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }

            var project = GetProject(token.ProjectId, token.SessionId);
            var children = new Func<InfoContainer, IEnumerable<InfoContainer>>(container =>
            {
                var ids = Enumerable.Repeat(container, 1);
                MetricPool pool;
                if (project.MetricPools.TryGet(container.ObjectId, out pool))
                {
                    var generated = pool.GeneratedMetrics.Select(
                        metric => new InfoContainer(EExecuteObject.MetricPool, metric.Id));
                    return ids.Concat(generated);
                }

                return ids;
            });
            var allInfos = infos.SelectMany(item => children(item), (item, info) => info).ToArray();
            if (allInfos.Any())
            {
                // This clear runs in line, unlike the readers cache clear that follows.
                ComponentTimeCalculatorCached.Instance.ClearCache(token.ProjectId, allInfos);
                Task.Factory.StartNew(() => ReadersCache.Clear(token.ProjectId,
                    allInfos.Select(container => container.ObjectId).ToArray()));
            }

            if (DataProcessingService != null)
            {
                // Updates are built from the original infos, not the list with generated metrics
                // added.
                var updates = GetUpdatesFromInfoContainers(project, infos);
                if (updates != null && updates.Any())
                {
                    Task.Factory.StartNew(() => DataProcessingService.UpdateData(updates));
                }
            }
        }

        /// <summary>
        /// Only metric pools, metrics and data tables give updates; other types are dropped. Null
        /// infos give the shared empty array.
        /// </summary>
        private static ObjectUpdate[] GetUpdatesFromInfoContainers(IxbeDor.Insight.DataProcessing.Project project, InfoContainer[] infos)
        {

            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (infos == null)
            {
                return EmptyUpdates;
            }

            var updatesQuery =
                from info in infos
                let objectType = ConverObjectType(info.DocumentType)
                where objectType.HasValue
                let objectId = new ObjectId(info.ObjectId, info.Name, objectType.Value)
                let loadTimeRange = new DateTimeRange(info.From, info.To)
                let deleteTimeRange = new DateTimeRange(info.StartOverwriteDate, info.EndOverwriteDate)
                let includeRight = info.RecordInTheFuture
                select new ObjectUpdate(
                    project.SourceId,
                    objectId,
                    loadTimeRange,
                    deleteTimeRange,
                    includeRight);

            return updatesQuery.ToArray();
        }

        private static ObjectType? ConverObjectType(EExecuteObject objectType)
        {
            switch (objectType)
            {
                case EExecuteObject.MetricPool:
                    return ObjectType.MetricPool;
                case EExecuteObject.Metric:
                    return ObjectType.Metric;
                case EExecuteObject.DataTable:
                    return ObjectType.DataTable;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Disposes the instance but leaves the field set, so Instance still returns it afterwards.
        /// </summary>
        internal static void DisposeInstance()
        {
            lock (SyncStaticObject)
            {
                if (_instance != null)
                {
                    _instance.Dispose();
                }   
            }
        }

        internal ViewerModel GetViewerModel(Guid sessionId, HtmlParameter htmlParameter)
        {
            try
            {
                Session session = GetSession(sessionId);
                var modelGenerator = new ModelGenerator(session, htmlParameter, this.LoginService);
                ViewerModel model = modelGenerator.GenerateViewerModel();
                return model;
            }
            catch (Exception exception)
            {
                Log("Couldn't get model", exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Unlisted application types get the base model.
        /// </summary>
        internal BaseModel GetModel(Guid sessionId, EApplicationType applicationType)
        {
            try
            {
                Session session = GetSession(sessionId);
                var modelGenerator = new ModelGenerator(session, null, this.LoginService);
                switch (applicationType)
                {
                    case EApplicationType.Studio:
                        return modelGenerator.GenerateStudioModel();
                    case EApplicationType.Admin:
                        return modelGenerator.GenerateAdminModel();
                    case EApplicationType.Designer:
                        return modelGenerator.GenerateThemeManagerModel();
                    default:
                        return modelGenerator.GenerateBaseModel();
                }
            }
            catch (Exception exception)
            {
                Log("Couldn't get model", exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// A temporary bookmark caches only the snapshot for 5 minutes and returns its key. A
        /// permanent one stores the snapshot, when given, and the document, and returns the empty
        /// Guid as text.
        /// </summary>
        public string SaveBookmark(ComponentToken token, BookmarkDocument document, DashboardSnapshot snapshot, bool temporary)
        {
            try
            {
                var session = GetSession(token.SessionId);

                if (snapshot != null && !temporary)
                {
                    LoginService.SaveObject(session.Id, snapshot);
                }

                Guid key = Guid.Empty;
                if (temporary)
                {
                    key = this.SetCachedValue(snapshot, true);
                }
                else
                {
                    LoginService.SaveObject(session.Id, document);
                }

                return key.ToString();
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't save document."), exception, ELogMessageType.Error);
                throw;
            }
        }

        public byte[] GetPdfReport(ComponentToken token, Report report)
        {
            try
            {
                Log(string.Format("Getting pdf report... Token: {0}.", token), null, ELogMessageType.Debug);
                return GetReport(token, report, null, null, Guid.Empty, new List<string>());
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't get pdf report."), exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so the caller sees no failure.
        /// </summary>
        internal void EditRecord(ComponentToken token, EditRecordData data)
        {
            try
            {
                var session = GetSession(token.SessionId);
                var project = GetProject(token.ProjectId, session);

                Log("Editing data…", null, ELogMessageType.Debug);
                EditDataProvider.EditRecord(session, project, data);
            }
            catch (Exception exception)
            {
                Log(string.Format("Could not edit data."), exception, ELogMessageType.Error);
            }
        }

        public void ExecuteInStaApartment(Action method, CancellationToken cancellationToken = default(CancellationToken))
        {
            this.StaThreadExecutor.Execute(method, cancellationToken);
        }

        public T ExecuteInStaApartment<T>(Func<T> method, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.StaThreadExecutor.Execute(method, cancellationToken);
        }

        /// <summary>
        /// Only the readers cache and STA executor are served; other types give null.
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
            else if (serviceType == typeof(IStaThreadExecutor))
            {
                return this.StaThreadExecutor;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Services are disposed in this order; the alert distributor only if one was started.
        /// </summary>
        public void Dispose()
        {
            LoginService.Dispose();
            (ReadersCache as IDisposable)?.Dispose();
            DocumentProvider.Dispose();
            ((IDisposable)this.StaThreadExecutor).Dispose();

            if (AlertDistributor.Instance != null)
            {
                AlertDistributor.Instance.Dispose();
            }
            DataProcessingService.Dispose();
        }

        /// <summary>
        /// All categories must be non-blank. Views and reports are filtered by owner-aware rights,
        /// everything else by project rights. Names are translated on a deep copy so cached
        /// descriptors keep their original names.
        /// </summary>
        public DocumentDescriptor[] LoadAllDescriptors([NotNull]ComponentToken token, [NotNull]string[] documentCategories)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }

            if (documentCategories == null)
            {
                throw new ArgumentNullException("documentCategories");
            }

            if (documentCategories.Any(string.IsNullOrWhiteSpace))
            {
                throw new ArgumentException("Categories can not have empty entries.", "documentCategories");
            }

            var descriptors = new List<DocumentDescriptor>();
            try
            {
                var session = GetSession(token.SessionId);
                var project = GetProjectHolder(token);

                Log(string.Format("Getting descriptors... Token: {0}.", token), null, ELogMessageType.Debug);

                var groups = this.DocumentProvider.LoadAllDescriptors(token, documentCategories).GroupBy(descriptor => descriptor.Category);

                foreach (var grouping in groups)
                {
                    switch (grouping.Key)
                    {
                        case "View":
                        case "Report":
                            descriptors.AddRange(GetFilteredDashboardDocuments(session, token.ProjectId, grouping));
                            break;
                        default:
                            descriptors.AddRange(GetFilteredStudioDocuments(session, token.ProjectId, grouping));
                            break;
                    }
                }

                if (project.LocalizationTables.UseLocale(session.User))
                {
                    ReadOnlyDictionary<string, string> map = project.LocalizationTables.GetTranslationMap(session.User);
                    descriptors = descriptors.DeepClone();
                    descriptors.ForEach(descriptor => descriptor.Name = LocalizationTables.Translate(descriptor.Name, map));
                }

                return descriptors.ToArray();
            }
            catch (Exception exception)
            {
                Log(string.Format("Couldn't get pdf report."), exception, ELogMessageType.Error);
                throw;
            }
        }

        private IEnumerable<DocumentDescriptor> GetFilteredStudioDocuments(Session session, Guid projectId, IEnumerable<DocumentDescriptor> allDescriptors)
        {
            return allDescriptors.Where(item => AccessRightsHelper.CheckRight(session.User.GetRight(projectId, item.Id), true));
        }

        private IEnumerable<DocumentDescriptor> GetFilteredDashboardDocuments(Session session, Guid projectId, IEnumerable<DocumentDescriptor> allDescriptors)
        {
            return allDescriptors.Where(descriptor => AccessRightsHelper.CheckRight(session.User.GetRight(projectId, descriptor.Id, descriptor.OwnerId), false));
        }

        /// <summary>
        /// Returns a fault only for version errors; other failures and success both give null.
        /// </summary>
        public DbVersionExceptionFault CheckDbVersion(ComponentToken token)
        {
            Session session = GetSession(token.SessionId);
            ProjectDefinition dataConnection = GetProjectConnection(session.User, token.ProjectId);
            try
            {
                DBVersion.Check(dataConnection.MetaConnection, EDBType.Metadata);
                DBVersion.Check(this.DocumentProvider.GetDataConnection(token), EDBType.Data);
            }
            catch (Exception databaseException)
            {
                DbVersionException dbVersionException = databaseException as DbVersionException;
                if (dbVersionException != null)
                {
                    return new DbVersionExceptionFault(dbVersionException);
                }
            }

            return null;
        }

        public ProjectDefinition[] GetAllProjectForScheduler(ComponentToken token, string name, Guid id)
        {
            List<ProjectDefinition> projects = GetCurrentUser(token).Projects;
            return projects.ToArray();
        }

        /// <summary>
        /// An empty project id, or a data source that is not a DataSource, uses direct access;
        /// otherwise access goes through the configured scheduler host and port.
        /// </summary>
        public IDataAccessService GetDataAccessService(ComponentToken token, ConnectionInformation connection)
        {
            if (token.ProjectId == Guid.Empty)
            {
                return new DirectDataAccessService();
            }

            IDocumentStorage storage = DocumentProvider.GetRepository(token);
            SolutionConfiguration solutionConfiguration = storage.LoadOrCreateDocument<SolutionConfiguration>();
            DataSource dataSource = solutionConfiguration.DataSource.Document as DataSource;
            if (dataSource != null)
            {
                return new StudioDataAccessService(solutionConfiguration.Scheduler.Host, solutionConfiguration.Scheduler.Port);
            }
            else
            {
                return new DirectDataAccessService();
            }
        }

        public void ClearDataLoadLog(ComponentToken token)
        {
            var session = GetSession(token.SessionId);
            if (session.RunningDataLoads.ContainsKey(token.ProjectId))
            {
                session.RunningDataLoads[token.ProjectId].Clear();
            }
        }

        public void SendTestEMail(EMailNotificationsSettings emailSettings, string eMailAddress)
        {
            try
            {
                Log("Sending test email...", null, ELogMessageType.Debug);
                EMailDeliveryTool.SendTestMailMessage(emailSettings, eMailAddress);
            }
            catch (Exception exception)
            {
                Log("Send test email failed.", exception, ELogMessageType.Error);
                throw;
            }
        }

        public void ManageNodes1(ComponentToken token)
        {
            Task.Factory.StartNew(() => UpdateMasterNode());
        }

        private void ManageNodesAfterDBUpdate(ComponentToken token)
        {
        }

        public List<FullPathItem> GetDocumentFolders(ComponentToken token, List<DocumentItem> documentItems)
        {
            GetSession(token.SessionId);
            return documentItems.Select(item => GetFolders(token, item)).ToList();
        }

        /// <summary>
        /// Walks from the document up through parents. A repeated name stops the walk, which also
        /// ends loops. The list is reversed so it reads from the root down.
        /// </summary>
        private FullPathItem GetFolders(ComponentToken token, DocumentItem documentItem)
        {
            ComponentToken tempToken = new ComponentToken
            {
                SessionId = token.SessionId,
                ProjectId = documentItem.ProjectId != Guid.Empty ? documentItem.ProjectId : token.ProjectId
            };
            DocumentDescriptor[] documents = LoadAllDescriptors(tempToken, new[] { documentItem.Category, "Folder" });
            List<string> path = new List<string>();
            bool moveToRoot = true;
            Guid parentId = documentItem.Id;
            while (moveToRoot)
            {
                DocumentDescriptor tempDescriptor = documents.FirstOrDefault(item => item.Id == parentId);
                if (tempDescriptor != null && !path.Contains(tempDescriptor.Name))
                {
                    parentId = tempDescriptor.ParentId;
                    path.Add(tempDescriptor.Name);
                }
                else
                {
                    moveToRoot = false;
                }
            }
            path.Reverse();
            return new FullPathItem { Folders = path, DocumentId = documentItem.Id };
        }

        /// <summary>
        /// The master node is updated only when a node-related object changes and there is an
        /// active manifest it belongs to, or a NodeObject itself changes.
        /// </summary>
        public void CheckForGlobalPlan(Guid sessionId, IEnumerable<InsightObject> objects, bool isRemoved = false)
        {
            if (objects.Select(o => o.GetType().Name).Any(NodeObject.NodeObjectTypes.Contains) && AnyActiveManifestObject(sessionId, objects))
            {
                var removedObjects = isRemoved ? objects : null;
                Task.Factory.StartNew(() => UpdateMasterNode(removedObjects));
            }
        }

        private bool AnyActiveManifestObject(Guid sessionId, IEnumerable<InsightObject> objects)
        {
            List<MapAggregation> manifests = LoginService.GetAllObjects<MapAggregation>(sessionId);
            var activeManifest = manifests.FirstOrDefault(m => m.IsActive);
            if (activeManifest == null)
            {
                return false;
            }

            // With no active manifest nothing counts as a change.
            return objects.Any(obj => obj.ParentId == activeManifest.Id || obj.Id == activeManifest.Id || obj.GetType() == typeof(NodeObject));
        }

        private void UpdateMasterNode(IEnumerable<InsightObject> removedObjects = null, bool force = false, Guid projectId = default(Guid))
        {
            try
            {
                var info = GetGlobalPlanAndNodeLinks(removedObjects);
                // Nothing is sent when there is no plan (cloud), no node links, or a project id is
                // given that no plan server uses.
                if (info == null || !info.Item2.Any() || projectId != default(Guid) && !IsGlobalPlanContainProject(info.Item1, projectId))
                {
                    return;
                }

                this.DataProcessingService.UpdateMasterNode(info.Item1, info.Item2, force);
            }
            catch (Exception exception)
            {
                Log("Could not update MasterNode.", exception, ELogMessageType.Error);
            }
        }

        /// <summary>
        /// Cloud licenses give null. The temporary session is disposed before conversion, so the
        /// conversion gets only the loaded objects.
        /// </summary>
        private Tuple<GlobalPlan, NodeLinkCollection> GetGlobalPlanAndNodeLinks(IEnumerable<InsightObject> removedObjects = null)
        {
            if (IsCloud)
            {
                return null;
            }

            GlobalPlanInfo globalPlanInfo;
            using (var sessionContainer = new AutoSession(this, EApplicationType.Other))
            {
                List<InsightObject> nodeObjects = LoginService.GetAllObjects(sessionContainer.SessionId, NodeObject.NodeObjectTypes);
                globalPlanInfo = new GlobalPlanInfo
                {
                    Nodes = { nodeObjects.OfType<NodeObject>() },
                    RemovedNodes = { (removedObjects ?? Enumerable.Empty<InsightObject>()).OfType<NodeObject>() },
                    ObjectPlans = { nodeObjects.OfType<NodeObjectPlan>() },
                    OptimizationPlan = nodeObjects.OfType<NodeOptimizationPlan>().FirstOrDefault(),
                    MapAggregation = { nodeObjects.OfType<MapAggregation>() },
                };
            }

            return GlobalPlanConverter.CreatePlanAndNodeLinksFromPlanDocument(globalPlanInfo, this);
        }

        private bool IsGlobalPlanContainProject(GlobalPlan globalPlan, Guid projectId)
        {
            if (globalPlan == null)
            {
                throw new ArgumentNullException("globalPlan");
            }

            var query = globalPlan.Servers
                .SelectMany(server => server.Plans, (server, plan) => new { server, plan })
                .Where(a => a.plan.SourceId != null && a.plan.SourceId.ProjectId == projectId)
                .Select(a => 1);
            return query.Any();
        }

        /// <summary>
        /// Global settings are saved first, then the solution configuration and the configuration
        /// settings, then the localization tables are updated with the supported languages without
        /// clearing old entries.
        /// </summary>
        public void SaveStudioSettings(ComponentToken token, StudioSettings settings, DashboardSettings globalSettings)
        {
            LoginService.SaveObject(token.SessionId, globalSettings);
            SolutionConfiguration config = (SolutionConfiguration)this.DocumentProvider.LoadOrCreateDocument(token, "SolutionConfigDocument");
            config.DataSource = settings.DataDbSource;
            config.Scheduler = settings.SchedulerConfiguration;
            config.Engine = settings.StateEngineServiceSettings;
            this.DocumentProvider.SaveDocument(token, config);
            this.DocumentProvider.SaveDocument(token, settings.ConfigurationSettings);
            var storageHolder = GetProjectHolder(token);
            storageHolder.LocalizationTables.Update(settings.ConfigurationSettings.SupportedLanguages, false);
        }

        public StudioSettings LoadStudioSettings(ComponentToken token)
        {
            GetSession(token.SessionId);
            ProjectStorageHolder holder = GetProjectHolder(token);
            SolutionConfiguration solutionConfiguration = holder.Work.LoadOrCreateDocument<SolutionConfiguration>();
            ConfigurationSettings configurationSettings = holder.Work.LoadOrCreateDocument<ConfigurationSettings>();
            return new StudioSettings
            {
                ConfigurationSettings = configurationSettings,
                SchedulerConfiguration = solutionConfiguration.Scheduler,
                StateEngineServiceSettings = solutionConfiguration.Engine,
                DataDbSource = solutionConfiguration.DataSource
            };
        }

        public bool IsCloud
        {
            get { return LoginService.LicenseProvider.License.HasActionPermission(ActionCategory.Cloud); }
        }

        public void CheckGlobalObjectChanges(Guid sessionId, InsightObject[] objects)
        {
            CheckForGlobalPlan(sessionId, objects);
            CheckForDistribution(objects);
        }

        public void CheckForDistribution(InsightObject[] objects)
        {
            // Only the first object of each type is used. Alert distribution is refreshed for
            // options only; report distribution for either.
            DistributionOptions distributionOptions = objects.FirstOrDefault(o => o is DistributionOptions) as DistributionOptions;
            EMailNotificationsSettings eMailNotificationsSettings = objects.FirstOrDefault(o => o is EMailNotificationsSettings) as EMailNotificationsSettings;
            if (distributionOptions != null)
            {
                AlertDistributor.Instance.Refresh(distributionOptions);
            }
            if (distributionOptions != null || eMailNotificationsSettings != null)
            {
                ReportDistributor.Instance.Refresh(distributionOptions, eMailNotificationsSettings);
            }
        }

        public ProfilerSession GetCurrentProfilerSession()
        {
            return null;
        }

        public int GetCurrentProfilerSessionQueriesCount()
        {
            return 0;
        }

        private void InitializeProfilerService()
        {
        }

        public void StartProfilerSession(Guid sessionId, string name = null, string description = null)
        {
        }

        public void EndProfilerSession()
        {
        }

        public void ClearProfilerSessions()
        {
        }

        public void AnalyzeProfilerSession(Guid sessionId)
        {
        }
    }
}
