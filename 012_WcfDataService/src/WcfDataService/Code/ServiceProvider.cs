/*
 * Builds and holds the data service's single shared provider, tracks whether projects are in
 * Normal, Edit or Restore status, decides whether a call may go ahead for a given application
 * type, and logs users in. Init runs once, from the lazy Instance getter, and creates the
 * providers in a set order. LoginService and DocumentProvider are taken from
 * WebServiceProvider.Instance, so both providers see the same sessions and project storages. On
 * Azure or with load balancing, a timer rereads the status from the database, and ChangeStatus
 * turns document storage caching off or on to match it. WriteStatus stops the schedulers, saves
 * and applies a new status, and restarts them for Normal or Edit. The CheckStatus overloads are
 * the checks that callers make before doing any work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Data.Common;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel.Activation;
using System.Collections.Concurrent;
using WcfDataService.Code.ImportExport;
using WcfDataService.Code.InsightService;
using IxbeDor.Insight.DataService.Code.InsightService;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.Document;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using ParametersDictionary = IxbeDor.Insight.DataDefs.AuthenticationCore.ParametersDictionary;
using IxbeDor.Insight.DataService;
using IxbeDor.Insight.DataService.Code;
using DataProcessingSettings = IxbeDor.Insight.DataService.DataProcessingSettings;
using Task = System.Threading.Tasks.Task;
using SessionHelper = IxbeDor.Insight.InsightDataBaseManager.Authentication.SessionHelper;

namespace WcfDataService.Code
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public partial class ServiceProvider : IServiceProvider, IDisposable, IProgramType
    {
        /// <summary>
        /// Created lazily by Instance under a double-checked lock.
        /// </summary>
        static ServiceProvider _instance;
        /// <summary>
        /// Exists only when running on Azure or with load balancing; each tick calls
        /// CheckProjectState.
        /// </summary>
        static System.Timers.Timer _timer;
        private SchedulerProvider _schedulerProvider;
        private Projects.ProjectProvider _projectProvider;
        private IxbeDor.Insight.DataService.Code.PublishProvider _publishProvider;

        public SnapshotClient SnapshotClient { get; private set; }

        /// <summary>
        /// Instance normally calls this constructor; all setup happens in Init.
        /// </summary>
        internal ServiceProvider()
        {
            Init();
        }

        /// <summary>
        /// Order matters: LoginService must be set before the SETTINGS query and the storage reads,
        /// and LoadBalancerProvider must be decided before LoadBalancingEnabled is used for the
        /// timer and load balancer setup at the end.
        /// </summary>
        protected virtual void Init()
        {
            // Sets an Oracle client environment variable for the whole process before any database
            // work starts.
            Environment.SetEnvironmentVariable("ORA_NCHAR_LITERAL_REPLACE", "TRUE");
            FileDataProvider.SetCurrentAssemblyPath(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath, true);
            log4net.Config.XmlConfigurator.Configure();
            // Registered globally, so any code that resolves these interfaces through
            // GlobalServiceProvider gets these instances.
            IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService<IDataAccessService>(new DirectDataAccessService());
            IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService<IShapefileHelper>(new ShapefileHelper());
            Log(String.Format("'{0}' is started.", "Insight Component Data Service"), null, ELogMessageType.Info);
            Log("Initializing component data service...", null, ELogMessageType.Debug);

            // LoginService is set first because the later steps use its connection and cache; it is the
            // web service provider's, so both providers know the same sessions.
            LoginService = WebServiceProvider.Instance.LoginService;

            ISchedulerConfigurationProvider configurationProvider;
            IxbeDor.Insight.Common.GlobalServiceProvider.TryGetService(out configurationProvider);
            // With the concrete SchedulerConfigurationProvider registered, load balancing depends
            // on a database setting. With no provider registered, or a different type, the else
            // branch always enables it.
            if (configurationProvider is SchedulerConfigurationProvider)
            {
                // Builds SELECT VALUE FROM SETTINGS WHERE SETTINGNAME = 'HighAvailabilityEnabled',
                // run against the tenant admin connection.
                IxbeDor.Insight.DBCore.SQLLayer.Select select = new IxbeDor.Insight.DBCore.SQLLayer.Select("SETTINGS", new[] { "VALUE" });
                select.Where = new SQLMathExpression(
                    new SQLColumn(select.From, "SETTINGNAME"),
                    SQLOperator.Equal, new SQLConstant("HighAvailabilityEnabled"));

                var result = SQLQueryExecutor.ExecuteScalar(LoginService.TenantAdminConnection, select);
                // The comparison ignores case, so "TRUE" enables load balancing but "1" or "yes"
                // does not. No row gives null, so LoadBalancerProvider stays null and
                // LoadBalancingEnabled is false.
                if (result != null && "true".Equals(result.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    LoadBalancerProvider = new LoadBalancerProvider(this);
                }
            }
            else
            {
                LoadBalancerProvider = new LoadBalancerProvider(this);
            }

            // Reads every SQLFunctionDocument from the storage returned for a null project name
            // and hands them to the query template loader before any provider is built.
            var additionalSQLFunctions = LoginService.GetStorage((string)null).GetAllDocuments<SQLFunctionDocument>();
            QueryTemplateLoader.Instance.SetAdditionSQlFunction(additionalSQLFunctions);
            CommonDataProvider = new CommonDataProvider(WebServiceProvider.Instance);
            ImportExportProvider = new ImportExportProvider(WebServiceProvider.Instance);
            LogProvider = new LogProvider();
            // The web service provider's, so both providers read and write the same project storages (and caches).
            DocumentProvider = WebServiceProvider.Instance.DocumentProvider;
            // Picked once at startup from the data processing settings; a later change to the
            // setting has no effect until the service restarts.
            ReadersCache = DataProcessingSettings.IsReadersCacheEnabled(DataProcessingSettings.Instance) ? (IReadersCache)new ReadersCache() : ReadersCacheExtensions.Empty();
            EditDataProvider = new EditDataProvider();
            DataProcessingService = new DataProcessingService(this);
            ProfilerService = new ProfilerService();
            _schedulerProvider = new SchedulerProvider(this);
            _projectProvider = new Projects.ProjectProvider(WebServiceProvider.Instance);
            _publishProvider = new IxbeDor.Insight.DataService.Code.PublishProvider(WebServiceProvider.Instance);
            DataLoadProvider = new DataLoadProvider(WebServiceProvider.Instance);
            SnapshotClient = new SnapshotClient(WebServiceProvider.Instance, false);
            // Registered only after every provider property is set, so code that resolves
            // IProgramType gets a fully built instance.
            IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService<IProgramType>(this);

            // Both tasks are started and not awaited, so Init finishes without waiting for them,
            // and nothing here observes their exceptions.
            Task.Run(() => InitializeProfilerService());

            Task.Run(() => UpdateMasterNode(null, false, default(Guid)));
            // The first CheckProjectState call runs synchronously, so _projectStatus matches the
            // database before any request comes in. The interval setting is in seconds and is
            // multiplied by 1000 for the timer; for example "30" gives 30000 ms. A non-numeric
            // value makes double.Parse throw, and Init fails.
            if (IxbeDor.Insight.Common.SettingsManager.Instance.IsAzure || LoadBalancingEnabled)
            {
                CheckProjectState(null, null);
                _timer = new System.Timers.Timer(double.Parse(IxbeDor.Insight.Common.SettingsManager.GetSetting("Insight.DataService.UpdateServerInterval")) * 1000);
                _timer.Elapsed += CheckProjectState;
                _timer.Enabled = true;
                _timer.Start();
            }
            // Runs last, after the status polling is in place.
            if (LoadBalancingEnabled)
            {
                LoadBalancerProvider.Init();
            }
            Log("End of initializing component data service...", null, ELogMessageType.Debug);
        }

        /// <summary>
        /// Timer handler, also called once from Init. It holds an upgradeable read lock while it
        /// compares the database status with the in-memory one. It takes the write lock only when
        /// the two differ, so storage caches are cleared only on a real change.
        /// </summary>
        private void CheckProjectState(object sender, ElapsedEventArgs e)
        {
            using (var upgradeableRead = _statusLock.LockUpgradeableRead())
            {
                var mode = ReadStatus();
                if (_projectStatus != mode)
                {
                    using (var write = _statusLock.LockWrite())
                    {
                        ChangeStatus(mode);
                    }
                }
            }
        }

        /// <summary>
        /// Callers must hold the write lock on _statusLock; both callers do. Restore turns storage
        /// caching off, and Edit or Normal turns it back on, with the caches cleared either way.
        /// Any other status only updates the field.
        /// </summary>
        private void ChangeStatus(EProjectStatus status)
        {
            Logger.Error($"Set mode to {status}");
            _projectStatus = status;
            // Applies to the storage for a null project name and then to every project holder. A
            // failure on one project is logged and the rest still run, but a failure on the
            // null-name storage is not caught here.
            var setCache = new Action<bool>((b) =>
            {
                (LoginService.GetStorage((string)null) as IxbeDor.Insight.Storage.Repository.DirectDocumentStorage)?.SetDoNotUseCache(b);
                LoginService.GetStorage((string)null).ClearCache();
                DocumentProvider.GetHandlers().ForEach(holder =>
                {
                    try
                    {
                        (holder.Work as IxbeDor.Insight.Storage.Repository.DirectDocumentStorage)?.SetDoNotUseCache(b);
                        holder.Work.ClearCache();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn($"Can`t change mode for project {holder.Project.Name}", ex);
                    }
                });
            });
            if (status == EProjectStatus.Restore)
            {
                setCache(true);
            }
            else if (status == EProjectStatus.Edit || status == EProjectStatus.Normal)
            {
                setCache(false);
            }
        }

        /// <summary>
        /// Static view of the in-memory status; CheckStatus reads it under a read lock.
        /// </summary>
        public static EProjectStatus ProjectStatus => _projectStatus;

        /// <summary>
        /// The database is read only when running on Azure or with load balancing; otherwise the
        /// status is always Normal. An empty value also gives Normal; an unparseable name or any
        /// read error keeps the last known status.
        /// </summary>
        public EProjectStatus ReadStatus()
        {
            try
            {
                if (IxbeDor.Insight.Common.SettingsManager.Instance.IsAzure || LoadBalancingEnabled)
                {
                    ConnectionInformation connection = LoginService.TenantAdminConnection;
                    string result = PropertyManager.GetProperty("Status", connection);
                    if (!String.IsNullOrEmpty(result))
                    {
                        // Enum.Parse is case-sensitive, so "Edit" parses while "edit" throws and
                        // falls to the catch, which returns the last known status. A numeric
                        // string such as "2" also parses, even if no member has that value.
                        return (EProjectStatus)Enum.Parse(typeof(EProjectStatus), result);
                    }
                }
                return EProjectStatus.Normal;
            }
            catch (Exception ex)
            {
                Logger.Error("Can`t read status.", ex);
            }
            return _projectStatus;
        }

        /// <summary>
        /// The steps run in this order: gather scheduler endpoints, stop them all, save and apply
        /// the status, then restart them only for Normal or Edit. Restore leaves the schedulers
        /// stopped. A project whose scheduler configuration can't be read is logged and left out.
        /// </summary>
        public void WriteStatus(ComponentToken token, EProjectStatus status)
        {
            HashSet<string> hosts = new HashSet<string>();
            Dictionary<SchedulerConfiguration, string> adapters = new Dictionary<SchedulerConfiguration, string>();

            foreach (var holder in DocumentProvider.GetHandlers())
            {
                try
                {
                    IDocumentStorage storage = holder.Work;
                    var sc = IxbeDor.Insight.Common.GlobalServiceProvider.GetService<ISchedulerConfigurationProvider>().GetSchedulerSettings(token, storage).Configuration;
                    // Deduplicates by endpoint. If two projects both use host "s" on port 9000,
                    // only the first project is recorded, that scheduler gets one command, and a
                    // failure is reported under the first project's name.
                    string key = sc.Host + ":" + sc.Port;
                    if (!hosts.Contains(key))
                    {
                        adapters.Add(sc, holder.Project.Name);
                        hosts.Add(key);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn("Can`t read scheduler configuration", ex);
                }
            }

            try
            {
                SendCommand(adapters, new ActionCommand(SchedulerServiceAction.Stop));
            }
            catch (Exception ex)
            {
                Logger.Error("Can`t send command to the scheduler", ex);
            }

            ConnectionInformation connection = LoginService.TenantAdminConnection;
            Logger.ErrorFormat("Switch to {0} mode. Connection={1}", status, connection);
            // The database write and the in-memory change happen under one write lock. CheckStatus
            // readers never see them half done, and the next timer tick finds the database already
            // matching, so it changes nothing.
            using (var write = _statusLock.LockWrite())
            {
                PropertyManager.SetProperty("Status", status.ToString(), connection);
                ChangeStatus(status);
            }

            // Any other status, Restore included, leaves the schedulers stopped until a later
            // WriteStatus call with Normal or Edit.
            if (status == EProjectStatus.Normal || status == EProjectStatus.Edit)
            {
                try
                {
                    SendCommand(adapters, new ActionCommand(SchedulerServiceAction.Start));
                }
                catch (Exception ex)
                {
                    Logger.Error("Can`t send command to the scheduler", ex);
                }
            }
        }

        /// <summary>
        /// Each send is caught on its own, so one scheduler that can't be reached does not keep the
        /// others from getting the command.
        /// </summary>
        private static void SendCommand(Dictionary<SchedulerConfiguration, string> adapters, TransportCommand command)
        {
            foreach (var adapter in adapters)
            {
                try
                {
                    SchedulerProvider.SendCommand(adapter.Key, command);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Command to scheduler was not sent for project " + adapter.Value, ex);
                }
            }
        }

        /// <summary>
        /// Checks the application type and status only, with no category rules.
        /// </summary>
        public EApplicationType CheckStatus(ComponentToken token, params EApplicationType[] types)
            => CheckStatus(token, null as string, EOpeartionType.Read, types);
        /// <summary>
        /// Wraps a single category in an array; a null category skips the rule check.
        /// </summary>
        public EApplicationType CheckStatus(ComponentToken token, string categories, EOpeartionType operation, params EApplicationType[] types)
            => CheckStatus(token, categories == null ? null as IEnumerable<string> : new[] { categories }, operation, types);

        /// <summary>
        /// Admin sessions return at once and skip type, category and status checks. An empty types
        /// array allows every application type. Each category must have a rule for the session's
        /// type whose operation is either Write or the requested one, so Write covers both. For
        /// example, a Read rule with a Write request throws, and a Write rule with a Read request
        /// passes. An unknown category throws.
        /// </summary>
        public EApplicationType CheckStatus(ComponentToken token, IEnumerable<string> categories = null, EOpeartionType operation = EOpeartionType.Read, params EApplicationType[] types)
        {
            var session = GetSession(token.SessionId);
            EApplicationType type = session.ApplicationType;
            if (type == EApplicationType.Admin)
            {
                return type;
            }
            if (!types.Contains(type) && types.Length > 0)
            {
                // Frame 0 is this method, so the loop walks up to the first frame not named
                // CheckStatus to put the caller's name in the message. If every frame is
                // CheckStatus, the last frame is used.
                System.Diagnostics.StackFrame callStack = null;
                var stackTrace = new System.Diagnostics.StackTrace(true);
                for (int i = 0; i < stackTrace.FrameCount; i++)
                {
                    callStack = stackTrace.GetFrame(i);
                    if (callStack.GetMethod().Name != nameof(CheckStatus))
                        break;
                }

                throw new Exception($"'{callStack?.GetMethod()?.Name}' method is not allowed for this application type '{type}'");
            }
            if (categories != null)
            {
                foreach (var category in categories)
                {
                    List<DocumentRule> rules;
                    if (DocumentConstants.Rules.TryGetValue(category, out rules))
                    {
                        DocumentRule ruleforapp = rules.Find(rule => rule.ApplicationType == type);
                        if (ruleforapp == null || (ruleforapp.OpeartionType != EOpeartionType.Write && ruleforapp.OpeartionType != operation))
                        {
                            throw new Exception(String.Format("Can`t {0} the document with the category of '{1}' for the application {2}", operation, category, type));
                        }
                    }
                    else
                    {
                        throw new Exception(String.Format("Category {0} not found", category));
                    }
                }
            }
            // Runs the status check only after the type and category checks pass.
            CheckStatus(type);
            return type;
        }

        /// <summary>
        /// InsightAdmin, InsightWebParsingService and DBUpdater return without any check. Server,
        /// InsightDataMart and SqlService read the status from the database each time. Every other
        /// type uses the in-memory status under a read lock, which is updated from the database
        /// only when the timer runs.
        /// </summary>
        public void CheckStatus(EApplicationType type)
        {
            switch (type)
            {
                case EApplicationType.InsightAdmin:
                    return;
                case EApplicationType.InsightWebParsingService:
                    return;
                case EApplicationType.DBUpdater:
                    return;
            }

            EProjectStatus? mode;
            if (type == EApplicationType.Server ||
                type == EApplicationType.InsightAdmin ||
                type == EApplicationType.InsightDataMart ||
                type == EApplicationType.SqlService)
            {
                mode = ReadStatus();
            }
            else
            {
                using (_statusLock.LockRead())
                {
                    mode = ProjectStatus;
                }
            }
            if (mode.HasValue)
            {
                switch (mode)
                {
                    // Only the listed types get through during Restore; for example a Viewer
                    // session throws ProjectUnavailableException. The log line calls ReadStatus
                    // again, so it can show a newer database value than the one that was checked.
                    case EProjectStatus.Restore:
                        if (type != EApplicationType.SchedulerService
                            && type != EApplicationType.InsightAdmin
                            && type != EApplicationType.Admin
                            && type != EApplicationType.InsightDataMart
                            && type != EApplicationType.SqlService
                            && type != EApplicationType.Server
                            && type != EApplicationType.Maintenance)
                        {
                            Logger.ErrorFormat("This project is currently down for maintenance. Please check back later. Mode={0} application type={1} read mode from database={2}", mode, type,
                                ReadStatus());
                            throw new ProjectUnavailableException("This project is currently down for maintenance. Please check back later.");
                        }
                        break;
                    // Edit blocks only Server, InsightAdmin and SqlService; other types, such as
                    // Viewer, continue. Normal, and any status not matched here, lets every type
                    // through.
                    case EProjectStatus.Edit:
                        if (type == EApplicationType.Server || type == EApplicationType.InsightAdmin || type == EApplicationType.SqlService)
                        {
                            Logger.ErrorFormat("Enter in the edit mode. Mode={0} application type={1} read mode from database={2}", mode, type, ReadStatus());
                            throw new ProjectUnavailableException("Enter in the edit mode");
                        }
                        break;
                }
            }
        }

        internal IReadersCache ReadersCache { get; private set; }
        internal EditDataProvider EditDataProvider { get; private set; }
        internal DataProcessingService DataProcessingService { get; private set; }
        internal ProfilerService ProfilerService { get; private set; }
        internal InsightServiceProvider LoginService { get; set; }
        internal LoadBalancerProvider LoadBalancerProvider { get; private set; }
        /// <summary>
        /// True only when Init created a LoadBalancerProvider.
        /// </summary>
        internal bool LoadBalancingEnabled => LoadBalancerProvider != null;
        internal CommonDataProvider CommonDataProvider { get; private set; }
        internal ImportExportProvider ImportExportProvider { get; private set; }
        internal LogProvider LogProvider { get; private set; }
        internal DocumentProvider DocumentProvider { get; set; }
        internal SchedulerProvider SchedulerProvider => _schedulerProvider;
        public Projects.ProjectProvider ProjectProvider => _projectProvider;
        public IxbeDor.Insight.DataService.Code.PublishProvider PublishProvider => _publishProvider;
        internal DataLoadProvider DataLoadProvider { get; set; }

        /// <summary>
        /// The Guid's string form is the cache key. Returns null when the entry is missing or
        /// expired, or when there is no HttpRuntime cache.
        /// </summary>
        public object GetCachedValue(Guid key)
        {
            object cachedValue = null;
            if (System.Web.HttpRuntime.Cache != null)
            {
                cachedValue = System.Web.HttpRuntime.Cache[key.ToString()];
            }
            return cachedValue;
        }

        private void RemoveCachedValue(Guid key)
        {
            if (System.Web.HttpRuntime.Cache != null)
            {
                System.Web.HttpRuntime.Cache.Remove(key.ToString());
            }
        }

        /// <summary>
        /// Temporary values expire after 5 idle minutes, the rest after the session timeout.
        /// Passing an existing key replaces that entry; the key is returned for later
        /// GetCachedValue or RemoveCachedValue calls.
        /// </summary>
        internal Guid SetCachedValue(object value, bool temp, Guid? key = null)
        {
            Guid cacheId = key ?? Guid.NewGuid();
            SetCachedValue(cacheId, value, temp ? TimeSpan.FromMinutes(5) : LoginService.SessionTimeout);
            return cacheId;
        }

        private static void SetCachedValue(Guid key, object value, TimeSpan expiration)
        {
            if (System.Web.HttpRuntime.Cache != null)
            {
                Logger.DebugFormat("Inserting cache value: key = {0}, expiration = {1}, {2}", key, expiration, System.Web.HttpRuntime.Cache[key.ToString()] != null ? "replacing" : "creating new");

                // Uses sliding expiration only, with no absolute limit. NotRemovable priority asks
                // the cache not to scavenge the item under memory pressure, and removals are
                // reported to the callback below.
                System.Web.HttpRuntime.Cache.Insert(key.ToString(), value, null,
                    System.Web.Caching.Cache.NoAbsoluteExpiration, expiration,
                    System.Web.Caching.CacheItemPriority.NotRemovable, DashboardCacheRemovedCallback);
            }
        }

        /// <summary>
        /// Only logs why an entry left the cache, once for each of the four removal reasons.
        /// </summary>
        private static void DashboardCacheRemovedCallback(string key, object value,
        System.Web.Caching.CacheItemRemovedReason reason)
        {
            switch (reason)
            {
                case System.Web.Caching.CacheItemRemovedReason.Expired:
                    Log(String.Format("Cache key: {0} has expired!", key), null, ELogMessageType.Info);
                    break;

                case System.Web.Caching.CacheItemRemovedReason.Underused:
                    Log(String.Format("Cache key: {0} has been removed to free system memory!", key), null, ELogMessageType.Info);
                    break;

                case System.Web.Caching.CacheItemRemovedReason.Removed:
                    Log(String.Format("Cache key: {0} has been removed.", key), null, ELogMessageType.Info);
                    break;

                case System.Web.Caching.CacheItemRemovedReason.DependencyChanged:
                    Log(String.Format("Cache key: {0} has been removed. (DependencyChanged)", key), null, ELogMessageType.Info);
                    break;
            }
        }

        internal ProjectStorageHolder GetProjectHolder(ComponentToken token)
        {
            return DocumentProvider.GetHolder(token);
        }

        /// <summary>
        /// Checks for a null session up front, so the error names the argument instead of failing
        /// on session.Id.
        /// </summary>
        internal IxbeDor.Insight.DataProcessing.Project GetProject(Guid projectId, Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            return GetProject(projectId, session.Id);
        }
        internal IxbeDor.Insight.DataProcessing.Project GetProject(Guid projectId, Guid sessionId)
        {
            var holder = DocumentProvider.GetHolder(new ComponentToken(sessionId, projectId));
            return CreateCheckedProject(holder);
        }

        /// <summary>
        /// Both database versions are checked before the Project is built from the holder's
        /// project, working storage and localization tables.
        /// </summary>
        public static IxbeDor.Insight.DataProcessing.Project CreateCheckedProject(ProjectStorageHolder holder)
        {
            if (holder == null)
            {
                throw new ArgumentNullException(nameof(holder));
            }

            DBVersion.CheckVersion(EDBType.Meta, holder.GetMetaVersion());
            DBVersion.CheckVersion(EDBType.Data, holder.GetDataVersion());
            return new IxbeDor.Insight.DataProcessing.Project(holder.Project, holder.Work, holder.LocalizationTables);
        }

        /// <summary>
        /// The lock makes concurrent first calls create only one instance, and the first access
        /// runs the full Init. If the constructor throws, _instance stays null and the next access
        /// tries again.
        /// </summary>
        internal static ServiceProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncStaticObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new ServiceProvider();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Checks the status before the login attempt, except for InsightAdmin. The session is
        /// saved to the database even when no user comes back. A DbException is logged and replaced
        /// with a generic exception that carries no inner exception; any other exception is
        /// rethrown as it is.
        /// </summary>
        internal Guid Login(ParametersDictionary parameters, out User user)
        {
            try
            {
                if (parameters.ApplicationType != EApplicationType.InsightAdmin)
                {
                    CheckStatus(parameters.ApplicationType);
                }
                var result = LoginService.LoginProvider.Login(parameters, out user);

                if (user != null)
                {
                    user.IsReadersCacheEnabled = DataProcessingSettings.IsReadersCacheEnabled(DataProcessingSettings.Instance);
                    InitUserCulture(user, result, GetUserLocale(user, parameters, result));
                }

                SessionHelper.SaveSessionToDB(result);
                return result;
            }
            catch (DbException ex)
            {
                Log("Couldn't login user.", ex, ELogMessageType.Error);
                throw new Exception("Couldn't login user.");
            }
            catch (Exception ex)
            {
                Log("Couldn't login user.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Item1 is the new session token and Item2 the user; Item3 and Item4 are passed on to the
        /// scheduler along with the new password and login. A scheduler failure is only logged and
        /// does not stop the password change or the login.
        /// </summary>
        internal Guid ChangePassword(ParametersDictionary parameters, String password, out User user)
        {
            try
            {
                Log("Trying to login user with change password.", null, ELogMessageType.Debug);
                var result = LoginService.ChangePassword(parameters, password);
                var token = result.Item1;
                user = result.Item2;

                try
                {
                    SchedulerProvider.ChangePassword(token, new[] { Tuple.Create(result.Item3, password, result.Item4, user?.Login) }.ToList());
                }
                catch (Exception ex)
                {
                    Logger.Error($"Couldn't change password in the scheduler for the user '{user?.Login}", ex);
                }

                if (user != null)
                {
                    user.IsReadersCacheEnabled = DataProcessingSettings.IsReadersCacheEnabled(DataProcessingSettings.Instance);
                    InitUserCulture(user, token, GetUserLocale(user, parameters, token));
                }

                SessionHelper.SaveSessionToDB(token);
                return token;
            }
            catch (Exception ex)
            {
                Log("Couldn't login user with change password.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Builds the culture from the locale, then adds the input formats of the user's default
        /// date-time format, chosen from those loaded for this session.
        /// </summary>
        private void InitUserCulture(User user, Guid sessionId, string locale)
        {
            user.UserCultureInfo = new UserCultureInfo(locale);
            var dateTimeFormats = LoginService.GetAllObjects<DateTimeFormat>(sessionId, false);
            DateTimeFormat userFormat = user.GetDefaultDateTimeFormat(dateTimeFormats);
            user.UserCultureInfo.Merge(userFormat.InputFormats);
        }

        /// <summary>
        /// Server-side and admin types read the locale from the Insight object settings, and Viewer
        /// uses its own lookup. Every other type gets "en-us".
        /// </summary>
        private string GetUserLocale(User user, ParametersDictionary parameters, Guid sessionId)
        {
            var type = parameters.ApplicationType;
            switch (type)
            {
                case EApplicationType.InsightAdmin:
                case EApplicationType.SqlService:
                case EApplicationType.Server:
                case EApplicationType.InsightDataMart:
                case EApplicationType.InsightWebParsingService:
                    return GetInsightLocale(parameters, sessionId, user);
                case EApplicationType.Viewer:
                    return GetViewerLocale(user, parameters, sessionId);
                default:
                    return "en-us";
            }
        }

        /// <summary>
        /// First() throws when the cache has no InsightObjectsSettings document for this user. An
        /// empty locale is replaced with "en-us", which is saved back, so the next login reads it
        /// from the document.
        /// </summary>
        private string GetInsightLocale(ParametersDictionary parameters, Guid sessionId, User user)
        {
            var insightServiceCache = LoginService.GetServiceCache(sessionId);
            var insightObjectSettings = InsightObjectFactory.FilterDocuments<InsightObjectsSettings>(user, insightServiceCache).First();
            var locale = insightObjectSettings.GetValue<string>("InsightLocale", null);
            if (String.IsNullOrEmpty(locale))
            {
                locale = "en-us";
                insightObjectSettings.SetValue("InsightLocale", locale.ToLower());
                insightServiceCache.SaveDocument(insightObjectSettings, user);
            }
            return locale;
        }
    }
}
