/*
 * Starts and guards the component data service. InitCore registers global services, picks a
 * load-balancing provider and builds the other providers. It then sets _isInit and signals _init,
 * so callers waiting in CheckForInit can go on. Every CheckStatus overload ends in one method that
 * waits for start-up, refreshes the session time, rejects projects that are being updated, applies
 * 'View' mode limits and checks the application type and document-category rules. The rest wraps
 * HttpRuntime.Cache under Guid keys, builds Project objects from storage holders, and runs login
 * and password-change flows that set the user's culture and save the session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel.Activation;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Document;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.DataService;
using IxbeDor.Insight.DataService.Code;
using IxbeDor.Insight.DataService.Code.ImportExport;
using IxbeDor.Insight.DataService.Code.InsightService;
using IxbeDor.Insight.DataService.Code.TestProject;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage.ExternalData;
using IxbeDor.Insight.Storage.Repository;
using WcfDataService.Code.ImportExport;
using WcfDataService.Code.Projects;
using log4net;
using log4net.Config;
using DataProcessingSettings = IxbeDor.Insight.DataService.DataProcessingSettings;

namespace WcfDataService.Code
{
    public partial class WebServiceProvider : IServiceProvider, IDisposable, IProgramType
    {
        #region Initialization

        private void InitCore()
        {
            // Set for the whole process before any storage or database service below is created.
            Environment.SetEnvironmentVariable("ORA_NCHAR_LITERAL_REPLACE", "TRUE");
            FileDataProvider.SetCurrentAssemblyPath(HostingEnvironment.ApplicationPhysicalPath, true);
            // log4net is configured before the first Log call further down, so the start-up
            // messages are written.
            XmlConfigurator.Configure();
            // These services are registered globally before any provider below is constructed.
            GlobalServiceProvider.RegisterService<IDataAccessService>(new DirectDataAccessService());
            GlobalServiceProvider.RegisterService<IShapefileHelper>(new IxbeDor.Insight.DataService.Code.ShapefileHelper());
            GlobalServiceProvider.RegisterService<IOracleRStorage>(new OracleRStorage(Logger));
            GlobalServiceProvider.RegisterService<IImportExportStorage>(new ImportExportFileStorage());
            Log(string.Format(@"'{0}' is started.", "Insight Component Data Service"), null, ELogMessageType.Info);
            Log("======================== Initializing component data service...", null,
                ELogMessageType.Debug);
            // LoginService must exist before the load-balancer choice, because that choice reads
            // its LoadBalancingEnabled flag.
            LoginService = new InsightServiceProvider(this);

            GlobalServiceProvider.TryGetService<ISchedulerConfigurationProvider>(out ISchedulerConfigurationProvider schedulerConfigurationProvider);
            var settingsManager = GlobalServiceProvider.GetService<ISettingsManager>();
            // On premises, load balancing picks LoadBalancerProvider and also registers it as
            // ICloudUpdater; otherwise LocalModeProvider runs. On Azure, LoadBalancerProvider is
            // always used but is not registered as ICloudUpdater here.
            if (!settingsManager.IsAzure)
            {
                if (LoginService.LoadBalancingEnabled)
                {
                    LoadBalancerProvider = new IxbeDor.Insight.DataService.Code.LoadBalancerProvider(this);
                    GlobalServiceProvider.RegisterService((LoadBalancerProvider as ICloudUpdater));
                }
                else
                {
                    LoadBalancerProvider = new LocalModeProvider(this);
                }
            }
            else
            {
                LoadBalancerProvider = new IxbeDor.Insight.DataService.Code.LoadBalancerProvider(this);
            }

            CommonDataProvider = new CommonDataProvider(this);
            ImportExportProvider = new ImportExportProvider(this);
            LogProvider = new LogProvider();
            DocumentProvider = new DocumentProvider(this);
            // When the readers cache is disabled in the settings, the Empty() implementation is
            // used, so ReadersCache is assigned in both cases.
            ReadersCache = DataProcessingSettings.IsReadersCacheEnabled(DataProcessingSettings.Instance) ?
                new ReadersCache() as IReadersCache : ReadersCacheExtensions.Empty();
            EditDataProvider = new EditDataProvider();
            DataProcessingService = new DataProcessingService(this);
            TestProjectService = new TestProjectService(this);

            _schedulerProvider = new SchedulerProvider(this);
            _projectProvider = new ProjectProvider(this);
            _publishProvider = new IxbeDor.Insight.DataService.Code.PublishProvider(this);
            DataLoadProvider = new DataLoadProvider(this);
            MaskedDimensionsProvider = new MaskedDimensionsProvider();
            SnapshotClient = new SnapshotClient(this, false);
            CalculatedCalendarProvider = new CalculatedCalendarProvider(this);
            // The same CalculatedCalendarProvider instance is published under two interfaces.
            GlobalServiceProvider.RegisterService<ICalculatedCalendarUpdater>(CalculatedCalendarProvider);
            GlobalServiceProvider.RegisterService<ICalendarProvider>(CalculatedCalendarProvider);
            GlobalServiceProvider.RegisterService<IProgramType>(this);
            // ServiceContainer may be null; these providers are then reachable only through this
            // object's properties.
            if (ServiceContainer != null)
            {
                ServiceContainer.AddService(typeof(IReadersCache), ReadersCache);
                ServiceContainer.AddService(typeof(DataProcessingService), DataProcessingService);
                ServiceContainer.AddService(typeof(TestProjectService), TestProjectService);
                ServiceContainer.AddService(typeof(InsightServiceProvider), LoginService);
                ServiceContainer.AddService(typeof(CommonDataProvider), CommonDataProvider);
                ServiceContainer.AddService(typeof(ImportExportProvider), ImportExportProvider);
            }

            // Runs only after every provider above exists, and before the flag is raised, so no
            // caller gets past CheckForInit while the load balancer is still uninitialized.
            LoadBalancerProvider.Init();
            SyncAzureViewApps(settingsManager);
            // The flag is set before the event is signalled, so a thread woken in CheckForInit
            // sees true when it checks again.
            _isInit = true;
            _init.Set();
            Log("End of initializing component data service...",
                null,
                ELogMessageType.Debug);
        }

        public bool IsInit
        {
            get { return _isInit; }
        }
        /// <summary>
        /// On Azure only, brings the stored AuthenticationTypes in line with the
        /// "Insight.Web.AdditionalViewers" setting. Predefined web apps are left alone. Missing
        /// viewers are added as Single in multi-tenant mode and as All otherwise, and stored ones
        /// the setting no longer lists are removed. For example, if the setting lists A and B and
        /// storage holds B and C, A is added and C is removed. The document is saved only when
        /// IsDifferent reports a change. Any exception is logged and swallowed, so start-up
        /// continues.
        /// </summary>
        private void SyncAzureViewApps(ISettingsManager settingsManager)
        {
            try
            {
                if (!settingsManager.IsAzure)
                {
                    return;
                }

                var dicAdditional = WebAppHelper.GetAdditionalViews(
                    settingsManager.GetSetting(
                        "Insight.Web.AdditionalViewers"));
                var storage = LoginService.GetStorage((string)null);
                var authenticationObject = storage.LoadOrCreateDocument<AuthenticationObject>();
                // Predefined apps are filtered out so they are never removed. ToArray takes a
                // snapshot, so the removals below do not change the sequence being looped over.
                var authTypes = authenticationObject.AuthenticationTypes
                    .Where(t => !WebAppHelper.IsPredefinedWebApp(t.Key)).Select(t => t.Key).ToArray();
                if (WebAppHelper.IsDifferent(dicAdditional, authTypes))
                {
                    foreach (string s in dicAdditional)
                    {
                        if (!authTypes.Contains(s))
                        {
                            authenticationObject.AuthenticationTypes.Add(s,
                                LoginService.IsMultiTenantMode ? EAuthenticationType.Single : EAuthenticationType.All);
                        }
                    }
                    foreach (string l in authTypes)
                    {
                        if (!dicAdditional.Contains(l))
                        {
                            authenticationObject.AuthenticationTypes.Remove(l);
                        }
                    }
                    storage.SaveDocument(authenticationObject, new AdministratorUser());
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Can`t sync Azure Views.", exc);
            }
        }

        public EProjectStatus ReadStatus(string tenantId)
        {
            return LoginService.ReadStatus(tenantId);
        }

        /// <summary>
        /// Writes the "Status" property through the tenant storage connection. It then pushes the
        /// status into each project's work storage and into the tenant storage itself. Under load
        /// balancing, switching to View also ends sessions. Errors are logged and not rethrown, so
        /// the caller cannot tell whether the write succeeded.
        /// </summary>
        public void WriteProjectStatus(Guid sessionId, string tenantId, EProjectStatus status)
        {
            try
            {
                var storage = LoginService.GetStorage(tenantId);
                PropertyManager.SetProperty("Status", status.ToString(),
                    storage.ConnectionInformation);
                foreach (var projectDefinition in storage.GetAllDocuments<ProjectDefinition>())
                {
                    var projectStorageHolder = DocumentProvider.GetProjectStorageHolderOrDefault(projectDefinition.ProjectId, projectDefinition);
                    // A project with no holder passes null, which UpdateProjectStatus ignores.
                    UpdateProjectStatus(projectStorageHolder?.Work, status);
                }

                var directDocumentStorage = storage as DirectDocumentStorage;
                UpdateProjectStatus(directDocumentStorage, status);

                if (LoginService.LoadBalancingEnabled && status == EProjectStatus.View)
                {
                    // Because && binds tighter than ||, the caller's own session is spared only
                    // among Admin sessions. Insight, Mobile and Portal sessions are all deleted.
                    // Outside multi-tenant mode the tenant filter does not apply, so matching
                    // sessions of every tenant go.
                    LoginService.DeleteAllSessions(s =>
                        (!LoginService.IsMultiTenantMode || s.TenantId == tenantId) &&
                        (s.ApplicationType == EApplicationType.Insight || s.ApplicationType == EApplicationType.Mobile ||
                         s.ApplicationType == EApplicationType.Portal
                         || s.ApplicationType == EApplicationType.Admin && s.Id != sessionId));
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Can`t write status.", exc);
            }
        }

        /// <summary>
        /// Does nothing for null or for storage that is not a DirectDocumentStorage.
        /// </summary>
        public void UpdateProjectStatus(IDocumentStorage storage, EProjectStatus status)
        {
            (storage as DirectDocumentStorage)?.SetIsViewMode(status, LoginService.LoadBalancingEnabled);
        }

        public EApplicationType CheckStatus(ComponentToken token, params EApplicationType[] types)
        {
            // The cast to string picks the overload below, which turns the null category into a
            // null list, so no category check runs.
            return CheckStatus(token, null, (string)null, EOpeartionType.Read, types);
        }

        public EApplicationType CheckStatus(ComponentToken token, string tenantId, params EApplicationType[] types)
        {
            return CheckStatus(token, tenantId, (string)null, EOpeartionType.Read, types);
        }

        public EApplicationType CheckStatus(ComponentToken token, string tenantId, string categories, EOpeartionType operation,
            params EApplicationType[] types)
        {
            // A single category string becomes a one-element list; null means no category check at
            // all.
            return CheckStatus(token, tenantId, categories == null ? null : new[] { categories }, operation, types);
        }

        private void CheckViewMode()
        {
        }

        /// <summary>
        /// Returns at once after start-up. Otherwise it blocks on _init for up to
        /// CheckLoadTimeInMinute minutes (the TimeSpan arguments are days, hours, minutes,
        /// seconds). If start-up still has not finished, it throws.
        /// </summary>
        public void CheckForInit()
        {
            if (!_isInit)
            {
                _init.WaitOne(new TimeSpan(0, 0, CheckLoadTimeInMinute, 0));
                if (!_isInit)
                {
                    throw new Exception("The service has not started yet, wait for a while or contact your system administrator.");
                }
            }
        }

        /// <summary>
        /// The main access check, in order: wait for start-up, refresh the session time, reject
        /// projects being updated, apply 'View' mode limits, then check the application type and
        /// the category rules. It returns the session's application type. ReportEngine sessions
        /// skip everything after the project-update check.
        /// </summary>
        public EApplicationType CheckStatus(ComponentToken token, string tenantId, IEnumerable<string> categories = null, EOpeartionType operation = EOpeartionType.Read, params EApplicationType[] types)
        {
            CheckForInit();
            var session = GetSession(token.SessionId);
            // Under load balancing, the stored session time is refreshed at most once a minute.
            // For example, with a last save at 10:00:00, a call at 10:00:45 skips the write and a
            // call at 10:01:05 performs it.
            if (LoginService.LoadBalancingEnabled && DateTime.Now - session.LastSaveTime > new TimeSpan(0, 0, 1, 0))
            {
                LoginService.UpdateSessionTime(token.SessionId);
                session.LastSaveTime = DateTime.Now;
            }
            CheckProjectUpdatingStatus(token);
            EApplicationType value = session.ApplicationType;
            if (value == EApplicationType.ReportEngine)
            {
                return value;
            }
            // With load balancing, a tenant in View status blocks Admin write operations and
            // blocks Mobile and Portal completely. Admin reads still pass, and tenant
            // administrators are never blocked here.
            if (LoginService.LoadBalancingEnabled)
            {
                if (value == EApplicationType.Admin || value == EApplicationType.Mobile || value == EApplicationType.Portal)
                {
                    if (!GetSession(token.SessionId).User.IsTenantAdmin)
                    {
                        var sessionTenantId = LoginService.GetTenant(token.SessionId, tenantId)?.TenantId;
                        if (ReadStatus(sessionTenantId) == EProjectStatus.View)
                        {
                            if (value == EApplicationType.Admin && operation == EOpeartionType.Write)
                            {
                                throw new ProjectUnavailableException("Method is not allowed for Admin application in the 'View' mode");
                            }
                            if (value == EApplicationType.Mobile || value == EApplicationType.Portal)
                            {
                                throw new ProjectUnavailableException(string.Format("The {0} application is disabled on the 'View' mode.", value));
                            }
                        }
                    }
                }
            }

            // An empty types list allows any application type.
            if (!types.Contains(value) && types.Length != 0)
            {
                //check if executing method is a service or how many time a check is done 
                StackFrame sf = null;
                // Frames start at the current method, so nested CheckStatus overload frames are
                // skipped until the first other method, which is named in the error. If every
                // frame were CheckStatus, sf stays on the last frame.
                StackTrace st = new StackTrace(true);
                for (int i = 0; i < st.FrameCount; i++)
                {
                    sf = st.GetFrame(i);
                    if (sf.GetMethod().Name != "CheckStatus")
                    {
                        break;
                    }
                }
                throw new Exception($"'{sf?.GetMethod()?.Name}' method is not allowed for this application type '{value}'");
            }

            // Each requested category must exist in DocumentConstants.Rules, otherwise the call
            // throws.
            if (categories != null)
            {
                Tenant tenant = LoginService.GetTenant(token.SessionId, tenantId);
                foreach (var category in categories)
                {
                    if (DocumentConstants.Rules.TryGetValue(category, out var rules))
                    {
                        var rule = rules.Find(candidate => candidate.ApplicationType == value);
                        // A rule must exist for this application type. A Write rule allows both
                        // reads and writes; any other rule allows only its own operation. For
                        // example, a Read rule with a Write operation throws, while a Write rule
                        // with a Read operation passes.
                        if (rule == null || (rule.OpeartionType != EOpeartionType.Write && rule.OpeartionType != operation))
                        {
                            throw new Exception($"Can`t {operation} the document with the category of '{category}' for the application {value}");
                        }
                        // After the operation check passes, the rule's own validation gets the
                        // user, the tenant mode and the tenant, and its message becomes the
                        // exception text.
                        if (rule != null && !rule.Validate(value, operation, session.User, _instance.LoginService.IsMultiTenantMode, tenant, out string message))
                        {
                            throw new Exception(message);
                        }
                    }
                    else
                    {
                        throw new Exception($"Category {category} not found");
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Runs only for tokens that name a project. Throws the project-updating exception while an
        /// update is in progress, so calls that reach CheckStatus are rejected during the update.
        /// </summary>
        private void CheckProjectUpdatingStatus(ComponentToken token)
        {
            if (token.ProjectId != Guid.Empty)
            {
                if (LoadBalancingEnabled)
                {
                    var projectDef = GetProjectDefinition(token, token.ProjectId);
                    // A tenant in View status skips the check, so its projects stay readable.
                    if (ReadStatus(projectDef.TenantId) == EProjectStatus.View)
                    {
                        return;
                    }
                    try
                    {
                        // A non-empty progress Guid in the project's meta connection marks an
                        // update in progress.
                        var guid = ProgressPropertyHelper.GetProgressProperty(projectDef.MetaConnection);
                        if (guid != Guid.Empty)
                        {
                            throw ProgressPropertyHelper.CreateProjectUpdatingException(ProgressPropertyHelper.GetStatusProperty(projectDef.MetaConnection), guid);
                        }
                    }
                    catch (IxbeDorDBException exc)
                    {
                        Logger.Error(exc);
                    }
                }
                else
                {
                    // Without load balancing, DocumentProvider reports the update state. Item2 and
                    // Item3 are passed in the same positions as the Guid and status in the branch
                    // above.
                    var result = DocumentProvider.IsUpdate(token);
                    if (result.Item1)
                    {
                        throw ProgressPropertyHelper.CreateProjectUpdatingException(result.Item3, result.Item2);
                    }
                }
            }
        }

        public void CheckStatus(EApplicationType type)
        {
        }

        #endregion Initialization

        #region Properties

        #region Service (system) properties

        public IxbeDor.Insight.DataService.Code.PublishProvider PublishProvider
        {
            get { return _publishProvider; }
            protected set
            {
                _publishProvider = value;
            }
        }

        #endregion Service (system) properties

        #region Scheduler, DataLoad, CalculatedCalendar, ImportExport Providers

        internal DocumentProvider DocumentProvider
        {
            get
            {
                return _documentProvider;
            }
            set
            {
                _documentProvider = value;
            }
        }

        internal TestProjectService TestProjectService { get; private set; }

        internal SchedulerProvider SchedulerProvider
        {
            get
            {
                return _schedulerProvider;
            }
        }
        #region DataLoad

        /// <summary>
        /// Gets the ProjectProvider instance.
        /// </summary>
        /// <value>The project provider.</value>
        public ProjectProvider ProjectProvider
        {
            get
            {
                return _projectProvider;
            }
            set
            {
                _projectProvider = value;
            }
        }
        internal DataLoadProvider DataLoadProvider
        {
            get
            {
                return _dataLoadProvider;
            }
            set
            {
                _dataLoadProvider = value;
            }
        }

        #endregion DataLoad

        #endregion Scheduler, DataLoad, CalculatedCalendar, ImportExport Providers

        #region Cache

        /// <summary>
        /// Returns null when the cache is unavailable or the key is absent. Keys are always the
        /// Guid's ToString() form, so every cache method here must convert the same way.
        /// </summary>
        public object GetCachedValue(Guid key)
        {
            object value = null;

            if (HttpRuntime.Cache != null)
            {
                value = HttpRuntime.Cache[key.ToString()];
            }
            return value;
        }

        internal void RemoveCachedValue(Guid key)
        {
            // Remove data from Cache
            if (HttpRuntime.Cache != null)
            {
                HttpRuntime.Cache.Remove(key.ToString());
            }
        }

        /// <summary>
        /// Creates a new key when none is given; passing an existing key replaces that entry.
        /// Temporary values use a 5-minute sliding expiry, others the session timeout. The key is
        /// returned so the caller can read the value back with GetCachedValue.
        /// </summary>
        internal Guid SetCachedValue(object value, bool temp, Guid? key = null)
        {
            Guid result = key ?? Guid.NewGuid();
            // Set the data into Cache
            var expiration =
                temp ? TimeSpan.FromMinutes(5) : LoginService.SessionTimeout;

            SetCachedValue(result, value, expiration);
            return result;
        }

        /// <summary>
        /// Only logs why an entry left the cache; it does not restore it.
        /// </summary>
        static void DashboardCacheRemovedCallback(String key, object value, CacheItemRemovedReason reason)
        {
            switch (reason)
            {
                case CacheItemRemovedReason.DependencyChanged:
                    Log($"Cache key: {key} has been removed. (DependencyChanged)", null, ELogMessageType.Info);
                    break;
                case CacheItemRemovedReason.Expired:
                    Log($"Cache key: {key} has expired!", null, ELogMessageType.Info);
                    break;
                case CacheItemRemovedReason.Removed:
                    Log($"Cache key: {key} has been removed.", null, ELogMessageType.Info);
                    break;
                case CacheItemRemovedReason.Underused:
                    Log($"Cache key: {key} has been removed to free system memory!", null, ELogMessageType.Info);
                    break;
            }
        }

        private static void SetCachedValue(Guid key, object value, TimeSpan expiration)
        {
            if (HttpRuntime.Cache != null)
            {
                // The lookup only chooses the log wording between a new entry and a replacement.
                Logger.DebugFormat("Inserting cache value: key = {0}, expiration = {1}, {2}", key, expiration,
                    HttpRuntime.Cache[key.ToString()] == null ? "creating new" : "replacing");
                // Insert overwrites an existing entry. Sliding expiration removes an item only
                // after it has gone unread for the whole span, and NotRemovable keeps it from
                // being trimmed early to free memory.
                HttpRuntime.Cache.Insert(key.ToString(), value, null,
                    Cache.NoAbsoluteExpiration, expiration, CacheItemPriority.NotRemovable,
                    DashboardCacheRemovedCallback);
            }
        }

        #endregion Cache

        internal ProjectStorageHolder GetProjectHolder(ComponentToken token)
        {
            return DocumentProvider.GetHolder(token);
        }

        /// <summary>
        /// A null session throws instead of failing later on session.Id.
        /// </summary>
        internal Project GetProject(Guid projectId, Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            return GetProject(projectId, session.Id);
        }

        /// <summary>
        /// Loads the project's storage holder and builds file-path settings rooted in the tenant's
        /// folder. The session decides whether full paths are allowed.
        /// </summary>
        internal Project GetProject(Guid projectId, Guid sessionId)
        {
            var holder = DocumentProvider.GetHolder(new ComponentToken(sessionId, projectId));
            var isAllowFullPath = IsAllowFullPath(sessionId);
            var tenantFolderProvider = GlobalServiceProvider.GetService<ITenantFolderProvider>();
            var filePathSettings = FilePathSettings.Create(holder.Project, tenantFolderProvider.GetFolderForTenant(holder.Project.TenantId), true, isAllowFullPath);
            return CreateProject(holder, filePathSettings);
        }

        /// <summary>
        /// Accepts null settings; the Project then gets null for its file-path settings.
        /// </summary>
        public static Project CreateProject(ProjectStorageHolder holder, IFilePathSettings filePathSettings = null)
        {
            if (holder == null)
            {
                throw new ArgumentNullException(nameof(holder));
            }
            return new Project(holder.Project, holder.Work, holder.LocalizationTables, filePathSettings);
        }

        /// <summary>
        /// Gets the cached instance of a data service.
        /// </summary>
        /// <value>The instance.</value>
        internal static WebServiceProvider Instance
        {
            // Double-checked locking creates a single shared instance. Every access then goes
            // through CheckForInit, so reading Instance can block until start-up ends or throw
            // after the timeout.
            get
            {
                if (_instance == null)
                {
                    lock (SyncStaticObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new WebServiceProvider();
                        }
                    }
                }
                _instance.CheckForInit();
                return _instance;
            }
        }
        #endregion Properties

        /// <summary>
        /// Logs in, copies the readers-cache setting onto the user and sets the user's culture,
        /// then saves the session to the database. The session is saved even when user is null.
        /// Database errors are logged and replaced with a generic exception that has no inner
        /// details. Other errors are rethrown unchanged.
        /// </summary>
        internal Guid Login(ParametersDictionary parameters, out User user)
        {
            try
            {
                var guid = LoginService.LoginProvider.Login(parameters, out user);
                if (user != null)
                {
                    user.IsReadersCacheEnabled =
                        DataProcessingSettings.IsReadersCacheEnabled(DataProcessingSettings.Instance);
                    this.InitUserCulture(user, guid, this.GetUserLocale(user, parameters, guid));
                }
                LoginService.SaveSessionToDB(guid, user);
                return guid;
            }
            catch (DbException exc)
            {
                Log("Could not login user.", exc, ELogMessageType.Error);
                throw new Exception("Could not login user.");
            }
            catch (Exception exc)
            {
                Log("Could not login user.", exc, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Changes the password and starts a session. It then passes the change to the scheduler
        /// and the file processor. Failures in those two steps are only logged, so the login still
        /// succeeds. Culture setup and session saving follow, as in Login.
        /// </summary>
        internal Guid ChangePassword(ParametersDictionary parameters, String password, out User user)
        {
            try
            {
                Log("Trying to login user with change password.", null, ELogMessageType.Debug);
                var val = LoginService.ChangePassword(parameters, password);
                var guid = val.Item1;
                user = val.Item2;
                // One change entry: the account from the password change, the new password, the
                // fourth value of the result, and the user's login.
                var changes = new List<Tuple<InsightUser, String, String, String>>
                    {Tuple.Create(val.Item3, password, val.Item4, user.Login)};
                try
                {
                    SchedulerProvider.ChangePassword(guid, changes);
                }
                catch (Exception e)
                {
                    Logger.Error($"Could not change password in the scheduler for the user '{user?.Login}", e);
                }
                try
                {
                    ChangeFileProcessorPassword(guid, changes);
                }
                catch (Exception e)
                {
                    Logger.Error($"Could not change File Processor password for user '{user?.Login}", e);
                }

                if (user != null)
                {
                    user.IsReadersCacheEnabled =
                        DataProcessingSettings.IsReadersCacheEnabled(DataProcessingSettings.Instance);
                    this.InitUserCulture(user, guid, this.GetUserLocale(user, parameters, guid));
                }
                LoginService.SaveSessionToDB(guid, user);
                return guid;
            }
            catch (Exception exc)
            {
                Log("Could not login user with change password.", exc, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Builds the culture from the locale, then merges the input formats of the user's default
        /// date-time format, chosen from all DateTimeFormat objects the session can see.
        /// </summary>
        private void InitUserCulture(User user, Guid sessionId, string locale)
        {
            user.UserCultureInfo = new UserCultureInfo(locale);
            var result = this.LoginService.GetAllObjects<DateTimeFormat>(sessionId, false, null);
            var defaultFormat = user.GetDefaultDateTimeFormat(result);
            user.UserCultureInfo.Merge(defaultFormat.InputFormats);
        }

        /// <summary>
        /// Admin, Mobile, Portal, Insight and DataLoad share the dashboard-settings locale, and
        /// Viewer has its own lookup. Any other application type gets "en-us".
        /// </summary>
        private string GetUserLocale(User user, ParametersDictionary parameters, Guid sessionId)
        {
            string locale;
            switch (parameters.ApplicationType)
            {
                case EApplicationType.Admin:
                case EApplicationType.Mobile:
                case EApplicationType.Portal:
                case EApplicationType.Insight:
                case EApplicationType.DataLoad:
                    locale = this.GetInsightLocale(parameters, sessionId, user);
                    break;
                case EApplicationType.Viewer:
                    locale = this.GetViewerLocale(user, parameters, sessionId);
                    break;
                default:
                    locale = "en-us";
                    break;
            }
            return locale;
        }

        /// <summary>
        /// Reads InsightLocale from the DashboardSettings document, creating the document when
        /// missing. If the locale is empty, "en-us" is stored and saved on behalf of the logging-in
        /// user, so later logins read it directly.
        /// </summary>
        private string GetInsightLocale(ParametersDictionary parameters, Guid sessionId, User user)
        {
            var storage = this.LoginService.GetStorage(sessionId, (string)null);
            var settings = storage.LoadOrCreateDocument<DashboardSettings>();
            var locale = settings.InsightLocale;
            if (string.IsNullOrEmpty(locale))
            {
                locale = "en-us";
                settings.InsightLocale = locale.ToLower();
                storage.SaveDocument(settings, user);
            }
            return locale;
        }
    }
}
