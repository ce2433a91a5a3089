/*
 * Runs the service either against a single admin database or, in multi tenant mode, against a
 * shared tenant admin database plus one admin database per tenant. The mode is chosen in Init by
 * whether the master connection string setting is non-empty. Init checks and updates database
 * versions and builds one document storage per tenant inside an ITenantStorage. Request methods
 * then resolve a session and pick a storage or connection from the user, where the fixed MTAdminId
 * user reaches the tenant admin storage unless a tenant id is given. Audit and named-user records
 * wait in two static queues that a shared timer flushes to the database in batches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using log4net;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Logs;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Document;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.LicenseManagement;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataService.Code.Tenants;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings;
using IxbeDor.Insight.Storage.Repository;
using WcfDataService;
using WcfDataService.Code;
using WcfDataService.Code.InsightService;
using Microsoft.WindowsAzure.ServiceRuntime;
using Role = IxbeDor.Insight.DataDefs.AuthenticationCore.Role;

namespace IxbeDor.Insight.DataService.Code.InsightService
{
	/// <summary>
	/// Registers itself as the global ITenantFolderProvider during Init, so other components reach
	/// GetFolderForTenant through this instance. Dispose disposes every tenant cache that the
	/// tenant storage holds.
	/// </summary>
	internal class InsightServiceProvider : IDisposable, ITenantFolderProvider
	{
	    /// <summary>
	    /// Created in the constructor with this instance. Init calls Initialize on it with the
	    /// session timeout and load balancing flag before any session is stored.
	    /// </summary>
	    readonly SessionHelper _helper;
		/// <summary>
		/// Init starts it from settingsManager.IsAzure and then ORs in
		/// DashboardSettings.HighAvailabilityEnabled from the admin storage, so either source can
		/// switch it on. The final value is pushed into the storages and the session helper.
		/// </summary>
		private bool _loadBalancingEnabled;
        /// <summary>
        /// In single tenant mode this is the one admin database. In multi tenant mode it is the
        /// shared database that holds the Tenant documents, the AdminPassword properties and the
        /// SessionsForTenant table.
        /// </summary>
        protected ConnectionInformation _tenantAdminConnection;
		private bool _isMultiTenantMode;

        /// <summary>
        /// Init assigns this only in the multi tenant branch. GetStorage hands it out for empty
        /// tenant ids and for the MTAdminId user when no tenant is named.
        /// </summary>
        protected IDocumentStorage _tenantAdminStorage;
        private IDocumentProvider _tenantAdminProvider;

	    /// <summary>
	    /// Period of the shared timer that flushes queued audit and named-user records and sends
	    /// licence notifications.
	    /// </summary>
	    private static readonly TimeSpan DashboardAuditFrequency = TimeSpan.FromSeconds(30);

		private static readonly ILog _logger = LogManager.GetLogger(typeof(InsightServiceProvider));

        /// <summary>
        /// Static, so audit records from every instance share one queue. It also serves as the lock
        /// that guards both this list and _sNamedUsersToUpdate.
        /// </summary>
        private static readonly List<InsightLogRecord> _sAuditRecords = new List<InsightLogRecord>();
        /// <summary>
        /// Guarded by the lock on _sAuditRecords, not by its own monitor. It is emptied together
        /// with that list in the timer callback.
        /// </summary>
        private static readonly List<NamedUserInfo> _sNamedUsersToUpdate = new List<NamedUserInfo>();
	    /// <summary>
	    /// Static and created at most once by CreateDashboardUsageLogTimer. The callback captures
	    /// the instance that created it, so later instances reuse a timer bound to the first one's
	    /// tenant storage and licence provider.
	    /// </summary>
	    private static Timer _sAuditTimer;

	    /// <summary>
	    /// Tenant id used for the single tenant and for audit records that carry no tenant. In
	    /// multi tenant mode, GetStorage and GetTenantOrAdminConnection map an empty id to the
	    /// tenant admin storage or connection.
	    /// </summary>
	    protected const string DefaultTenant = "";
        /// <summary>
        /// Id given to the built-in multi tenant administrator by TryGetTenantsAdmin. Storage,
        /// licence, connection and tenant lookups compare user.ID against it to decide between
        /// tenant and admin resources.
        /// </summary>
        private const string MTAdminId = "{0707A12A-F458-4d9a-B006-2DF90707A12A}";
        /// <summary>
        /// User id excluded, together with MTAdminId, from named-user tracking in AddInsightLog.
        /// </summary>
        private const string TemplateProcessingId = "{0707A12A-F458-4d9a-B006-2DF98FC0B246}";
        /// <summary>
        /// Login that TryGetTenantsAdmin requires, compared ignoring case. It is also written into
        /// the DisplayName and Login parameters of the user it builds.
        /// </summary>
        private const string MTAdminName = "MTAdmin";
        protected ITenantStorage _tenantStorage;
        protected readonly WebServiceProvider _webServiceProvider;
        /// <summary>
        /// Search stops reading rows once the number of distinct documents it has collected exceeds
        /// this value.
        /// </summary>
        private const int SearchResultCount = 100;

        /// <summary>
        /// Static and overwritten by every constructor. The static GetMachineName reads it to build
        /// this host's address.
        /// </summary>
        private static OperationContext _operationContext;

        /// <summary>
        /// Fields are assigned before Init runs because Init and the virtual overrides it may call
        /// use _helper and _webServiceProvider. A null provider is rejected before anything else is
        /// touched.
        /// </summary>
        public InsightServiceProvider(WebServiceProvider webServiceProvider)
        {
            if (webServiceProvider == null)
            {
                throw new ArgumentNullException("webServiceProvider");
            }
            _webServiceProvider = webServiceProvider;
            _helper = new SessionHelper(this);
            _operationContext = webServiceProvider.OperationContext;
            Init();
        }

        /// <summary>
        /// Both branches read the admin settings, update database schemas, build tenant containers
        /// and register SQL functions with QueryTemplateLoader. Both end by starting the audit
        /// timer. Single tenant mode completes in one pass. Multi tenant mode first blocks until
        /// the tenant admin database is ready, then loads every stored tenant.
        /// </summary>
        protected virtual void Init()
        {
            _logger.Info("Created new Insight Service Provider.");

            // Read first because both branches later pass SessionTimeout to _helper.Initialize.
            SessionTimeout = GetSessionExpiration();

            AdminDbImportExportProvider = new AdminDbImportExportProvider(this, _webServiceProvider);
            LoginProvider = new LoginProvider(this);

            var settingsManager = GlobalServiceProvider.GetService<ISettingsManager>();
            // From this point, calls for the global ITenantFolderProvider resolve to this
            // instance.
            GlobalServiceProvider.RegisterService<ITenantFolderProvider>(this);
            _loadBalancingEnabled = settingsManager.IsAzure;

            // A non-empty master connection string under the "Insight.Admin." prefix selects
            // single tenant mode. Otherwise connection settings are read from the
            // "Insight.TenantAdmin." prefix.
            if (!String.IsNullOrEmpty(settingsManager.GetSetting("Insight.Admin.MasterDBConnectionString")))
            {
                _logger.Info("Server running in Single Tenant mode");
                _isMultiTenantMode = false;

                var connectionInformation = ConnectionManager.CreateConnInfoFromAppSettings(settingsManager, "Insight.Admin.");
                // The one admin database is the tenant admin database here (ServiceProvider reads its SETTINGS and status).
                _tenantAdminConnection = connectionInformation;
                LicenseProvider = new LicenseProvider(false, this);

                _logger.Info("Checking the version of the database.");
                // Updates the admin database schema through DBVersionUpdater.RunInSingleThread,
                // passing this host's name from GetMachineName.
                DBVersionUpdater.RunInSingleThread(connectionInformation,
                                                   () => DBVersionUpdater.SimpleUpdateInsightBase(connectionInformation),
                                                   GetMachineName());

                // Serves both as the source of DashboardSettings and as the single tenant's
                // document cache inside the TenantContainer added below.
                var settingsCache = new InsightDirectDocumentStorage(connectionInformation, _loadBalancingEnabled);

                // LoadOrCreateDocument creates DashboardSettings if it is missing.
                // HighAvailabilityEnabled can turn load balancing on even when IsAzure is false,
                // and the storage is then told the final value.
                _loadBalancingEnabled = _loadBalancingEnabled || settingsCache.LoadOrCreateDocument<DashboardSettings>().
                                                                               HighAvailabilityEnabled;
                settingsCache.LoadBalancingEnabled = _loadBalancingEnabled;

                var tenant = new DefaultTenant(connectionInformation);

                LicenseProvider.SetLicenseData(tenant, settingsCache.ConnectionInformation);

                _helper.Initialize(SessionTimeout, _loadBalancingEnabled);
                // SingleTenantStorage accepts exactly one Add, and any later Add throws.
                // GetContainer returns that container for every id, so lookups by tenant id in
                // this mode all reach the one database.
                _tenantStorage = new SingleTenantStorage(connectionInformation);
                _tenantStorage.Add(new TenantContainer(tenant, settingsCache));

                // Must follow the Add above. ReadStatus goes through GetConnection, which asks the
                // tenant storage for its container. A missing or unparsable Status property gives
                // EProjectStatus.Edit.
                settingsCache.SetIsViewMode(ReadStatus(DefaultTenant), LoadBalancingEnabled);

                // SQL function documents are registered with QueryTemplateLoader under the empty
                // tenant key.
                var additionSqlFunction = settingsCache.GetAllDocuments<SQLFunctionDocument>();
                QueryTemplateLoader.Instance.SetAdditionSQlFunction(additionSqlFunction, DefaultTenant);
            }
            else
            {
                _logger.Info("Server running in Multi Tenant mode");
                _isMultiTenantMode = true;
                _tenantAdminConnection = ConnectionManager.CreateConnInfoFromAppSettings(settingsManager,
                                                                                         "Insight.TenantAdmin.");
                LicenseProvider = new LicenseProvider(true, this);

                // Polls every 10 seconds with no upper limit until the tenant admin database
                // exists and contains the DatabaseInformation table. Service start blocks here,
                // logging each failed check.
                while (true)
                {
                    if (!ConnectionManager.IsDatabaseExists(_tenantAdminConnection))
                    {
                        _logger.Info(string.Format("The database does not exist. {0}", _tenantAdminConnection));
                    }
                    else if (!ConnectionManager.IsTableExist(_tenantAdminConnection, "DatabaseInformation"))
                    {
                        _logger.Info("There are no necessary tables in the database. " + _tenantAdminConnection);
                    }
                    else
                    {
                        break;
                    }

                    Thread.Sleep(10000);
                }

                // Brings the tenant admin database to the current multi tenant schema, passing a
                // callback object that receives no progress.
                Action adminUpdateAction = () =>
                                  {
                                      _logger.Info("Checking the version of the database.");
                                      DBVersionUpdater.SimpleUpdateMultiTenantBase(
                                          _tenantAdminConnection, new EmptyProcessingCallBack());
                                  };

                DBVersionUpdater.RunInSingleThread(_tenantAdminConnection, adminUpdateAction, GetMachineName());

                // Handed to MultiTenancyRepository as a callback taking a tenant and a user.
                // OnTenantSave then provisions a new tenant's database or refreshes an existing
                // tenant.
                Action<Tenant, User> ontenantSave = OnTenantSave;
                _tenantAdminStorage = new MultiTenancyRepository(_tenantAdminConnection, _loadBalancingEnabled,
                                                                 ontenantSave);
                // Makes sure the AuthenticationObject document exists. GetAuthenticationType and
                // AddViewersAuthentication read it in multi tenant mode.
                _tenantAdminStorage.LoadOrCreateDocument<AuthenticationObject>();

                _loadBalancingEnabled = _loadBalancingEnabled ||
                                        _tenantAdminStorage.LoadOrCreateDocument<DashboardSettings>().HighAvailabilityEnabled;
                _tenantAdminStorage.LoadBalancingEnabled = _loadBalancingEnabled;
                // Exposed as TenantAdminProvider and wraps the same storage object.
                _tenantAdminProvider = new StorageDocumentProvider(_tenantAdminStorage);

                _tenantStorage = new MultyTenantStorage(_tenantAdminConnection, this);

                // MultyTenantStorage.Add and GetContainer lock on the storage object itself.
                // Holding the same monitor here makes concurrent lookups that miss the dictionary
                // wait until the initial load finishes.
                lock (_tenantStorage)
                {
                    // All stored tenants are loaded, active or not. Only active ones are
                    // registered with MultiTenancyLogAppender here.
                    var tenantsContainer = ReadTenants();
                    MultiTenancyLogAppender.Register(tenantsContainer.Where(t => t.IsActive).Select(t => t.TenantId).
                                                                      ToArray());
                    _helper.Initialize(SessionTimeout, _loadBalancingEnabled);
                    QueryTemplateLoader.Instance.IsMultiTenant = true;
                    // A failure for one tenant is logged and the loop continues. A tenant that
                    // failed before its Add is missing from storage, and a later GetContainer for
                    // it reloads tenants from the database.
                    foreach (var tenant in tenantsContainer)
                    {
                        try
                        {
                            _logger.Info(string.Format(
                                "Checking the version of the administration database for tenant '{0}'.",
                                tenant.TenantId));

                            // Factory for the tenant's document storage, passed to
                            // TenantContainer. ReadStatus with a connection returns Edit when the
                            // tenant id is empty or the Status property is missing or unparsable.
                            Func<IDocumentStorage> func = () =>
                                                          {
                                                              var cache = new InsightDirectDocumentStorage(tenant.AdminConnection,
                                                                                         _loadBalancingEnabled, tenant.TenantId);
                                                              cache.SetIsViewMode(ReadStatus(tenant.TenantId, tenant.AdminConnection), LoadBalancingEnabled);
                                                              return cache;
                                                          };

                            // Each tenant's admin database schema is updated before licence data
                            // and the container are set up.
                            DBVersionUpdater.RunInSingleThread(tenant.AdminConnection,() => DBVersionUpdater.SimpleUpdateInsightBase(tenant.AdminConnection), GetMachineName());

                            LicenseProvider.SetLicenseData(tenant, tenant.AdminConnection);
                            _tenantStorage.Add(new TenantContainer(tenant, func));
                            // Invokes the factory directly to read the tenant's SQL function
                            // documents for QueryTemplateLoader.
                            var additionSqlFunction = func.Invoke().GetAllDocuments<SQLFunctionDocument>();
                            QueryTemplateLoader.Instance.SetAdditionSQlFunction(additionSqlFunction, tenant.TenantId);
                        }
                        catch (Exception e)
                        {
                            _logger.Error(string.Format("Can`t init data for tenant '{0}'", tenant.TenantId), e);
                        }
                    }
                }
            }

            // Called in both modes, but it only creates a timer if none exists yet in the process.
            CreateDashboardUsageLogTimer();

            _logger.Info("Service initialization is complete");
        }
        public bool LoadBalancingEnabled
        {
            get { return _loadBalancingEnabled; }
        }

        public virtual bool IsMultiTenantMode
        {
            get { return _isMultiTenantMode; }
        }

	    /// <summary>
	    /// First checks the Cloud action permission on the main licence. When the tenant's document
	    /// does not yet exist in the tenant admin storage, it resolves the tenant's admin
	    /// connection, creates or updates that database, registers the tenant and stamps its
	    /// projects. An existing tenant instead has its projects merged into the saving user and
	    /// its IsActive flag copied. In both cases a non-empty AdministratorPassword resets the
	    /// default studio user's password.
	    /// </summary>
	    private void OnTenantSave(Tenant tenant, User user)
	    {
	        LicenseProvider.MainLicense.CheckActionPermissionStatus(ActionCategory.Cloud);
            tenant.AdminConnection.RestoreConnectionString();
            // The check uses tenant.Id in the tenant admin storage and decides between
            // provisioning a new tenant and refreshing a known one.
            if (!_tenantAdminStorage.IsDocumentExists(tenant.Id, typeof(Tenant).Name))
	        {
	            ConnectionInformation connection;
	            if (tenant.DatabaseServerId != null)
	            {
       	            // With a non-empty database server id, the admin connection comes from that
       	            // server's connection. Its Database parameter is kept from the tenant's own
       	            // connection string when present; otherwise it becomes "InsightAdmin_" plus
       	            // the tenant id, for example "InsightAdmin_acme" for tenant "acme".
       	            if (tenant.DatabaseServerId.Value != Guid.Empty)
	                {
	                    var dbServer = _tenantAdminStorage.LoadDocument<DatabaseServer>(tenant.DatabaseServerId.Value);
	                    // Works on the result of Clone() rather than on the server document's own
	                    // Connection, because the connection string is rewritten below.
	                    connection = dbServer.Connection.Clone();

	                    var parametrs = ConnectionManager.ParseConnectionString(connection);
                        if(tenant.AdminConnection.ConnectionParameters.ContainsKey("Database") && !String.IsNullOrWhiteSpace(tenant.AdminConnection.ConnectionParameters["Database"]))
                            parametrs["Database"] = tenant.AdminConnection.ConnectionParameters["Database"];
	                    else
		                    parametrs["Database"] = "InsightAdmin_" + tenant.TenantId;

	                    // The rebuilt connection string replaces tenant.AdminConnection. The
	                    // storage created in the action below therefore points at the new
	                    // database.
	                    connection.ConnectionString = DBManager.ConstructConnectionString(connection, parametrs);

                        tenant.AdminConnection = connection;
	                }
                    else
                    {
                        connection = tenant.AdminConnection;
                    }
	            }
				else
                {
                    connection = tenant.AdminConnection;
                }
				
				// Captured outside the action so CreateInsightDBFromScript gets the name of the
				// connection chosen above.
				string databaseName = connection.DatabaseName;
                // Creates the database from script when it is missing or holds another database
                // type; the last argument tells the script whether the database itself must be
                // created. It then updates the schema, registers a container, stores the TenantId
                // property and re-saves every project with its TenantId set.
                Action action = () =>
                                    {
                                        bool isDatabaseExists = ConnectionManager.IsDatabaseExists(connection);
                                        bool isInsightDB = false;
                                        if (isDatabaseExists)
                                        {
                                            isInsightDB = DBVersion.GetCurrentDBType(connection) == EDBType.InsightDb;
                                        }

                                        if (!isDatabaseExists || !isInsightDB)
                                        {
                                            ConnectionManager.CreateInsightDBFromScript(connection, databaseName,
                                                                                        !isDatabaseExists);
                                        }

                                        DBVersionUpdater.SimpleUpdateInsightBase(connection);

                                        var cache = new InsightDirectDocumentStorage(tenant.AdminConnection, LoadBalancingEnabled, tenant.TenantId);

                                        // MultyTenantStorage.Add ignores a tenant id that is
                                        // already present, so an earlier container for the same id
                                        // is kept.
                                        _tenantStorage.Add(new TenantContainer(tenant, cache));

                                        PropertyManager.SetProperty("TenantId", tenant.TenantId, connection);

                                        #region Save project

                                        foreach (ProjectDefinition project in cache.GetAllDocuments<ProjectDefinition>())
                                        {
                                            project.TenantId = tenant.TenantId;
                                            cache.SaveDocument(project, user);
                                        }

                                        #endregion
                                    };

                // The action runs through RunInSingleThread keyed on the tenant admin connection,
                // not on the new tenant's connection.
                DBVersionUpdater.RunInSingleThread(_tenantAdminConnection, action, GetMachineName());

			    LicenseProvider.SetLicenseData(tenant, tenant.AdminConnection);
                // Notifies the load balancer through the static WebServiceProvider.Instance rather
                // than the injected _webServiceProvider.
                WebServiceProvider.Instance.LoadBalancerProvider.AddTenant(tenant);
	        }
			else
			{
			    // Passing the tenant lets MultyTenantStorage initialise it if it is not cached
			    // yet. Projects the user lacks, matched by ProjectId, are appended to the user's
			    // project list.
			    TenantContainer tenantContainer = _tenantStorage.GetContainer(tenant.TenantId, tenant);
			    foreach (var definition in tenantContainer.Cache.GetAllDocuments<ProjectDefinition>())
			    {
			        if (user.Projects.Find(projectDefinition => projectDefinition.ProjectId == definition.ProjectId) == null)
			        {
			            user.Projects.Add(definition);
			        }
			    }
                // Only IsActive is copied onto the cached tenant; other changed fields stay as
                // cached.
                tenantContainer.Tenant.IsActive = tenant.IsActive;
			}

	        // The hash is salted with the user's id and type, so the stored value depends on both.
	        // The change is saved in the tenant's storage as an AdministratorUser.
	        if (!string.IsNullOrEmpty(tenant.AdministratorPassword))
	        {
		        var cache = GetStorage(tenant.TenantId);
                var user0707 = cache.LoadDocument<InsightUser>(AdministratorUser.DefaultStudioUserId);
			    user0707.Password = CryptoManager.GetHash(tenant.AdministratorPassword, user0707.Id, user0707.UserType);
			    cache.SaveDocument(user0707, new AdministratorUser());
	        }
	    }

        /// <summary>
        /// Uses the first SERVER_NAME value. A null dictionary or missing key yields the empty
        /// DefaultTenant. Either way, the result becomes the log appender's current tenant.
        /// </summary>
        public string GetTenantId(ParametersDictionary dictionary)
        {
            var tenantId = DefaultTenant;
            if (dictionary != null)
            {
                if (dictionary.Dictionary.ContainsKey("SERVER_NAME"))
                {
                    tenantId = GetTenantId(dictionary.Dictionary["SERVER_NAME"][0]);
                }
            }
            MultiTenancyLogAppender.SetTenantId(tenantId);
            return tenantId;
        }

	    public string GetTenantId(string url)
        {
            if (!IsMultiTenantMode)
            {
                return string.Empty;
            }

            string tenantId = string.Empty;

            if (url.StartsWith("www.", StringComparison.InvariantCultureIgnoreCase))
            {
                url = url.Substring(4);
            }

            var tmp = url.Split('.');
            var tenant = tmp[0];

            // The appender's tenant is cleared during the lookup and set to the result afterwards,
            // so the debug lines below are logged with no tenant.
            MultiTenancyLogAppender.SetTenantId(null);

            if (_tenantStorage.GetAllTenants().Any(tenant0 => string.Equals(tenant0.TenantId, tenant, StringComparison.InvariantCultureIgnoreCase)))
            {
                _logger.Debug(string.Format("Tenant id ={0} url={1}", tenant, url));
                tenantId = tenant;
            }
            else
            {
                _logger.Debug(string.Format("Tenant not found url={0}", url));
            }

            MultiTenancyLogAppender.SetTenantId(tenantId);

            return tenantId;
        }

        /// <summary>
        /// An empty id yields an empty folder without touching the storage. In multi tenant mode,
        /// GetTenant can load the tenant from the database or throw if it does not exist.
        /// </summary>
        public string GetFolderForTenant(string tenantId)
        {
            if (string.IsNullOrEmpty(tenantId))
            {
                return "";
            }

            return GetTenant(tenantId).TenantDataFolder;
        }

        public ConnectionInformation TenantAdminConnection
	    {
	        get { return _tenantAdminConnection; }
	    }

	    /// <summary>
	    /// Reads Tenant documents from the tenant admin storage, not from the in-memory tenant
	    /// containers.
	    /// </summary>
	    private Tenant[] ReadTenants()
	    {
	        return _tenantAdminStorage.GetAllDocuments<Tenant>();
	    }

	    public List<Tenant> GetAllTenants()
	    {
	        return _tenantStorage.GetAllTenants();
	    }

        /// <summary>
        /// Reads all tenants afresh and matches with current-culture case-insensitive comparison.
        /// Returns null when nothing matches.
        /// </summary>
        public Tenant GetTenantDocument(string tenantId)
	    {
	        return ReadTenants().FirstOrDefault(
	            tenant => string.Equals(tenant.TenantId, tenantId, StringComparison.CurrentCultureIgnoreCase));
	    }

	    /// <summary>
	    /// Set in Init; these providers receive this instance and call back into it.
	    /// </summary>
	    internal AdminDbImportExportProvider AdminDbImportExportProvider { get; set; }
	    internal LoginProvider LoginProvider { get; set; }

        internal LicenseProvider LicenseProvider { get; set; }
        
        /// <summary>
        /// Set once in Init from GetSessionExpiration.
        /// </summary>
        public TimeSpan SessionTimeout { get; private set; }

	    public IDocumentProvider TenantAdminProvider
	    {
	        get { return _tenantAdminProvider; }
	    }

		/// <summary>
		/// The setting is read as whole minutes; for example "45" gives 45 minutes. A missing or
		/// non-numeric value falls back to Constants.ServiceSessionDefaultTimeOut.
		/// </summary>
		private TimeSpan GetSessionExpiration()
		{
			string timeout = SettingsManager.GetSetting(Constants.ServiceSessionTimeOutSettingsKey);
            int timeoutMin;
			if (timeout != null && int.TryParse(timeout, out timeoutMin))
			{
                return TimeSpan.FromMinutes(timeoutMin);
			}
            return TimeSpan.FromMinutes(Constants.ServiceSessionDefaultTimeOut);
		}

        /// <summary>
        /// In multi tenant mode, a studio request without a resolvable tenant gets
        /// EAuthenticationType.None. Every other application uses the AuthenticationObject in the
        /// tenant admin storage, shared across tenants. Single tenant mode reads it from the one
        /// tenant's storage. Errors are logged and rethrown.
        /// </summary>
        internal EAuthenticationType GetAuthenticationType(string serverName, EApplicationType applicationType, string applicationName)
        {
            try
            {
                _logger.DebugFormat("Getting authentication type for application {0}{1}...", applicationType,
                                   string.IsNullOrEmpty(applicationName) ? "" : " (" + applicationName + ")");

               var tenantId = GetTenantId(serverName);

                if (IsMultiTenantMode)
                {
                    //if MT set MT tenant authentication
                    if (applicationType == EApplicationType.InsightStudio && string.IsNullOrEmpty(tenantId))
                    {
                        return EAuthenticationType.None;
                    }
                    else
                    {
                        return _tenantAdminStorage.LoadOrCreateDocument<AuthenticationObject>().GetAuthenticationType(applicationType, applicationName);
                    }
                }

                return GetStorage(tenantId).LoadOrCreateDocument<AuthenticationObject>().GetAuthenticationType(applicationType, applicationName);
            }
            catch (Exception e)
            {
                _logger.Error("Could not get authentication type.", e);
                throw;
            }
        }

        /// <summary>
        /// Copies into authObject each authentication type from the tenant admin settings whose key
        /// it lacks, comparing keys ignoring case. Keys already present keep their values. Does
        /// nothing in single tenant mode.
        /// </summary>
        internal void AddViewersAuthentication(AuthenticationObject authObject)
        {
            if (IsMultiTenantMode)
            {
                var mtAuthTypes = _tenantAdminStorage.LoadOrCreateDocument<AuthenticationObject>().AuthenticationTypes;
                mtAuthTypes.Keys.Except(authObject.AuthenticationTypes.Keys, StringComparer.OrdinalIgnoreCase).
                            ForEach(key => authObject.AuthenticationTypes.Add(key, mtAuthTypes[key]));
            }
        }

        /// <summary>
        /// The session helper validates the session first. The licence is checked only when
        /// GetTenant resolves a tenant, so MTAdminId without a tenant id skips the tenant licence
        /// check.
        /// </summary>
        internal void CheckSession(Guid sessionId, bool checkLicence, string tenantId = null)
        {
            _helper.CheckSession(sessionId);
            if (checkLicence)
            {
                var tenant = GetTenant(sessionId, tenantId);
                if (tenant != null)
                {
                    LicenseProvider.CheckLicence(tenant.TenantId);
                }
            }
        }

        /// <summary>
        /// With checkLicence, a first call with checkLicence false fetches the session so its
        /// user's licence can be checked. The session is then fetched from the helper again and
        /// returned.
        /// </summary>
        internal Session GetSession(Guid sessionId, bool checkLicence)
        {
            if (checkLicence)
            {
                var userSession = GetSession(sessionId, false);
                CheckLicence(userSession.User);
            }
            return _helper.GetSession(sessionId);
        }

        internal void DeleteAllSessions(Func<Session, bool> predicate)
        {
            _helper.DeleteAllSessions(predicate);
        }

        /// <summary>
        /// Any exception from the helper counts as no session. The out value stays null in that
        /// case.
        /// </summary>
        internal bool TryGetSession(Guid sessionId, out Session session)
        {
            session = null;
            try
            {
                session = _helper.GetSession(sessionId);
                return true;
            }
            catch {}
            return false;
        }

        /// <summary>
        /// The success record is logged with hideException false, so an audit failure aborts before
        /// the session is deleted. Any failure leads to the catch, which queues a failed logout
        /// record with no user and suppresses audit errors.
        /// </summary>
        internal void Logout(ParametersDictionary parameters, Guid sessionId, string tenantId)
        {
            try
            {
                _logger.Debug("Trying to logout... Session: " + sessionId);

                Session session = GetSession(sessionId, false);
                AddInsightLog(sessionId, tenantId,
                              new InsightLogRecord(session.User, InsightLogRecord.EventType.Logout, parameters, true),
                              hideException: false);
                _helper.DeleteSession(sessionId);
                _webServiceProvider.LoadBalancerProvider.Logout(session);
            }
            catch (Exception e)
            {
                _logger.Warn("Could not logout.", e);
                AddInsightLog(sessionId, tenantId,
                              new InsightLogRecord(null, InsightLogRecord.EventType.Logout, parameters, false), true);
            }
        }

        /// <summary>
        /// Removes the session id string from HttpRuntime.Cache.
        /// </summary>
        public void LogoutInternal(Guid sessionId, string tenantId)
        {
            _logger.Info("Received a request for logout from another server");
			HttpRuntime.Cache.Remove(sessionId.ToString());
        }

        /// <summary>
        /// An empty new password is rejected first. The tenant admin path applies only in multi
        /// tenant mode with an empty tenant id, and it passes MTAdminName as the login so only the
        /// password decides; a wrong password there throws. That path returns an in-memory
        /// InsightUser built from the admin. Other users are looked up by login in their tenant
        /// storage, must be allowed to change passwords and must match the old password. Returns
        /// the user and the previous hash.
        /// </summary>
        internal Tuple<InsightUser, string> ChangePassword(string userId, string tenantId, string login, string oldPassword, string newPassword, Guid sessionId = default(Guid))
		{
			if (string.IsNullOrEmpty(newPassword))
			{
				throw new Exception("New password cannot be empty");
			}

			string oldPasswordHash;
			InsightUser user;

            User mtAdminUser;
            if (TryGetTenantsAdmin(tenantId, oldPassword, out mtAdminUser, false, "MTAdmin", ""))
            {
                // The value returned by ChangeTenantAdminPasswordInDB is returned to callers as
                // the old hash.
                oldPasswordHash = ChangeTenantsAdminPassword(oldPassword, newPassword);

                user = new InsightUser();
                user.Id = new Guid(mtAdminUser.ID);
                user.Name = mtAdminUser.Name;
                user.Login = mtAdminUser.Login;
                user.UserType = (short)EUserType.Internal;
                user.Password = CryptoManager.GetHash(newPassword, user.Id, user.UserType);
                user.LastChangeTime = DateTime.Now;
            }
            else
            {
                var storage = GetStorage(tenantId);
                user = FindUserByLogin(storage, login);
                if (!user.CanChangePassword)
                {
                    throw new Exception("User cannot change password");
                }

                if (!LoginProvider.ComparePassword(oldPassword, user))
                {
                    throw new WrongPasswordException("Incorrect username/password combination.");
                }

                oldPasswordHash = user.Password;
                // UserType is set to Internal before hashing, because GetHash takes the type as an
                // input and the stored hash must match the type saved with the user.
                user.UserType = (short)EUserType.Internal;
                user.Password = CryptoManager.GetHash(newPassword, user.Id, user.UserType);
                user.LastChangeTime = DateTime.Now;
                storage.SaveDocument(user, new AdministratorUser());
            }

		    InsightLogRecord logRecord = InsightLogRecord.Create(user, InsightLogRecord.EventType.UserChangePassword,
		                                                         EApplicationType.Unknown);
		    
			AddInsightLog(sessionId, tenantId, logRecord, true);
			_logger.InfoFormat("User '{0}' successful changed password", user.Login);

			return Tuple.Create(user, oldPasswordHash);
		}

        /// <summary>
        /// After changing the password, logs in again with the new one by overwriting
        /// parameters.Password, and returns the new session id along with the change result. On
        /// failure, a failed change record is queued under an AdministratorUser and the exception
        /// is rethrown.
        /// </summary>
        internal Tuple<Guid, User, InsightUser, string> ChangePassword(ParametersDictionary parameters, string password)
        {
            string tenantId = GetTenantId(parameters);
            try
            {
                Tuple<InsightUser, string> result = ChangePassword(parameters.UserId, tenantId, parameters.Login, parameters.Password, password);
                parameters.Password = password;
                User user;
                Guid sessionId = LoginProvider.Login(parameters, out user);
                return Tuple.Create(sessionId, user, result == null ? null : result.Item1, result == null ? null : result.Item2);
            }
            catch (Exception e)
            {
                AddInsightLog(Guid.Empty, tenantId, new InsightLogRecord(new AdministratorUser(), InsightLogRecord.EventType.UserChangePassword, parameters, false), true);
                _logger.Error(string.Format("Could not change password for the user '{0}", parameters.Login), e);
                throw;
            }
        }

        /// <summary>
        /// Scans every InsightUser in the storage and returns the first whose login matches
        /// ignoring case, or null.
        /// </summary>
        public static InsightUser FindUserByLogin(IDocumentStorage cache, string login)
        {
            return cache.GetAllDocuments<InsightUser>().FirstOrDefault(
                    u => string.Equals(u.Login, login, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// No licence check is made here. Documents are first filtered by the user's rights. For
        /// InsightUser the Login must equal objectName; for other types the Name must match unless
        /// isSingleton is set. Both comparisons are case sensitive.
        /// </summary>
        internal List<InsightObject> GetObjects(Guid sessionId, string objectType, string objectName, bool isSingleton)
        {
            var session = GetSession(sessionId, checkLicence: false);
            var cache = GetStorage(session.TenantId);
            return
                InsightObjectFactory.FilterDocuments(
                    session.User,
                    objectType,
                    cache.GetAllDocuments(objectType).ToList())
                    .Where(d =>
                           typeof(InsightUser).Name != objectType
                               ? (isSingleton || string.Equals(d.Name, objectName, StringComparison.InvariantCulture))
                               : string.Equals(((InsightUser)d).Login, objectName, StringComparison.InvariantCulture))
                    .Cast<InsightObject>().ToList();
        }

        /// <summary>
        /// A null type list returns an empty list. The five alert pseudo-types are built from
        /// BaseAlertMessage documents and return at once, so the first such type met ends the call
        /// with only its own results. Other types are filtered by the user's rights and
        /// accumulated. Errors are logged and rethrown.
        /// </summary>
        public List<InsightObject> GetAllObjects(Guid sessionId, IEnumerable<string> objectTypes, string tenantId = null, bool checkLicense = true)
        {
            try
            {
				// The counter value pairs the BEGIN and END debug lines of one call.
				var callId = string.Format("[{0}:{1}]",  MethodInfo.GetCurrentMethod().Name, Counter.GetNext());

				_logger.DebugFormat("{0}-BEGIN Getting objects...", callId);

                if (objectTypes == null)
                {
                    return new List<InsightObject>();
                }

                var criticalAlertMessages = new List<InsightObject>();

				var session = GetSession(sessionId, checkLicense);
				User user = session.User;
                var cache = GetStorage(tenantId, session, user);

                foreach (string objectType in objectTypes)
                {
                	_logger.DebugFormat("Getting objects... Type: {0}", objectType);
                    switch (objectType)
                    {
                        // Open critical alerts that BaseAlertMessage.CheckAlert allows for this
                        // user.
                        case "CriticalAlertMessage":
                            return
                                cache.GetAllDocuments<BaseAlertMessage>().Where(
                                        message => message.State != EAlertStatus.Closed && message.Severity == EAlertSeverityType.Critical
                                                   && BaseAlertMessage.CheckAlert(message, user)).
                                      Select(message => new CriticalAlertMessage {AlertMessage = message}).Cast
                                        <InsightObject>().ToList();
                        // Alerts still in the New state whose escalation time has passed. No
                        // CheckAlert filter is applied here.
                        case "EscalationAlertMessage":
                            DateTime now = DateTime.Now;
                            return
                                cache.GetAllDocuments<BaseAlertMessage>().Where(
                                        message => message.EscalationTime < now
                                                   && message.State == EAlertStatus.New).
                                      Select(message => new EscalationAlertMessage {AlertMessage = message}).Cast
                                        <InsightObject>().ToList();
                        // Open process alerts visible to the user, grouped by ProcessId. Each
                        // group takes its name from its first message.
                        case "GroupProcessAlertMessage":
                            return cache.GetAllDocuments<BaseAlertMessage>().Where(
                                        message => message is ProcessAlertMessage
                                                   && message.State != EAlertStatus.Closed
                                                   && BaseAlertMessage.CheckAlert(message, user)).
                                      GroupBy(message => ((ProcessAlertMessage) message).ProcessId).
                                      Select(
                                          messages =>
                                          new GroupProcessAlertMessage
                                              {
                                                  Id = messages.Key,
                                                  Name = messages.FirstOrDefault() == null
                                                                   ? null : messages.FirstOrDefault().Name,
                                                  AlertMessages = messages.ToList()
                                              }).Cast<InsightObject>().ToList();
                        case "NotResolvedAlertMessage":
                            return
                                cache.GetAllDocuments<BaseAlertMessage>().Where(
                                        message => message.State != EAlertStatus.Closed 
                                                   && BaseAlertMessage.CheckAlert(message, user)).
                                      Select(message => new NotResolvedAlertMessage {AlertMessage = message}).Cast
                                        <InsightObject>().ToList();
                        // Groups every alert by AlertId, whatever its state and without the
                        // CheckAlert filter.
                        case "GroupAlertMessage":
                            return cache.GetAllDocuments<BaseAlertMessage>().GroupBy(message => message.AlertId).
                                      Select(
                                          messages =>
                                          new GroupAlertMessage
                                              {
                                                  Id = messages.Key,
                                                  Name = messages.FirstOrDefault() == null
                                                                   ? null : messages.FirstOrDefault().Name,
                                                  AlertMessages = messages.ToList()
                                              }).Cast<InsightObject>().ToList();
                    }

                    criticalAlertMessages.AddRange(
                        InsightObjectFactory.FilterDocuments(user, objectType,
                                                             cache.GetAllDocuments(objectType).ToList()).Cast
                            <InsightObject>());

                    // In multi tenant mode, ExternalProgram documents from the tenant admin
                    // storage are appended unfiltered after the tenant's own filtered ones.
                    if (IsMultiTenantMode && objectType == "ExternalProgram")
                    {
                        criticalAlertMessages.AddRange(_tenantAdminStorage.GetAllDocuments<ExternalProgram>());
                    }
                }

				_logger.DebugFormat("{0}-END", callId);

                return criticalAlertMessages;
            }
            catch (Exception e)
            {
                _logger.Error("Could not get objects.", e);
                throw;
            }
        }

        /// <summary>
        /// LogSettingsInfo is computed from the INSIGHTLOG table rather than loaded. The two group
        /// types are assembled from alerts matching the given id. Any other type is loaded by id
        /// and returned only if it is an InsightObject, otherwise null. The session's licence is
        /// checked first.
        /// </summary>
        internal InsightObject GetObject(Guid sessionId, string objectType, Guid id, string tenantId = null)
        {
            try
            {
				_logger.DebugFormat("Getting object... Type: {0}, Id: {1}", objectType, id);
                var session = GetSession(sessionId, true);
                var storage = GetStorage(tenantId, session, session.User);
                if (objectType == "LogSettingsInfo")
                {
					// Selects the row count and the earliest and latest Datetime from INSIGHTLOG,
					// paired with the configured log level.
					var select = new SqlSelect("INSIGHTLOG");
					select.AddColumn(new SqlFunction("COUNT", SqlConstant.Star));
                    SqlColumn timeColumn = new SqlColumn(select.From, "Datetime", DbType.DateTime, quote: true);
                    select.AddColumn(new SqlFunction("MIN", timeColumn));
                    select.AddColumn(new SqlFunction("MAX", timeColumn));
                    var level = storage.LoadOrCreateDocument<DashboardSettings>().LogLevel;
                    using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(storage.ConnectionInformation, select))
                    {
                        if (reader.Read())
                        {
                            object count = null;
                            // GetNextColumnValue advances through the columns, so the reads must
                            // follow the select order: COUNT, then MIN, then MAX.
                            reader.GetNextColumnValue(ref count);
                            var countValue = Convert.ToInt64(count);

                            DateTime min = DateTime.MinValue;
                            reader.GetNextColumnValue<DateTime>(ref min);

                            DateTime max = DateTime.MinValue;
                            reader.GetNextColumnValue<DateTime>(ref max);

                            return new LogSettingsInfo(ELogLevel.Basic, countValue, min, max) {LogLevel = level};
                        }
                    }
                    // When no row is read, the result reports zero records with the current time
                    // as both bounds.
                    return new LogSettingsInfo(ELogLevel.Basic, 0, DateTime.Now, DateTime.Now) {LogLevel = level};
                }

                if (objectType == "GroupProcessAlertMessage")
                {
                    var messages = storage.GetAllDocuments<BaseAlertMessage>().Where(
                                        message => message is ProcessAlertMessage 
                                                   && message.State != EAlertStatus.Closed 
                                                   && ((ProcessAlertMessage)message).ProcessId == id
                                                   && BaseAlertMessage.CheckAlert(message, session.User));
                    return new GroupProcessAlertMessage { Id = id, AlertMessages = messages.ToList() };
                }
                if (objectType == "GroupAlertMessage")
                {
                    var messages = storage.GetAllDocuments<BaseAlertMessage>().Where(
                                        message => !(message is ProcessAlertMessage)
                                                        && message.AlertId == id 
                                                        && BaseAlertMessage.CheckAlert(message, session.User));
                    return new GroupAlertMessage { Id = id, AlertMessages = messages.ToList()};
                }
                IIdentifiable insighObject;
                storage.TryLoadDocument(id, "", out insighObject, new[] { objectType });
                return insighObject as InsightObject;
            }
            catch (Exception e)
            {
                _logger.Error("Could not get objects.", e);
                throw;
            }
        }

        /// <summary>
        /// LogSettingsInfo updates only the log level in DashboardSettings. A BaseStyle is added as
        /// a separate deep clone to every theme the user can edit that lacks its name; a failed
        /// theme save removes the clone again in memory and is only logged. An
        /// EscalationAlertMessage saves its inner alert. A ProjectDefinition must pass the write
        /// rule for the session's application type. An audit record is queued on success and on
        /// failure, but only for users and roles.
        /// </summary>
        internal void SaveObject(Guid sessionId, InsightObject insightObject, string tenantId = null)
        {
            User user = null;
            try
            {
				_logger.DebugFormat("Saving object... Type: {0}, Id: {1}", insightObject.GetType().Name, insightObject.Id);
				Session session = GetSession(sessionId, true);
                user = session.User;
                var cache = GetStorage(tenantId, session, user);
                var settings = insightObject as LogSettingsInfo;
                var alert = insightObject as EscalationAlertMessage;
                if (settings != null)
                {
                    DashboardSettings currentSettings = cache.LoadOrCreateDocument<DashboardSettings>();
                    currentSettings.LogLevel = settings.LogLevel;
                    cache.SaveDocument(currentSettings, user);
                }
                else if (insightObject is BaseStyle)
                {
                    foreach (DashboardTheme theme in GetUserEditableDocuments<DashboardTheme>(user, cache))
                    {
                        // Create clone of style for every theme to avoid the scenario where you add the same instance to every theme
                        BaseStyle styleClone = CloneUtils.DeepClone((BaseStyle) insightObject);

                        // Check if Style or Theme with this name already exists.
                        if (!theme.Styles.ContainsName(styleClone.Name))
                        {
                            try
                            {
                                theme.Styles.Add(styleClone);
                                cache.SaveDocument(theme, user);
                            }
                            catch (Exception e)
                            {
                                theme.Styles.Remove(styleClone);
                                _logger.WarnFormat("Could not add style to the theme '{0}'. {1}", theme.Name, e);
                            }
                        }
                        else
                        {
                            _logger.WarnFormat("Style with name '{0}' already exists.", styleClone.Name);
                        }
                    }
                }
                else if (alert != null)
                {
                    cache.SaveDocument(alert.AlertMessage, user);
                }
                else if(insightObject is ProjectDefinition)
                {
                    var tenant = GetTenant(sessionId, tenantId);
                    var documentType = typeof (ProjectDefinition).Name;
                    List<DocumentRule> rules;
                    // Rules are keyed by the document type name. When no rule exists for the
                    // session's application type, the project is saved without validation.
                    if(DocumentConstants.Rules.TryGetValue(documentType, out rules))
                    {
                        EApplicationType applicationType = session.ApplicationType;
                        var rule = rules.Find(r => r.ApplicationType == applicationType);
                        string msg;
                        if (rule != null && !rule.Validate(applicationType, EOpeartionType.Write, user, IsMultiTenantMode, tenant, out msg))
                        {
                            throw new Exception(msg);
                        }
                    }
                    cache.SaveDocument(insightObject, user);
                }
                else
                {
                    cache.SaveDocument(insightObject, user);
                }

                AddInsightLog(sessionId, tenantId, user, insightObject, InsightLogRecord.EventType.ChangeEvent, true);
            }
            catch (Exception e)
            {
                AddInsightLog(sessionId, tenantId, user, insightObject, InsightLogRecord.EventType.ChangeEvent, false);
                _logger.Error("Could not save object.", e);
                throw;
            }
        }

        /// <summary>
        /// MTAdminId with a tenant id gets that tenant's storage, and MTAdminId without one gets
        /// the tenant admin storage. Every other user gets the storage of their own TenantId,
        /// whatever tenantId is passed.
        /// </summary>
        private IDocumentStorage GetStorage(string tenantId, Session session, User user)
        {
            if (user.ID == MTAdminId && !string.IsNullOrEmpty(tenantId))
            {
                return GetStorage(tenantId);
            }
            if (user.ID == MTAdminId)
            {
                return _tenantAdminStorage;
            }
            return GetStorage(user.TenantId);
        }

        /// <summary>
        /// Only InsightUser and Role changes are logged, with an object id of the form
        /// Type:Id:'Name'. Audit errors are suppressed when the operation itself failed and
        /// propagate after a success.
        /// </summary>
        private void AddInsightLog(Guid sessionId, string tenantId, User currentUser, InsightObject insightObject,
                                   InsightLogRecord.EventType operation, bool isSuccess)
        {
            if (insightObject != null)
            {
                if (insightObject is InsightUser || insightObject is Role)
                {
                    var objId = string.Format("{0}:{1}:'{2}'", insightObject.GetType().Name, insightObject.Id, insightObject.Name);
                    var logRecord = InsightLogRecord.Create(currentUser, operation, string.Empty, objId,
                                                            new ParametersDictionary(EApplicationType.InsightStudio),
                                                            isSuccess);
                    AddInsightLog(sessionId, tenantId, logRecord, !isSuccess);
                }
            }
        }

        /// <summary>
        /// Same as the object overload but keyed by type name, with the id written in Guid "N"
        /// format, which has no hyphens.
        /// </summary>
        private void AddInsightLog(Guid sessionId, string tenantId, User currentUser, string type, Guid objectId,
                                   InsightLogRecord.EventType operation, bool isSuccess)
        {
            if (type == typeof (InsightUser).Name || type == typeof(Role).Name)
            {
                var objId = string.Format("{0}:{1}", type, objectId.ToString("N"));
                var logRecord = InsightLogRecord.Create(currentUser, operation, string.Empty, objId,
                                                        new ParametersDictionary(EApplicationType.InsightStudio), isSuccess);
                AddInsightLog(sessionId, tenantId, logRecord, !isSuccess);
            }
        }

        /// <summary>
        /// Prefers the X_ForwardClientIp header, then the remote endpoint address. Returns an empty
        /// string outside a WCF operation or when neither property is present.
        /// </summary>
        private string GetClientUrl()
        {
            OperationContext operationContext = OperationContext.Current;
            if (operationContext != null)
            {
                var httpProperty = operationContext.IncomingMessageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;

                if (httpProperty != null)
                {
                    string ip = httpProperty.Headers["X_ForwardClientIp"];
                    if (!String.IsNullOrEmpty(ip))
                        return ip;
                }

                var endpoint = operationContext.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;

                if (endpoint != null)
                {
                    return endpoint.Address;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// A null or empty list returns before any session check. The session and licence are
        /// checked once here and again inside each SaveObject. Saving stops at the first failure,
        /// and objects saved before it stay saved.
        /// </summary>
        internal void SaveObjects(Guid sessionId, List<InsightObject> objects, string tenantId = null)
        {
            if (objects == null || objects.Count == 0)
            {
                return;
            }
            try
            {
				_logger.DebugFormat("Saving objects...");
                CheckSession(sessionId, true, tenantId);
                foreach (InsightObject insightObject in objects)
                {
                    SaveObject(sessionId, insightObject, tenantId);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Could not save object.", e);
                throw;
            }
        }

        /// <summary>
        /// Deletes by id through the storage chosen for the user. The audit record uses the
        /// NoAccessEvent type on both success and failure, and only users and roles are actually
        /// logged.
        /// </summary>
        internal void DeleteObjectById(Guid sessionId, string objectType, Guid id, string tenantId)
        {
            User user = null;
            try
            {
				_logger.DebugFormat("Deletting object... Type: {0}, Id: {1}", objectType, id);
                Session session = GetSession(sessionId, true);
                user = session.User;
                var cache = GetStorage( tenantId, session, user);
                cache.Delete(id, user, objectType);

                AddInsightLog(sessionId, tenantId, user, objectType, id, InsightLogRecord.EventType.NoAccessEvent, true);
            }
            catch (Exception e)
            {
                AddInsightLog(sessionId, tenantId, user, objectType, id, InsightLogRecord.EventType.NoAccessEvent, false);
                _logger.Error("Could not delete object.", e);
                throw;
            }
        }

        /// <summary>
        /// A BaseStyle is removed from every theme the user can edit that holds a style with the
        /// same Id; if the theme save fails, the style is put back in memory. Other objects are
        /// deleted by id with no type hint. Audit and error handling match DeleteObjectById.
        /// </summary>
        internal void DeleteObject(Guid sessionId, InsightObject insightObject, string tenantId = null)
        {
            User user = null;
            try
            {
				_logger.DebugFormat("Deletting object... Type: {0}, Id: {1}", insightObject.GetObjectType(), insightObject.Id);
                Session session = GetSession(sessionId, true);
                user = session.User;
                IDocumentStorage cache = GetStorage(tenantId, session, user);
                if (insightObject is BaseStyle)
                {
                    foreach (DashboardTheme theme in GetUserEditableDocuments<DashboardTheme>(user, cache))
                    {
                        // Find style that will be deleted.
                        BaseStyle style =
                            theme.Styles.FirstOrDefault(candidate => candidate.Id == insightObject.Id);

                        // Check if Style exists in this theme.
                        if (style != null)
                        {
                            try
                            {
                                theme.Styles.Remove(style);
                                cache.SaveDocument(theme, user);
                            }
                            catch (Exception e)
                            {
                                theme.Styles.Add(style);
                                _logger.WarnFormat("Could not add style to theme '{0}'. {1}", theme.Name, e);
                            }
                        }
                    }
                }
                else
                {
                    cache.Delete(insightObject.Id, session.User,null);
                }

                AddInsightLog(sessionId, tenantId, user, insightObject, InsightLogRecord.EventType.NoAccessEvent, true);
            }
            catch (Exception e)
            {
                AddInsightLog(sessionId, tenantId, user, insightObject, InsightLogRecord.EventType.NoAccessEvent, false);
                _logger.Error("Could not delete object.", e);
                throw;
            }
        }

        /// <summary>
        /// Nulls are rejected up front. The result is a lazy query that keeps only documents on
        /// which the user's right, checked with an empty project id, is exactly Edit.
        /// </summary>
        private static IEnumerable<T> GetUserEditableDocuments<T>(User user, IReadDocumentStorage storage)
            where T : IIdentifiable
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }

            return storage.GetAllDocuments<T>().Where(
                document => user.GetRight(Guid.Empty, document.Id, document.OwnerId) == ERight.Edit);
        }

        /// <summary>
        /// The container is chosen from the session's tenant, or from tenantId when the user is
        /// MTAdminId.
        /// </summary>
        internal void ClearServiceCache(Guid sessionId, string tenantId = null)
        {
            TenantContainer container = GetContainerFromSession(sessionId, tenantId);
            container.Cache.ClearCache();
        }

        /// <summary>
        /// SQL functions are read from the storage GetStorage picks for the user and re-registered
        /// under the tenantId argument, with the extra flag set to true.
        /// </summary>
        public void RefreshSqlFunctionCache(Guid sessionId, string tenantId)
        {
            var session = GetSession(sessionId, true);
            var user = session.User;
            var storage = GetStorage(tenantId, session, user);
            var addSqlFunction = storage.GetAllDocuments<SQLFunctionDocument>();
            QueryTemplateLoader.Instance.SetAdditionSQlFunction(addSqlFunction, tenantId, true);
		}

		/// <summary>
		/// Runs at most once per process. The timer fires immediately and then every
		/// DashboardAuditFrequency. Each tick takes both queues under one lock, writes them outside
		/// the lock, and then asks the licence provider to check and notify for every tenant
		/// container. A flush failure is logged, and the records it took are not put back.
		/// </summary>
		private void CreateDashboardUsageLogTimer()
		{
		    if (_sAuditTimer != null)
		    {
		        return;
		    }
            try
			{
                _sAuditTimer = new Timer(_ =>
					{
						try
						{

					        var auditRecords = new List<InsightLogRecord>();
                            var namedUsersToUpdate = new List<NamedUserInfo>();
                            lock (_sAuditRecords)
							{
                                // Copying and clearing inside one lock keeps a concurrent
                                // AddInsightLog from adding a record between the copy and the
                                // clear, so none is lost or written twice.
                                auditRecords.AddRange(_sAuditRecords);
								_sAuditRecords.Clear();

								namedUsersToUpdate.AddRange( _sNamedUsersToUpdate);
								_sNamedUsersToUpdate.Clear();
							}

							if (auditRecords.Any())
							{
                                // Database writes happen after the lock is released, so callers of
                                // AddInsightLog do not wait on I/O.
                                WriteInsightLog(auditRecords);
							}
							
							if (namedUsersToUpdate.Any())
							{
								UpdateNamedUsers(namedUsersToUpdate);
							}
						}
						catch (Exception e)
						{
							_logger.Error("Could not flush audit batches.", e);
						}
					    foreach (var tenantContainer in _tenantStorage.GetAllTenantsContainer())
					    {
					        LicenseProvider.CheckAndSendNotification(tenantContainer.Tenant.TenantId, tenantContainer.Cache);
					    }
					}, null, TimeSpan.Zero, DashboardAuditFrequency);
			}
			catch (Exception e)
			{
				_logger.Error("Could not add audit timer.", e);
			}
		}

		/// <summary>
		/// The whole body runs under the queue lock. Level starts at Info and, for a live session
		/// of an ordinary user, comes from the DashboardSettings of tenantId's storage. Process
		/// events are dropped unless that level includes Service; other records are stamped and
		/// queued. hideException chooses between logging and rethrowing any failure.
		/// </summary>
		internal void AddInsightLog(Guid sessionId, string tenantId, InsightLogRecord insightLogRecord, bool hideException = false)
		{
			try
			{
				lock (_sAuditRecords)
			    {
				    Session session;
				    Session userSession = sessionId != Guid.Empty && TryGetSession(sessionId, out session)
				                              ? session
				                              : null;

				    ELogLevel level = ELogLevel.Info;
				    if (userSession != null && userSession.User.ID != MTAdminId)
				    {
				        level =
				            GetStorage(tenantId).LoadOrCreateDocument<DashboardSettings>().
				                LogLevel;
				    }

					//If the log level doesn't include service events, don't log them
				    if ((insightLogRecord.Event == InsightLogRecord.EventType.ProcessStart ||
				         insightLogRecord.Event == InsightLogRecord.EventType.ProcessOk ||
				         insightLogRecord.Event == InsightLogRecord.EventType.ProcessIndex ||
				         insightLogRecord.Event == InsightLogRecord.EventType.ProcessError) && !level.HasFlag(ELogLevel.Service))
				    {
				    }
				    else
				    {
				        // Only records that pass the service-level filter get a source address and
				        // are queued. Records of the MTAdminId user keep whatever TenantId they
				        // already carry.
				        insightLogRecord.SourceIP = GetClientUrl();
				        if (insightLogRecord.UserId != MTAdminId)
				        {
				            insightLogRecord.TenantId = tenantId;
				        }

				        _sAuditRecords.Add(insightLogRecord);
				    }

				    // Named-user tracking is separate from the level filter. It queues successful
				    // logins, rejections and admissions for all users except MTAdminId and
				    // TemplateProcessingId.
				    if (insightLogRecord.UserId != TemplateProcessingId &&
				        insightLogRecord.UserId != MTAdminId)
				    {
				        if ((insightLogRecord.Event == InsightLogRecord.EventType.Login && insightLogRecord.IsSuccess) ||
				            (insightLogRecord.Event == InsightLogRecord.EventType.UserIsRejected) ||
				            (insightLogRecord.Event == InsightLogRecord.EventType.UserIsAdmitted))
				        {
				            // Since && binds tighter than ||, LastLoginTime is set to now for any
				            // Login and for a rejection marked successful. Other cases, including
				            // AddUsersToRejected's records with IsSuccess false and all
				            // admissions, get DateTime.MinValue, which UpdateNamedUsers treats as
				            // leaving the stored time unchanged.
				            var info = new NamedUserInfo(insightLogRecord.UserId, insightLogRecord.UserName)
				                           {
				                               IsRejected = insightLogRecord.Event == InsightLogRecord.EventType.UserIsRejected,
				                               TenantId = tenantId,
				                               LastLoginTime =
				                                   (insightLogRecord.Event == InsightLogRecord.EventType.Login ||
				                                    insightLogRecord.Event == InsightLogRecord.EventType.UserIsRejected &&
				                                    insightLogRecord.IsSuccess)
				                                       ? DateTime.Now
				                                       : DateTime.MinValue
				                           };
				            _sNamedUsersToUpdate.Add(info);
				        }
				    }
			    }
			}
			catch (Exception e)
			{
			    if (hideException)
			    {
			        _logger.Error("Add insight log error", e);
			    }
                else
                {
                    throw;
                }
			}
		}

        /// <summary>
        /// Groups records by tenant id, with an empty id filed under DefaultTenant, and builds one
        /// SqlFastInsert per tenant with eight INSIGHTLOG columns. AddRow values follow the column
        /// order. For example, three records for "a" and two with no tenant give two inserts: one
        /// to tenant "a" and one to the admin or single database.
        /// </summary>
        private void WriteInsightLog(IEnumerable<InsightLogRecord> auditRecords)
        {
            var fastInserts = new Dictionary<string, SqlFastInsert>();
            Func<SqlFastInsert> getNewFastInsert = () =>
                                                   {
                                                       var fastInsert = new SqlFastInsert("INSIGHTLOG", false);
                                                       fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "Datetime", DbType.DateTime, quote: true));
                                                       fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "User", DbType.String, quote: true));
                                                       fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "ProjectId", DbType.String, quote: true));
                                                       fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "Event", DbType.String, quote: true));
                                                       fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "Value", DbType.String, quote: true));
                                                       fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "ApplicationType", DbType.String, quote: true));
                                                       fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "IsSuccess", DbType.Boolean, quote: true));
                                                       fastInsert.AddColumn(new SqlColumn(fastInsert.Table, "SourceIP", DbType.String, quote: true));
                                                       
                                                       return fastInsert;
                                                   };

            foreach (var auditRecord in auditRecords)
            {
                var tenantId = string.IsNullOrEmpty(auditRecord.TenantId) ? DefaultTenant : auditRecord.TenantId;

                if (!fastInserts.ContainsKey(tenantId))
                {
                    fastInserts.Add(tenantId, getNewFastInsert());
                }
                
                fastInserts[tenantId].AddRow(auditRecord.Datetime, auditRecord.UserName, auditRecord.ProjectId, auditRecord.Event, auditRecord.Value, auditRecord.ApplicationType.ToString(), auditRecord.IsSuccess, auditRecord.SourceIP);
            }
            
            // One statement per tenant. If one throws, the later tenants in this batch are not
            // written and the timer callback logs the error.
            fastInserts.ForEach(
                pair =>
                SqlQueryExecutor.ExecuteNonQuery(this.GetTenantOrAdminConnection(pair.Key), pair.Value));
        }

        /// <summary>
        /// Multi tenant mode sends an empty tenant id to the tenant admin database and others to
        /// the tenant's admin database. Single tenant mode always reaches the one database through
        /// its storage.
        /// </summary>
        private ConnectionInformation GetTenantOrAdminConnection(string tenantId)
        {
            if (IsMultiTenantMode)
            {
                return string.IsNullOrEmpty(tenantId) ? _tenantAdminConnection : GetConnection(tenantId);
            }
            return GetConnection(tenantId);
        }

        /// <summary>
        /// Single tenant mode returns the one tenant's admin connection. Multi tenant mode returns
        /// the shared tenant admin connection.
        /// </summary>
        public ConnectionInformation GetMainConnection()
        {
            if (!IsMultiTenantMode)
            {
                return GetConnection(DefaultTenant);
            }
            return _tenantAdminConnection;
        }

        /// <summary>
        /// Loads existing NAMEDUSERS ids once per tenant per batch. A known id, matched ignoring
        /// case, gets ISREJECTED updated and LASTLOGINTIME only when it is not MinValue. An unknown
        /// id is inserted and added to the set, so a second entry for that user in the same batch
        /// becomes an update instead of a second insert.
        /// </summary>
        private void UpdateNamedUsers(List<NamedUserInfo> namedUsersToUpdate)
        {
                var existingUsers = new Dictionary<string, HashSet<string>>();
                foreach (var namedUserInfo in namedUsersToUpdate)
                {
                    if (!existingUsers.ContainsKey(namedUserInfo.TenantId))
                    {
                        var select = new SqlSelect("NAMEDUSERS", "ID");
                        using (var reader = SqlQueryExecutor.ExecuteReader(GetConnection(namedUserInfo.TenantId), select))
                        {
                            var userIds = new HashSet<string>();
                            while (reader.Read())
                            {
                                string userId = reader.GetString(0);
                                userIds.Add(userId);
                            }
                            existingUsers.Add(namedUserInfo.TenantId, userIds);
                        }
                    }

                    if (existingUsers[namedUserInfo.TenantId].Contains(namedUserInfo.Id, StringComparer.OrdinalIgnoreCase))
                    {
                        var update = new SqlUpdate("NAMEDUSERS");
                        update.AddColumn("ISREJECTED", new SqlConstant(namedUserInfo.IsRejected));
                        if (namedUserInfo.LastLoginTime != DateTime.MinValue)
                        {
                            update.AddColumn("LASTLOGINTIME", new SqlConstant(namedUserInfo.LastLoginTime));
                        }

                        update.Where = new SqlMathExpression(new SqlColumn(update.Table, "ID"),
                                                             SqlOperator.Equal,
                                                             new SqlConstant(namedUserInfo.Id));
                        SqlQueryExecutor.ExecuteNonQuery(GetConnection(namedUserInfo.TenantId), update);
                    }
                    else
                    {
                        var insert = new SqlInsert("NAMEDUSERS", new string[0]);
                        insert.AddColumnAndValue("ID", new SqlConstant(namedUserInfo.Id));
                        insert.AddColumnAndValue("NAME", new SqlConstant(namedUserInfo.Name));
                        insert.AddColumnAndValue("ISREJECTED", new SqlConstant(namedUserInfo.IsRejected));
                        insert.AddColumnAndValue("LASTLOGINTIME",
                                                 new SqlConstant(namedUserInfo.LastLoginTime));

                        SqlQueryExecutor.ExecuteNonQuery(GetConnection(namedUserInfo.TenantId), insert);
                        existingUsers[namedUserInfo.TenantId].Add(namedUserInfo.Id);
                    }
                }
        }

        /// <summary>
        /// Deletes INSIGHTLOG rows with Datetime at or before olderThan. tenantId is passed to
        /// CheckSession but not to GetConnectionFromSession, so the target database follows the
        /// session's user. Errors are logged and rethrown.
        /// </summary>
        internal void RemoveInsightLog(Guid sessionId, DateTime olderThan, string tenantId)
        {
            try
            {
                _logger.Debug("RemoveInsightLog");
                CheckSession(sessionId, true, tenantId);

                var select = new SqlDelete("INSIGHTLOG");
                select.Where = new SqlMathExpression(new SqlColumn(select.From, "Datetime"),
                                                     SqlOperator.LessOrEqual,
                                                     new SqlConstant(olderThan));
                SqlQueryExecutor.ExecuteNonQuery(GetConnectionFromSession(sessionId), select);
            }
            catch (Exception e)
            {
                _logger.Error("Could not RemoveInsightLog.", e);
                throw;
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Disposes every tenant cache the tenant storage holds, skipping null ones. The static
        /// timer and queues are left running.
        /// </summary>
        public void Dispose()
        {
            foreach (var tenantContainer in _tenantStorage.GetAllTenantsContainer())
            {
                tenantContainer.Cache?.Dispose();
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Removes every ProjectIndex row for the project after a session check without licence.
        /// </summary>
        public void DeleteFromIndex(Guid sessionId, Guid projectId, string tenantId = null)
        {
            CheckSession(sessionId, false, tenantId); 
            var insert = new SqlDelete("ProjectIndex");
            insert.Where.Items.Add(new SqlColumn(insert.From, "ProjectId", DbType.Object) { Quote = true },
                                   SqlOperator.Equal,
                                   new SqlConstant(projectId));
            SqlQueryExecutor.ExecuteNonQuery(GetConnectionFromSession(sessionId, tenantId), insert);
        }

        /// <summary>
        /// Removes ProjectIndex rows matching both the project and the document.
        /// </summary>
        public void DeleteFromIndex(Guid sessionId, Guid projectId, Guid documentId, string tenantId = null)
        {
            CheckSession(sessionId, false, tenantId);
            var insert = new SqlDelete("ProjectIndex");
            insert.Where.Items.Add(new SqlColumn(insert.From, "ProjectId", DbType.Object) { Quote = true },
                                   SqlOperator.Equal,
                                   new SqlConstant(projectId),
                                   SqlOperator.And,
                                   new SqlColumn(insert.From, "DocumentId", DbType.Object) { Quote = true },
                                   SqlOperator.Equal,
                                   new SqlConstant(documentId));
            SqlQueryExecutor.ExecuteNonQuery(GetConnectionFromSession(sessionId, tenantId), insert);
        }

        /// <summary>
        /// Rewrites ProjectName on all ProjectIndex rows of the project.
        /// </summary>
        public void UpdateIndexProjectName(Guid sessionId, Guid projectId, string projectName, string tenantId)
        {
            CheckSession(sessionId, false, tenantId);
            var update = new SqlUpdate("ProjectIndex");
            update.AddColumn("ProjectName", new SqlConstant(projectName));
            update.Where.Items.Add(new SqlColumn(update.Table, "ProjectId", DbType.Object) { Quote = true },
                                   SqlOperator.Equal,
                                   new SqlConstant(projectId));
            SqlQueryExecutor.ExecuteNonQuery(GetConnectionFromSession(sessionId, tenantId), update);
        }

        /// <summary>
        /// An empty list returns before the session check. Every object becomes one row of a single
        /// bulk insert.
        /// </summary>
        public void SaveIndexForDocument(Guid sessionId, List<IndexObject> indexes, string tenantId = null)
        {
            if (indexes.Count == 0)
            {
                return;
            }
            CheckSession(sessionId, false, tenantId);

            var insert = new SqlFastInsert("ProjectIndex", false);
            insert.AddColumn("ProjectId", DbType.Guid, null);
            insert.AddColumn("ProjectName", DbType.String, null);
            insert.AddColumn("DocumentId", DbType.Guid, null);
            insert.AddColumn("DocumentName", DbType.String, null);
            insert.AddColumn("DocumentCategory", DbType.String, null);
            insert.AddColumn("DocumentPart", DbType.String, null);
            foreach (var indexObject in indexes)
			    {
					string documentPart = indexObject.DocumentPart;
					// DocumentPart is cut to its first 2000 characters; longer text is not stored.
					if (documentPart != null && documentPart.Length > 2000)
					{
						documentPart = indexObject.DocumentPart.Substring(0, 2000);
					}
					insert.AddRow(indexObject.ProjectId,
								  indexObject.ProjectName,
								  indexObject.DocumentId,
								  indexObject.DocumentName,
								  indexObject.DocumentCategory,
								  documentPart);
			    }
            SqlQueryExecutor.ExecuteNonQuery(GetConnectionFromSession(sessionId, tenantId), insert);
        }

        /// <summary>
        /// Matches DocumentPart case-insensitively as a substring through LOWER(...) LIKE
        /// '%query%', so % and _ inside the query also act as wildcards. Matching parts of one
        /// document are joined with ", ". Results are then filtered by the user's project and
        /// document rights, so the logged count, taken before filtering, can be higher than what is
        /// returned.
        /// </summary>
        public List<IndexObject> Search(Guid sessionId,  string query)
        {
            Session session = GetSession(sessionId, true);

            Stopwatch stopwatch = Stopwatch.StartNew();

            var selectFile = new SqlSelect("ProjectIndex",
                                   "ProjectId",
                                   "ProjectName",
                                   "DocumentId",
                                   "DocumentName",
                                   "DocumentPart",
                                    "DocumentCategory");

            selectFile.Where.Items.Add(new SqlFunction("LOWER",
                                                       new SqlColumn(@selectFile.From,
                                                                     "DocumentPart",
                                                                     DbType.Object)),
                                       SqlOperator.Like, new SqlConstant("%" + query.ToLower() + "%"));
            var result = new List<IndexObject>();
            var tempResult = new Dictionary<Guid, Dictionary<Guid, Pair<IndexObject, List<string>>>>();
            // Reads from the database of the session's own connection; the session is
            // licence-checked above.
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(GetConnectionFromSession(sessionId), selectFile))
            {
                int i = 0;
                while (reader.Read())
                {
                    Guid projectId = reader.GetGuid(0);
                    Guid documentId = reader.GetGuid(2);

                    if(!tempResult.ContainsKey(projectId))
                    {
                        tempResult.Add(projectId, new Dictionary<Guid, Pair<IndexObject, List<string>>>());
                    }
                    if(!tempResult[projectId].ContainsKey(documentId))
                    {
                        var indexObject = new IndexObject
                            {
                                ProjectId = projectId,
                                ProjectName = reader.GetString(1),
                                DocumentId = documentId,
                                DocumentName = reader.GetString(3),
                                DocumentCategory = reader.GetValue(5).ToString()
                            };
                        List<string> lines = new List<string>();
                        tempResult[projectId].Add(documentId, new Pair<IndexObject,List<string>>(indexObject, lines));
                        i++;
                    }
                    tempResult[projectId][documentId].Second.Add(reader.GetString(4));
                    // i counts distinct documents and is tested after a row is stored. The break
                    // comes on the row that adds the 101st document, so at most 101 documents are
                    // collected.
                    if(i > SearchResultCount)
                    {
                        break;
                    }
                }
            }

            foreach (var projectDocuments in tempResult.Values)
            {
                foreach (Pair<IndexObject, List<string>> pair in projectDocuments.Values)
                {
                    pair.First.DocumentPart = string.Join(", ", pair.Second);
                    result.Add(pair.First);
                }
            }
            stopwatch.Stop();
            _logger.InfoFormat("Search string={0} result count= {1} execution time={2}", query, result.Count, stopwatch.Elapsed);
            return result.Where(indexObject =>
                           session.User.CheckProjectRight(indexObject.ProjectId) &&
                           session.User.CheckAccessRight(indexObject.ProjectId, indexObject.DocumentId, null)).ToList();
        }

        #endregion

        #region Methods if getting session from out of manager

        /// <summary>
        /// The category name comes from DocumentHandler and the results are cast to T. An object of
        /// another type in the result would make Cast throw InvalidCastException.
        /// </summary>
        internal List<T> GetAllObjects<T>(Guid sessionId, bool checkLicense = true, string tenantId = null) where T : InsightObject
        {
            var categoryName = DocumentHandler.GetCategory<T>();
            return GetAllObjects(sessionId, new[] {categoryName}, tenantId, checkLicense).Cast<T>().ToList();
        }

        /// <summary>
        /// Converts each type to its category name and passes no tenant id.
        /// </summary>
        internal List<InsightObject> GetAllObjects(Guid sessionId, params Type[] objectTypes)
        {
            return GetAllObjects(sessionId, objectTypes.Select(DocumentHandler.GetCategory), null);
        }

        internal T GetObject<T>(Guid sessionId, Guid id, string tenantId = null) where T : InsightObject
        {
            var categoryName = DocumentHandler.GetCategory<T>();
            return GetObject(sessionId, categoryName, id, tenantId) as T;
        }

        #endregion

        /// <summary>
        /// Licence-checks the session, then pairs it with the cache of the session's tenant.
        /// </summary>
        internal SessionDocuments GetSessionDocuments(Guid sessionId)
        {
            return GetSessionDocuments(GetSession(sessionId, true));
        }

        internal SessionDocuments GetSessionDocuments(Session session)
        {
            var container = GetContainer(session.TenantId);
            return new SessionDocuments(session, container.Cache);
        }

        /// <summary>
        /// In multi tenant mode the scheduler host and port go to the tenant admin database.
        /// Otherwise they go to the session's connection.
        /// </summary>
        public void StoreSchedulerHost(Guid sessionId, string hostName, int schedulerPort)
        {
            var conn = IsMultiTenantMode ? TenantAdminConnection : GetConnectionFromSession(sessionId);
            PropertyManager.SetProperty("HAMainSchedulerHost", hostName, conn);
            PropertyManager.SetProperty("HAMainSchedulerPort", schedulerPort.ToString(), conn);
        }

        internal List<NamedUserInfo> GetAllNamedUsers(Guid sessionId, string tenantId)
        {
            return LogSettingsHelper.GetNamedUsers(GetConnectionFromSession(sessionId, tenantId));
        }

        /// <summary>
        /// Queues one UserIsRejected record per id. IsSuccess is false, so an update changes only
        /// ISREJECTED. The ids are then removed from the tenant's named users in the licence
        /// provider.
        /// </summary>
        internal void AddUsersToRejected(Guid sessionId, List<string> ids)
        {
            var session = GetSession(sessionId, false);
            var tenantId = session.TenantId;
            foreach (var id in ids)
            {
                AddInsightLog(sessionId, tenantId, new InsightLogRecord(null, InsightLogRecord.EventType.UserIsRejected, new ParametersDictionary(session.ApplicationType), false) { UserId = id }, true);
            }

            LicenseProvider.RemoveNamedUsers(tenantId, ids);
        }

        /// <summary>
        /// Each id is checked against the licence before its admission record is queued. A failing
        /// check stops the loop, and ids queued before it stay queued.
        /// </summary>
        internal void AddUsersToAdmitted(Guid sessionId, List<string> ids)
        {
            var session = GetSession(sessionId, false);
            var tenantId = session.TenantId;
            foreach (var id in ids)
            {
                LicenseProvider.CheckNamedUser(tenantId, id);

                AddInsightLog(sessionId, tenantId, new InsightLogRecord(null, InsightLogRecord.EventType.UserIsAdmitted, new ParametersDictionary(session.ApplicationType), false) { UserId = id }, true);
            }
        }

		/// <summary>
		/// tenantId defaults to the user's own. Sessions of the viewer, web studio and feed
		/// processing applications are left out. The rest show role names resolved from roles the
		/// user may see, newest login first. Project and admin database details that fail are
		/// logged and left partly filled instead of failing the whole call.
		/// </summary>
		public AdminDashboardData GetAdminDashboardData(ComponentToken token, Session session, Func<ComponentToken, ConnectionInformation, long> getDatabaseSize, string tenantId = null)
		{
            if(string.IsNullOrEmpty(tenantId))
                tenantId = session.User.TenantId;
            // Only the MTAdminId user honours tenantId; others always get their own tenant's
            // storage.
            IDocumentStorage cache = GetStorage(session.User, tenantId);

			var metadata = new AdminDashboardData();

			var roles = InsightObjectFactory.FilterDocuments<Role>(session.User, cache).ToDictionary(r => r.Id, r => r);

		    Session[] sessions = _helper.GetActiveSessions(tenantId);

		    EApplicationType[] skipApplication = new[]{EApplicationType.ViewerWebApplication, EApplicationType.InsightWebStudio, EApplicationType.FeedProcessingHost};
		    metadata.Sessions = (from s in sessions
		                         where !skipApplication.Contains(s.ApplicationType)
		                         let s1 = s
                                 let userRoles =
                                     from roleId in s1.User.MemberOf
                                     where roles.ContainsKey(roleId)
                                     select roles[roleId]
                                 let roleNames = (from userRole in userRoles select userRole.Name).ToArray()
		                         select new ActiveSession
                                 {
                                     SessionId = s.Id,
                                     UserName = s.User.Login ?? "",
                                     Roles = roleNames,
                                     ApplicationType = s.ApplicationType,
                                     LoginTime = s.LoginTime
                                 })
		        .OrderByDescending(s => s.LoginTime)
		        .ToArray();
			
			// GetAllObjects<T> returns a List<T>, so the as cast yields the list and not null.
			var projects = GetAllObjects<ProjectDefinition>(token.SessionId, checkLicense: true, tenantId: tenantId) as List<ProjectDefinition>;
			var lastAccessDates = LogSettingsHelper.GetProjectsAccessedTime(cache, (from item in projects select item.Id).ToList());
			
			metadata.Projects = projects.Select(p =>
                                 {
                                     var details = new ProjectDetails { Definition = p };
                                     try
                                     {
                                         details.DataSources = DirectGetProjectDataSources(p.MetaConnection);

                                         details.DataDBReference = DirectGetDataDBReferenceForProject(p.MetaConnection);

                                         // The data database is matched by id first, then by name.
                                         // SingleOrDefault throws on duplicate matches; that
                                         // exception, like any other here, is caught below and
                                         // leaves the project's details partial.
                                         var dsDataDB =
                                             details.DataSources.SingleOrDefault(ds => ds.Id == details.DataDBReference.Id) ??
                                             details.DataSources.SingleOrDefault(ds => ds.Name == details.DataDBReference.Name);

                                         // Sets DataConnection on the project definition itself,
                                         // or null when no data source matched.
                                         p.DataConnection = dsDataDB?.ConnectionInformation;
                                         if (p.DataConnection != null)
                                         {
                                             var size = getDatabaseSize(token, p.DataConnection);
                                             // The size is divided by 1024 and truncated; for
                                             // example 5,242,880 becomes 5120.
                                             details.DataDBSize = (int)(size / 1024);
                                         }

                                         details.Definition.LastChangedTime = LogSettingsHelper.GetLastChangedTime(p.MetaConnection) ?? details.Definition.LastChangedTime;

                                         details.LastAccessedTime = lastAccessDates.GetValueOrDefault(p.Id);
                                     }
                                     catch (System.Exception ex)
                                     {
                                         _logger.WarnFormat("Can not get data for project {0}: {1}", p.Name, ex);
                                     }
                                     return details;
                                 }).ToArray();

            try
            {
                var connection = GetContainer(tenantId).Tenant.AdminConnection;
                var size = getDatabaseSize(token, connection);
                metadata.AdminDBSize = (int)(size / 1024);
            }
            catch(Exception e)
            {
                _logger.WarnFormat(
                   "Can not get Admin DB size: {0}", e);
            }

            return metadata;
		}

        /// <summary>
        /// Reads DataSource containers straight from the project's meta database. Containers whose
        /// XML cannot be parsed are skipped.
        /// </summary>
        private DataSourceInfo[] DirectGetProjectDataSources(ConnectionInformation metaConnection)
        {
            DBRepository repo = new DBRepository(metaConnection);

            var containers = repo.GetContainers(new[] {"DataSource"});

            return (from container in containers
                    select new{container = container, ds = GetDirctDataSourceInfo(container)}
                     into _
                    where _.ds != null
                    select _.ds).ToArray();
        }

        /// <summary>
        /// Follows DataSource/Connections/ConnectionContainer/Connection, taking the first element
        /// at each level. Any missing element or attribute throws, which is logged and turned into
        /// null. The connection string is kept in CryptedConnectionString.
        /// </summary>
        private DataSourceInfo GetDirctDataSourceInfo(DocumentContainer container)
        {
            try
            {
                XDocument rootDocument = XmlHelper.XLoad(container.Data);
                var connectionElement = rootDocument
                            .Element("DataSource")
                            .Element("Connections")
                            .Element("ConnectionContainer")
                            .Element("Connection");

                var ci = new ConnectionInformation(connectionElement.Attribute("DatabaseName").Value,
                                                   connectionElement.Attribute("ProviderName").Value, "");

                ci.CryptedConnectionString =
                    connectionElement.Attribute("ConnectionString").Value;

                return new DataSourceInfo
                {
                    Name = container.Name,
                    Id = container.Id,
                    ConnectionInformation = ci
                };
            }
            catch (System.Exception ex)
            {
                _logger.WarnFormat("Can not get data from data source {0}, skiped. Exception {1}", container.Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Reads the SolutionConfigDocument container directly from the meta database.
        /// SingleOrDefault throws if there is more than one. Returns null when there is none or it
        /// has no dataSource element; a malformed Id makes Guid.Parse throw.
        /// </summary>
        DocumentReference<DataSource> DirectGetDataDBReferenceForProject(ConnectionInformation metaConnection)
        {
            DBRepository repo = new DBRepository(metaConnection);

            DocumentContainer container = repo.GetContainers(new[] { "SolutionConfigDocument" }).SingleOrDefault(c => true);
            if (container == null) return null;
            XDocument rootDocument = XmlHelper.XLoad(container.Data);
            var dataSourceElement =
                rootDocument.Element("SolutionConfiguration").Element("dataSource");
            if(dataSourceElement == null) return null;
            return new DocumentReference<DataSource>(Guid.Parse(dataSourceElement.Attribute("Id").Value),
                                                       dataSourceElement.Attribute("Name").Value);
        }

	    /// <summary>
	    /// The helper stores the session. With load balancing on, the session-to-tenant mapping is
	    /// also saved, and that save does nothing in single tenant mode.
	    /// </summary>
	    public void SaveSessionToDB(Guid sessionId, User user)
        {
            _helper.SaveSessionToDB(sessionId,user);
	        if (_loadBalancingEnabled)
	        {
                _tenantStorage.SaveSession(sessionId, user.TenantId);
		    }
		}

	    public void AddSessionToCache(Session session)
	    {
            _helper.AddSessionToCache(session);
        }

	    internal IDocumentStorage GetServiceCache(Guid sessionId)
	    {
		    return GetContainerFromSession(sessionId).Cache;
	    }

	    /// <summary>
	    /// Fetches the session without a licence check and picks the storage by its user.
	    /// </summary>
	    internal IDocumentStorage GetStorage(Guid sessionId, string tenantId = null)
	    {
	        var session = GetSession(sessionId, false);
            return GetStorage(session.User, tenantId);
	    }

        /// <summary>
        /// In multi tenant mode an empty id gives the tenant admin storage. Any other id goes to
        /// the tenant storage, which can load the tenant or throw if it is unknown.
        /// </summary>
        internal IDocumentStorage GetStorage(string tenantId)
        {
            if (IsMultiTenantMode && string.IsNullOrEmpty(tenantId))
            {
                return _tenantAdminStorage;
            }
            return _tenantStorage.GetContainer(tenantId).Cache;
        }

        /// <summary>
        /// MTAdminId gets the named tenant's storage, or the tenant admin storage when no tenant id
        /// is given. Everyone else gets the storage of their own TenantId.
        /// </summary>
        internal IDocumentStorage GetStorage(User user, string tenantId = null)
        {
            if (user.ID == MTAdminId)
            {
                if (!string.IsNullOrEmpty(tenantId))
                {
                    return _tenantStorage.GetContainer(tenantId).Cache;
                }
                return _tenantAdminStorage;
            }
            return _tenantStorage.GetContainer(user.TenantId).Cache;
        }

	    /// <summary>
	    /// Returns the connection of the storage GetStorage picks for the session's user.
	    /// </summary>
	    public ConnectionInformation GetConnectionFromSession(Guid sessionId, string tenantId = null)
        {
            var session = GetSession(sessionId, false);
            return GetStorage(session.User, tenantId).ConnectionInformation;
	    }

        internal IDocumentStorage GetStorageFromSession(Guid sessionId, string tenantId = null)
        {
            var session = GetSession(sessionId, false);
            return GetStorage(session.User, tenantId);
        }

        private TenantContainer GetContainer(string tenantId)
        {
            return _tenantStorage.GetContainer(tenantId);
        }

        private Tenant GetTenant(string tenantId)
        {
            return _tenantStorage.GetContainer(tenantId).Tenant;
        }

        /// <summary>
        /// Starts from session.TenantId rather than user.TenantId. Only MTAdminId can redirect it
        /// through a non-empty tenantId.
        /// </summary>
        private TenantContainer GetContainerFromSession(Guid sessionId, string tenantId = null)
	    {
	        var session = GetSession(sessionId, false);
	        var user = session.User;
	        string userTenantIdstring = session.TenantId;

            if (user.ID == MTAdminId && !string.IsNullOrEmpty(tenantId))
            {
                userTenantIdstring = tenantId;
            }

            return _tenantStorage.GetContainer(userTenantIdstring);
        }

        /// <summary>
        /// Returns the tenant container's admin connection. In single tenant mode that is the one
        /// database for any id.
        /// </summary>
        internal ConnectionInformation GetConnection(string tenantId)
        {
            return _tenantStorage.GetContainer(tenantId).Tenant.AdminConnection;
        }

        internal void RestoreAllSessions(string tenantId)
        {
            _helper.RestoreAllSessions(tenantId);
        }

        /// <summary>
        /// MTAdminId with a tenant id acts on that tenant; without one, null is passed as the
        /// tenant. Other users act on their own tenant. GetLicenses, SaveLicense and GetLicense
        /// follow the same three-way dispatch.
        /// </summary>
        public void DeleteLicense(User user, string license, string tenantId = null)
        {
            if (user.ID == MTAdminId && !string.IsNullOrEmpty(tenantId))
            {
                LicenseProvider.DeleteLicense(GetTenant(tenantId), license);
                return;
            }

            if (user.ID == MTAdminId)
            {
                LicenseProvider.DeleteLicense(null, license);
                return;
            }

            LicenseProvider.DeleteLicense(GetTenant(user.TenantId), license);
        }

	    private Tenant GetTenant(ComponentToken token, string tenantId)
	    {
	        return GetTenant(token.SessionId, tenantId);
	    }

		/// <summary>
		/// Returns null for MTAdminId without a tenant id, which CheckSession treats as no tenant
		/// licence to check. Otherwise returns the named tenant for MTAdminId or the user's own
		/// tenant.
		/// </summary>
		public Tenant GetTenant(Guid sessionId, string tenantId)
		{
			var session = GetSession(sessionId, false);
			var user = session.User;

			if (user.ID == MTAdminId)
			{
				if (string.IsNullOrEmpty(tenantId))
				{
					return null;
				}

			    return GetTenant(tenantId); 
			}
			return GetTenant(user.TenantId);
		}

		public List<InsightLicense> GetLicenses(User user, string tenantId = null)
		{
			if (user.ID == MTAdminId && !string.IsNullOrEmpty(tenantId))
			{
				return LicenseProvider.GetLicenses(GetTenant(tenantId));
			}

			if (user.ID == MTAdminId)
			{
				return LicenseProvider.GetLicenses(null);
			}
					
			return LicenseProvider.GetLicenses(GetTenant(user.TenantId));
		}

		public InsightLicense SaveLicense(User user, byte[] license, string tenantId = null)
		{
			if (user.ID == MTAdminId && !string.IsNullOrEmpty(tenantId))
			{
				return LicenseProvider.SaveLicense(GetTenant(tenantId), license);
			}

			if (user.ID == MTAdminId)
			{
				return LicenseProvider.SaveLicense(null, license);
			}

		    return LicenseProvider.SaveLicense(GetTenant(user.TenantId), license);
		}

		/// <summary>
		/// MTAdminId without a tenant id gets MainLicense directly instead of a per-tenant lookup.
		/// </summary>
		public InsightLicense GetLicense(User user, string tenantId = null)
		{
			if (user.ID == MTAdminId && !string.IsNullOrEmpty(tenantId))
			{
				return LicenseProvider.GetLicense(tenantId);
			}

			if (user.ID == MTAdminId)
			{
				return LicenseProvider.MainLicense;
			}

		    return LicenseProvider.GetLicense(user.TenantId);
		}

		/// <summary>
		/// MTAdminId is judged by MainLicense and other users by their tenant's licence.
		/// IsLicenseExpired below uses the same split.
		/// </summary>
		public bool IsLicenseVerified(User user)
		{
			if (user.ID == MTAdminId)
			{
				return LicenseProvider.MainLicense.Verified;
			}

			return LicenseProvider.IsLicenseVerified(user.TenantId);
		}

		public bool IsLicenseExpired(User user)
		{
			if (user.ID == MTAdminId)
			{
				return LicenseProvider.MainLicense.Expired;
			}

			return LicenseProvider.IsLicenseExpired(user.TenantId);
		}
    
		public void UpdateLicense(ComponentToken token, string tenantId)
	    {
	        LicenseProvider.UpdateLicense(GetTenant(token, tenantId));
	    }

        /// <summary>
        /// Resolves the tenant from SERVER_NAME and checks the admin credentials with password
        /// expiry enforced.
        /// </summary>
        public bool TryGetTenantsAdmin(ParametersDictionary parameters, out User user)
        {
            return TryGetTenantsAdmin(GetTenantId(parameters), parameters.Password, out user, true, parameters.Login,
                                      parameters.UserHostAddress);
        }

        /// <summary>
        /// Returns false in single tenant mode or when a tenant id is present, so tenant users take
        /// the normal login path. Otherwise wrong credentials are logged and throw
        /// WrongPasswordException, so false never means bad credentials. On success it builds an
        /// in-memory admin User with MTAdminId and an empty TenantId.
        /// </summary>
        public bool TryGetTenantsAdmin(string tenantId, string password, out User user, bool checkExpirePassword, string login, string ip)
        {
            user = null;

            if (!IsMultiTenantMode)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(tenantId))
            {
                return false;
            }

            string password1 = PropertyManager.GetProperty("AdminPassword", _tenantAdminConnection);
            // tenantId is empty at this point, so this is the tenant admin storage, where login
            // attempts are logged.
            var cache = GetStorage(tenantId);
            // Compares the output of CryptoManager.Crypt for the given password with the stored
            // AdminPassword property, ignoring case.
            string crypt = CryptoManager.Crypt(password);
            if (!string.Equals(login, MTAdminName, StringComparison.InvariantCultureIgnoreCase) ||
                !string.Equals(crypt, password1, StringComparison.OrdinalIgnoreCase))
            {
                LoginLog.Log(cache, login, ip, false, "Incorrect username/password combination.");
                throw new WrongPasswordException("Incorrect username/password combination.");
            }

            DateTime changeDate = PropertyManager.GetDateTimeProperty("AdminPasswordLastChangeTime",
                                                                      _tenantAdminConnection);

            // With no stored change time, the first successful login stores the current time, so
            // the expiry period counts from then.
            if (changeDate == DateTime.MinValue)
            {
                changeDate = DateTime.Now;
                PropertyManager.SetDateTimeProperty("AdminPasswordLastChangeTime", changeDate,
                                                    _tenantAdminConnection);
            }
            if (checkExpirePassword)
            {
                CheckTenantsAdminPasswordExpiration(changeDate);
            }

            user = new User
            {
                ID = MTAdminId,
                CanChangePassword = true,
                IsAdmin = true,
                TenantId = ""
            };
            user.Parameters.Add("DisplayName", MTAdminName);
            user.Parameters.Add("Login", MTAdminName);
            LoginLog.Log(cache, login, ip, true, "Correct");

            return true;
        }

        /// <summary>
        /// Reads the expiry in days from TenantAdminPasswordExpiration. A non-numeric value or one
        /// at or below zero disables expiry. Only dates are compared; for example a change on day D
        /// with 30 days throws PasswordExpiredException from day D+30 onward.
        /// </summary>
        private void CheckTenantsAdminPasswordExpiration(DateTime lastChangeTimeStr)
        {
            var exp =
                PropertyManager.GetProperty("TenantAdminPasswordExpiration", _tenantAdminConnection);
            int expValue;
            if (int.TryParse(exp, out expValue))
            {
                if (expValue > 0)
                {
                    if (lastChangeTimeStr.AddDays(expValue).Date <= DateTime.Now.Date)
                    {
                        throw new PasswordExpiredException();
                    }
                }
            }
        }

        /// <summary>
        /// MTAdminId checks only the main licence. Other users in multi tenant mode check the main
        /// licence and then their tenant's. In single tenant mode only the tenant's licence is
        /// checked.
        /// </summary>
        public void CheckLicence(User user)
        {
            if (user.ID == MTAdminId)
            {
                LicenseProvider.MainLicense.CheckLicense(true);
                return;
            }

            if (IsMultiTenantMode)
            {
                LicenseProvider.MainLicense.CheckLicense(true);
            }
                
            LicenseProvider.CheckLicence(user.TenantId);
        }

        /// <summary>
        /// Runs each known tenant's admin database update while holding that tenant's container
        /// lock. The cache is cleared only when the update reports a change. A failure is logged
        /// and rethrown, which stops the remaining tenants.
        /// </summary>
        internal void UpdateTenantsProjects(Tenant[] tenants, IProcessingCallBack progress = null )
        {
            var results = new List<UpdateResult>();
            foreach (Tenant tenant in tenants)
            {
                var tenantAdminStorage = GetContainer(tenant.TenantId);
                if (tenantAdminStorage != null)
                {
                    // So next action will not check database again if just succeded
                    bool isUpdated = false;

                    lock (tenantAdminStorage)
                    {
                        UpdateResult result;

                        //Just update it, and don't check the installed split version or whatever.
                        //Installer knows what happend better then us.
                        try
                        {
                            Action action = () => isUpdated = DBVersionUpdater.SimpleUpdateInsightBase(tenant.AdminConnection, progress);
                            DBVersionUpdater.RunInSingleThread(tenant.AdminConnection, action, GetMachineName()); 
                            
                            result = new UpdateResult(tenant.Id, EUpdateResultType.Success);
                        }
                        catch (Exception e)
                        {
                            _logger.Error(string.Format("Failed to update '{0}' tenant admin DB", tenant.TenantId), e);
                            result = new UpdateResult(tenant.Id, EUpdateResultType.Error, e.Message);
                            throw;
                        }

                        results.Add(result);
                    }
                    if (isUpdated)
                    {
                        if (tenantAdminStorage != null && tenantAdminStorage.Cache != null)
                            tenantAdminStorage.Cache.ClearCache();
                    }
                }
            }
        }

        /// <summary>
        /// Reads tenants from the tenant admin storage and classifies each admin database. A wrong
        /// database type is an Error, an outdated version is DBNeedToBeUpdated, otherwise Success.
        /// A tenant whose check throws gets an Error result without stopping the others.
        /// </summary>
        internal UpdateResult[] GetTenantsNeedToUpdate()
        {
            Tenant[] tenants = _tenantAdminStorage.GetAllDocuments<Tenant>();
            var results = new List<UpdateResult>();
            foreach (Tenant tenant in tenants)
            {
                UpdateResult result;
                try
                {
                    var version = DBVersion.GetCurrentVersion(tenant.AdminConnection, out var type);
                    if (type != EDBType.InsightDb)
                    {
                        _logger.Error(string.Format("Can't check db version for '{0}'. Database type does not match.", tenant.TenantId));
                        result = new UpdateResult(tenant.Id, EUpdateResultType.Error, "Database type does not match.");
                    }
                    else if (!DBVersion.TestVersion(EDBType.InsightDb, version))
                    {
                        result = new UpdateResult(tenant.Id, EUpdateResultType.DBNeedToBeUpdated);
                    }
                    else
                    {
                        result = new UpdateResult(tenant.Id, EUpdateResultType.Success);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(string.Format("Can't check db version for '{0}'", tenant.TenantId), e);
                    result = new UpdateResult(tenant.Id, EUpdateResultType.Error, e.Message);
                }

                results.Add(result);
            }
            return results.ToArray();
        }

        /// <summary>
        /// Finds the tenant by Guid Id among loaded tenants; First throws if none matches. A null
        /// projectIds means every project; otherwise projects are kept by ProjectId. Each project's
        /// progress is saved as a deep copy under the caller's progress id in that project's
        /// operation result cache, and the latest stored copies are gathered into the result by
        /// ProjectId.
        /// </summary>
        internal Dictionary<Guid, ProcessingResult> StartUpdateTenantsProjects(Guid sessionId,
                                                                               WebServiceProvider provider,
                                                                               Guid tenantId,
                                                                               Guid[] projectIds,
                                                                               IProcessingCallBack progress)
        {
            var tenant = GetAllTenants().First(t => t.Id == tenantId);
            var storage = GetContainer(tenant.TenantId);

            var projects = storage.Cache.GetAllDocuments<ProjectDefinition>();
            if (projectIds != null)
            {
                var projectIdsHashSet = projectIds.ToHashSet();
                projects = projects.Where(p => projectIdsHashSet.Contains(p.ProjectId)).ToArray();
            }
            
            Guid progressId = progress.GetId();

            projects.ForEach(item =>
                             UpdateProject(sessionId, storage.Cache, item, (result, projectId) =>
                                                        {
                                                            // Each project has its own cache, keyed by a token
                                                            // of session and project. Update replaces an
                                                            // existing entry and Add creates the first one.
                                                            var cache = _webServiceProvider.GetOperationResultCache(new ComponentToken(sessionId, projectId));
                                                            ProcessingResult processingResult;
                                                            if (cache.TryGetValue(progressId, out processingResult))
                                                            {
                                                                cache.Update(progressId, CloneUtils.DeepClone(result));
                                                            }
                                                            else
                                                            {
                                                                cache.Add(progressId, CloneUtils.DeepClone(result));
                                                            }
                                                        }));

            var resultProjectProcessings = new Dictionary<Guid, ProcessingResult>();
            foreach (var projectDefinition in projects)
            {
                var token = new ComponentToken(sessionId, projectDefinition.ProjectId);
                var cache = _webServiceProvider.GetOperationResultCache(token);
                ProcessingResult cachedResult;
                if (cache.TryGetValue(progressId, out cachedResult))
                {
                    resultProjectProcessings.Add(projectDefinition.ProjectId, cachedResult);
                }
            }
            return resultProjectProcessings;
        }

        /// <summary>
        /// Wraps saveProgressStatus so every progress report carries this project's id, with a
        /// fresh progress id. Errors from the update become an Error result instead of propagating.
        /// </summary>
        public UpdateResult UpdateProject(Guid sessionId,IDocumentStorage insightStorage, ProjectDefinition definition, Action<ProcessingResult, Guid> saveProgressStatus)
        {
            try
            {
                var progress = new ProcessingResult(result => saveProgressStatus(result, definition.ProjectId), Guid.NewGuid());
                
                _webServiceProvider.Update(sessionId, definition, insightStorage, progress);
                return new UpdateResult(definition.ProjectId, EUpdateResultType.Success);
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("Can't check db version for '{0}'", definition.ProjectId), e);
                return new UpdateResult(definition.ProjectId, EUpdateResultType.Error, e.Message);
            }
        }

        /// <summary>
        /// Matches the tenant by Name against tenantId and the project by Id. First throws when no
        /// tenant matches. Returns true only when a check reports DBNeedToBeUpdated; a missing
        /// project gives false.
        /// </summary>
        public bool ProjectNeedsToBeUpdated(Guid sessionId, string tenantId, Guid projectId, WebServiceProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            var tenant = GetAllTenants().First(t => t.Name == tenantId);
            var storage = GetContainer(tenant.TenantId);
            ProjectDefinition proj = storage.Cache.GetAllDocuments<ProjectDefinition>().FirstOrDefault(item => item.Id == projectId);
            return proj != null && ProjectNeedsToBeUpdated(sessionId, proj, provider).Result == EUpdateResultType.DBNeedToBeUpdated;
        }

        /// <summary>
        /// Checks every project of the tenant found by Guid Id.
        /// </summary>
        internal UpdateResult[] GetProjectsNeedToUpdate(Guid sessionId, WebServiceProvider provider, Guid tenantId, HashSet<Guid> projectIds = null)
        {
            var tenant = GetAllTenants().First(t => t.Id == tenantId);
            var storage = GetContainer(tenant.TenantId);
            
            var projects = storage.Cache.GetAllDocuments<ProjectDefinition>().Select(item => ProjectNeedsToBeUpdated(sessionId, item, provider));
            
            return projects.ToArray();
        }

        /// <summary>
        /// The meta database must be of type Meta and pass the version test; only then is the
        /// project's data database checked the same way. A wrong type gives Error, an old version
        /// gives DBNeedToBeUpdated, and exceptions are logged and reported as Error.
        /// </summary>
        private UpdateResult ProjectNeedsToBeUpdated(Guid sessionId, ProjectDefinition proj, WebServiceProvider provider)
        {
            UpdateResult result;
            try
            {
                var version = DBVersion.GetCurrentVersion(proj.MetaConnection, out var type);
                if (type != EDBType.Meta)
                {
                    _logger.Error(string.Format("Can't check db version for '{0}'. Database type does not match.", proj.ProjectId));
                    result = new UpdateResult(proj.Id, EUpdateResultType.Error, "Database type does not match.");
                }
                else if (!DBVersion.TestVersion(EDBType.Meta, version))
                {
                    result = new UpdateResult(proj.Id, EUpdateResultType.DBNeedToBeUpdated);
                }
                else
                {
                    version = DBVersion.GetCurrentVersion(provider.DocumentProvider.GetDataConnection(new ComponentToken(sessionId, proj.ProjectId)), out type);
                    if (type != EDBType.Data)
                    {
                        _logger.Error(string.Format("Can't check db version for '{0}'. Database type does not match.", proj.ProjectId));
                        result = new UpdateResult(proj.Id, EUpdateResultType.Error, "Database type does not match.");
                    }
                    else if (!DBVersion.TestVersion(EDBType.Data, version))
                    {
                        result = new UpdateResult(proj.Id, EUpdateResultType.DBNeedToBeUpdated);
                    }
                    else 
                    {
                        result = new UpdateResult(proj.Id, EUpdateResultType.Success);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("Can't check db version for '{0}'", proj.ProjectId), e);
                result = new UpdateResult(proj.ProjectId, EUpdateResultType.Error, e.Message);
            }
            return result;
        }

        /// <summary>
        /// In multi tenant mode MTAdminId gets the tenant admin connection. Every other case
        /// returns the admin connection of the user's tenant container.
        /// </summary>
        public ConnectionInformation GetConnection(User user)
        {
            if (IsMultiTenantMode)
            {
                if (user.ID == MTAdminId)
                {
                    return _tenantAdminConnection;
                }
            }
            return _tenantStorage.GetContainer(user.TenantId).Tenant.AdminConnection;
        }

        /// <summary>
        /// The value returned by the database call becomes the old hash in ChangePassword.
        /// </summary>
        internal string ChangeTenantsAdminPassword(string oldPassword, string newPassword)
        {
            return ConnectionManager.ChangeTenantAdminPasswordInDB(TenantAdminConnection, newPassword, MTAdminId, oldPassword);
        }

        /// <summary>
        /// Single tenant storage returns the one admin connection. Multi tenant storage looks the
        /// session up in SessionsForTenant.
        /// </summary>
        public ConnectionInformation GetConnection(Guid sessionId)
        {
            return _tenantStorage.GetConnection(sessionId);
        }

        public void RemoveSession(Guid id)
        {
            _tenantStorage.RemoveSession(id);
        }

        public bool HighAvailabilityEnabled()
        {
            return LoadBalancingEnabled;
        }

        /// <summary>
        /// Reads the Status property from the tenant's connection. A missing or unparsable value,
        /// or any error, which is logged, gives EProjectStatus.Edit.
        /// </summary>
        public EProjectStatus ReadStatus(string tenantId)
        {
            try
            {
                var conn = GetConnection(tenantId);
                var statusText = PropertyManager.GetProperty("Status", conn);
               
                EProjectStatus status;
                if (Enum.TryParse(statusText, out status))
                    return status;
            }
            catch (Exception e)
            {
                _logger.Error("Can`t read status.", e);
            }
            return EProjectStatus.Edit;
        }

        /// <summary>
        /// An empty tenant id returns Edit without reading anything. Otherwise this behaves like
        /// the overload above, using the given connection.
        /// </summary>
        public EProjectStatus ReadStatus(string tenantId, ConnectionInformation information)
        {
            try
            {
                if (!string.IsNullOrEmpty(tenantId))
                {
                    var statusText = PropertyManager.GetProperty("Status", information);
                    EProjectStatus status;
                    if (!string.IsNullOrEmpty(statusText) && Enum.TryParse(statusText, out status))
                        return status;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Can`t read status.", e);
            }
            return EProjectStatus.Edit;
        }
        public void UpdateSessionTime(Guid tokenSessionId)
        {
            _helper.UpdateSessionTime(tokenSessionId);
        }

        /// <summary>
        /// Without an operation context this is Environment.MachineName. Otherwise it is the
        /// endpoint host, with ":port" appended when the port is not the default, for example
        /// "svc:8080". When the Azure role environment is available, the InternalHttp1 endpoint's
        /// address and port replace it. Errors from that step are ignored and the host form is
        /// kept.
        /// </summary>
        public static string GetMachineName()
        {
            if (_operationContext == null)
            {
                return Environment.MachineName;
            }

            var hostName = _operationContext.EndpointDispatcher.EndpointAddress.Uri;
            string serviceUrl = hostName.Host;

            if (!hostName.IsDefaultPort)
            {
                serviceUrl += ":" + hostName.Port;
            }
            try
            {
                if ((RoleEnvironment.IsAvailable))
                {
                    var ipEndPoint = RoleEnvironment.CurrentRoleInstance.InstanceEndpoints["InternalHttp1"].IPEndpoint;
                    serviceUrl = string.Format("{0}:{1}", ipEndPoint.Address, ipEndPoint.Port);
                }
            }
            catch
            {
            }

            return serviceUrl;
        }

        /// <summary>
        /// Replaces the cached copy in each active session's project list only when the new
        /// definition's LastChangedTime is strictly later. Equal times keep the existing copy.
        /// </summary>
        internal void UpdateCachedProjectDefinitions(ProjectDefinition projectDefinition, string tenantId = null)
        {
            if (projectDefinition == null)
            {
                throw new ArgumentNullException("projectDefinition");
            }

            Session[] sessions = _helper.GetActiveSessions(tenantId);

            foreach (var projects in sessions.Select(s => s.User.Projects))
            {
                int pos = projects.IndexOf(item => item.Id == projectDefinition.Id);
                if (pos >= 0 && projects[pos].LastChangedTime < projectDefinition.LastChangedTime)
                {
                    projects[pos] = projectDefinition;
                }
            }
        }
        
        /// <summary>
        /// Holds exactly one container. Lookups by tenant id or session all return the single admin
        /// database, and session tracking does nothing.
        /// </summary>
        private class SingleTenantStorage : ITenantStorage
        {
            private TenantContainer _tenant;
            private readonly ConnectionInformation _adminConnection;

            public SingleTenantStorage(ConnectionInformation adminConnection)
            {
                _adminConnection = adminConnection;
            }

            /// <summary>
            /// A second Add throws, so the one container can only be set once.
            /// </summary>
            public void Add(TenantContainer tenantContainer)
            {
                if (_tenant != null)
                {
                    throw new Exception("Tenant already set");
                }
                _tenant = tenantContainer;
            }

            public List<Tenant> GetAllTenants()
            {
                return new List<Tenant>(new []{_tenant.Tenant});
            }

            public IEnumerable<TenantContainer> GetAllTenantsContainer()
            {
                return new List<TenantContainer>(new[] {_tenant});
            }

            /// <summary>
            /// Both arguments are ignored; the one container is returned for any tenant id.
            /// </summary>
            public TenantContainer GetContainer(string tenantId, Tenant newTenant = null)
            {
                return _tenant;
            }

            /// <summary>
            /// Every session maps to the single admin connection.
            /// </summary>
            public ConnectionInformation GetConnection(Guid sessionId)
            {
                return _adminConnection;
            }

            public void RemoveSession(Guid sessionId)
            {
            }

            public void SaveSession(Guid sessionId, string userTenantId)
            {
            }
        }

        /// <summary>
        /// Keeps containers in a dictionary keyed by TenantId, ignoring case, and loads unknown
        /// tenants on demand from the tenant admin database. Session-to-tenant mappings live in the
        /// SessionsForTenant table of that database.
        /// </summary>
        private class MultyTenantStorage :ITenantStorage
		{
            private ConnectionInformation _adminConnection;
            private readonly InsightServiceProvider _provider;

            protected readonly Dictionary<string, TenantContainer> _tenants = new Dictionary<string, TenantContainer>(StringComparer.OrdinalIgnoreCase);

            public MultyTenantStorage(ConnectionInformation adminConnection, InsightServiceProvider provider)
            {
                _adminConnection = adminConnection;
                _provider = provider;
            }

            /// <summary>
            /// The first container stored for a tenant id is kept, and later ones are ignored.
            /// </summary>
            public void Add(TenantContainer tenantContainer)
            {
                lock (this)
                {
                    if (!_tenants.ContainsKey(tenantContainer.Tenant.TenantId))
                    {
                        _logger.Info(string.Format("Add new tenant with id ={0} to the list", tenantContainer.Tenant.TenantId));
                        _tenants.Add(tenantContainer.Tenant.TenantId, tenantContainer);
                    }
                }
            }

            /// <summary>
            /// Both read methods return list copies of the dictionary taken without taking the
            /// lock.
            /// </summary>
            public List<Tenant> GetAllTenants()
            {
                return _tenants.Values.Select(container => container.Tenant).ToList();
            }

            public IEnumerable<TenantContainer> GetAllTenantsContainer()
            {
                return _tenants.Values.ToList();
            }

            /// <summary>
            /// A hit in the dictionary returns without locking. A miss takes the lock and either
            /// initialises the supplied tenant or reloads all tenants from the database, adding any
            /// not yet present, inactive ones included. If the id is still missing after that, the
            /// known keys are logged and an exception is thrown.
            /// </summary>
            public TenantContainer GetContainer(string tenantId, Tenant newTenant = null)
            {
                //tenanst from cache is always actual
                //if it was changed - the cache was clled
                //so next call will not contain tenant in cache and 
                //new value will be read.
                if (!_tenants.ContainsKey(tenantId))
                {
                    lock (this)
                    {
                        if (newTenant != null)
                        {
                            InitTenant(newTenant);
                        }
                        else
                        {
                            _logger.Info(string.Format("Tenant with id '{0}' not found. Trying to load from database",
                                                       tenantId));
                            foreach (Tenant tenant1 in _provider.ReadTenants())
                            {
                                if (!_tenants.ContainsKey(tenant1.TenantId))
                                {
                                    InitTenant(tenant1);
                                }
                            }
                        }

                        if (!_tenants.ContainsKey(tenantId))
                        {
                            _logger.Debug(String.Format("List of tenants: {0}", String.Join(", ", _tenants.Keys)));
                            throw new Exception(string.Format("Tenant with id '{0}' not found", tenantId));
                        }
                    }
                }
                return _tenants[tenantId];
            }

            /// <summary>
            /// Registers the tenant with the log appender, sets its licence data, adds a container
            /// with a storage factory and registers its SQL functions. Errors are logged and
            /// rethrown; a failure after the container was added leaves it registered.
            /// </summary>
            private void InitTenant(Tenant tenant)
            {
                MultiTenancyLogAppender.Register(tenant.TenantId);

                try
                {
                    Func<IDocumentStorage> func = () =>
                                                  {
                                                      var cache = new InsightDirectDocumentStorage(tenant.AdminConnection,
                                                                                                   _provider.
                                                                                                       LoadBalancingEnabled,
                                                                                                   tenant.TenantId
                                                          );
                                                      cache.SetIsViewMode(_provider.ReadStatus(tenant.TenantId), _provider.LoadBalancingEnabled);
                                                      return cache;
                                                  };



                    _provider.LicenseProvider.SetLicenseData(tenant, tenant.AdminConnection);
                    _tenants.Add(tenant.TenantId, new TenantContainer(tenant, func));
                    var addSqlFunction = func().GetAllDocuments<SQLFunctionDocument>();
                    QueryTemplateLoader.Instance.SetAdditionSQlFunction(addSqlFunction, tenant.TenantId);
                }
                catch (Exception e)
                {
                    _logger.Error(string.Format("Can`t init data for tenant '{0}'", tenant.TenantId), e);
                    throw;
                }
            }

            /// <summary>
            /// Only refreshes tenants already cached; an unknown id does nothing.
            /// </summary>
            public void RefreshSqlFunctionCache(string tenantId)
            {
                var container = _tenants.GetValueOrDefault(tenantId);
                if (container != null)
                {
                    var addSqlFunction = container.Cache.GetAllDocuments<SQLFunctionDocument>();
                    QueryTemplateLoader.Instance.SetAdditionSQlFunction(addSqlFunction, tenantId);
                }
            }

            /// <summary>
            /// Returns null when no mapping row exists and the tenant admin connection when the
            /// stored tenant id is empty. Otherwise returns the tenant's admin connection, loading
            /// the tenant if needed.
            /// </summary>
            public ConnectionInformation GetConnection(Guid sessionId)
            {
                var select = new SqlSelect("SessionsForTenant", "TenantId");
                select.Where.Items.Add(
                    new SqlColumn(@select.From, "SessionId", DbType.Object), SqlOperator.Equal,
                    new SqlParam(sessionId));

                object tenantId = SqlQueryExecutor.ExecuteScalar(_adminConnection, select);

                if (tenantId != null)
                {
                    var tenantIdString = tenantId.ToString();
                    if (string.IsNullOrEmpty(tenantIdString))
                    {
                        return _adminConnection;
                    }
                    return GetContainer(tenantIdString).Tenant.AdminConnection;
                }

                return null;
            }

            public void RemoveSession(Guid sessionId)
            {
                var delete = new SqlDelete("SessionsForTenant");
                delete.Where.Items.Add(
                    new SqlColumn(@delete.From, "SessionId", DbType.Object), SqlOperator.Equal,
                    new SqlParam(sessionId));

                SqlQueryExecutor.ExecuteNonQuery(_adminConnection, delete);
            }

            /// <summary>
            /// Inserts one mapping row per call into the tenant admin database.
            /// </summary>
            public void SaveSession(Guid sessionId, string tenantId)
            {
                var insert = new SqlInsert("SessionsForTenant", new string[] { });
                insert.AddColumnAndValue("SessionId", DbType.Guid, sessionId);
                insert.AddColumnAndValue("TenantId", DbType.String, tenantId);

                SqlQueryExecutor.ExecuteNonQuery(_adminConnection, insert);
            }
        }

        /// <summary>
        /// Contract shared by the single and multi tenant storages. GetContainer's newTenant lets a
        /// caller supply a tenant that is not cached yet.
        /// </summary>
        protected interface ITenantStorage
        {
            void Add(TenantContainer tenantContainer);

            List<Tenant> GetAllTenants();

            IEnumerable<TenantContainer> GetAllTenantsContainer();

            TenantContainer GetContainer(string tenantId, Tenant newTenant = null);

            ConnectionInformation GetConnection(Guid sessionId);

            void RemoveSession(Guid sessionId);

            void SaveSession(Guid sessionId, string userTenantId);
        }
    }
}
