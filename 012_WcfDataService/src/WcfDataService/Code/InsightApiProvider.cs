/*
 * Exposes administrative operations over a WebServiceProvider: login, listing, creating, updating
 * and activating tenants, creating or updating projects with their meta and data database
 * connections, bulk updates and imports across tenants, and running a data load plan until it
 * reports progress. Most public methods first check the session with CheckStatus, then load the
 * current user and check tenant-admin or admin rights, then read and save documents through the
 * session's document storage. Tenants are found by name and projects by name plus tenant id. Where
 * no connection string is given on creation, one is derived from a named DatabaseServer document,
 * "Default" unless another name is passed. ImportAdminSettingsAndProject reuses
 * UpdateTenantsAndProjects and CreateUpdateProject, and gathers their messages per tenant and per
 * project into TenantUpdateResult arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataService.Code.ImportExport;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using Ixbedor.Insight.DocumentServiceClient.ServiceExt;
using IxbeDor.Insight.InsightDataBaseManager;
using log4net;
using WcfDataService.Code.Projects;

namespace WcfDataService.Code
{
    /// <summary>
    /// Stateless apart from the provider it wraps, so each call works only from its session id and
    /// arguments.
    /// </summary>
    public class InsightApiProvider
    {
        /// <summary>
        /// Only RunDataLoad writes to this logger.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(InsightApiProvider));
        /// <summary>
        /// Set once by the constructor; every operation delegates session checks, storage access
        /// and scheduling to it.
        /// </summary>
        private readonly WebServiceProvider _serviceProvider;

        public InsightApiProvider(WebServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Builds the login parameters for the given application type and returns the session id
        /// issued by the provider; the user it hands back is not used.
        /// </summary>
        public Guid Login(string login, string password, string tenantId=null, EApplicationType applicationType = EApplicationType.Server)
        {
            var parameters = ParametersDictionary.CreateLoginParameters(applicationType, login, password);
            // A tenant id replaces the SERVER_NAME entry with a host name built from that id, so
            // the login is resolved for that tenant; with no tenant id the defaults from
            // CreateLoginParameters stay.
            if (!string.IsNullOrEmpty(tenantId))
            {
                parameters.Dictionary["SERVER_NAME"] = new List<string> { $"{tenantId}.localhost"};
            }
            User user;

            Guid sessionId = _serviceProvider.Login(parameters, out user);

            return sessionId;
        }

        /// <summary>
        /// Only the Server application type is accepted here. Each document of type "Tenant" is
        /// mapped with encryption on, so callers get encrypted admin connection strings; documents
        /// that are not Tenant objects are dropped by OfType.
        /// </summary>
        public TenantInfo[] GetTenants(Guid sessionId)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Server);

            IDocumentStorage storage = _serviceProvider.LoginService.GetStorage(sessionId);
            return storage.GetAllDocuments("Tenant").OfType<Tenant>().Select(t=>GetTenantInfo(t)).ToArray();
        }

        /// <summary>
        /// Only the connection string is passed through CryptoManager.Crypt; database type and
        /// provider names are copied as they are. CreateUpdateTenant passes false and so returns
        /// the connection string in plain form.
        /// </summary>
        private static TenantInfo GetTenantInfo(Tenant tenant, bool crypt = true)
        {
            string cs = tenant.AdminConnection.ConnectionString;
            if (crypt)
            {
                cs = CryptoManager.Crypt(cs);
            }

            var tInfo = new TenantInfo
            {
                TenantId = tenant.TenantId,
                TenantName = tenant.Name,
                AdministratorDb = new ConnInfo(tenant.AdminConnection.DatabaseTypeName, tenant.AdminConnection.ProviderName, cs),
                IsActive = tenant.IsActive
            };
            return tInfo;
        }

        /// <summary>
        /// Creates a tenant when update is false, otherwise changes an existing one. Caller must be
        /// a tenant administrator. String inputs are trimmed before use, and the tenant is found by
        /// comparing its Name with tenantId ignoring case, so " acme " finds a tenant named "ACME".
        /// </summary>
        public TenantInfo CreateUpdateTenant(Guid sessionId, string tenantId, bool update=false, string customerName=null, string dataFolder = null, string password=null, 
                                             string databaseTypeName=null, string connectionString=null, string additionalString=null, string databaseServerName = "Default")
        {
            var token = new ComponentToken(sessionId);
            _serviceProvider.CheckStatus(token, tenantId, EApplicationType.Server, EApplicationType.Client);
            var user = _serviceProvider.GetCurrentUser(sessionId);

            // Rights are checked before tenantId is validated, so a caller without rights gets
            // this error even for an empty id.
            if (!user.IsTenantAdmin)
            {
                throw new Exception("Only tenants� administrator can create/update Tenant");
            }

            tenantId = tenantId?.Trim();
            if (string.IsNullOrEmpty(tenantId))
            {
                throw new ArgumentException("TenantId is empty", nameof(tenantId));
            }

            // Creation needs a password because it is encrypted into the new tenant; on update an
            // empty password keeps the stored one.
            if (!update && string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("Password is required", nameof(password));
            }

            customerName = customerName?.Trim();
            dataFolder = dataFolder?.Trim();
            databaseTypeName = databaseTypeName?.Trim();
            // Null for a type name GetProviderName does not know; on creation it may still be
            // replaced from the database server below.
            string providerName = GetProviderName(databaseTypeName);
            connectionString = connectionString?.Trim();
            // Additional string is never null after this line; null input becomes empty.
            additionalString = additionalString?.Trim() ?? string.Empty;
            databaseServerName = databaseServerName?.Trim();

            IDocumentStorage storage = _serviceProvider.LoginService.GetStorage(sessionId);

            var tenant = storage.GetAllDocuments<Tenant>().FirstOrDefault(identifiable => identifiable.Name.Equals(tenantId, StringComparison.InvariantCultureIgnoreCase));

            if (update)
            {
                if (tenant == null)
                {
                    throw new Exception($"Tenant '{tenantId}' not found");
                }

                // On update only non-empty values overwrite; null or empty arguments leave the
                // stored values untouched.
                if (!string.IsNullOrEmpty(customerName))
                {
                    tenant.CustomerName = customerName;
                }

                if (!string.IsNullOrEmpty(dataFolder))
                {
                    tenant.TenantDataFolder = dataFolder;
                }

                if (!string.IsNullOrEmpty(password))
                {
                    tenant.CryptedAdministratorPassword = CryptoManager.Crypt(password);
                }

                // A new connection string replaces the whole admin connection, built from this
                // call's type name, derived provider and additional string, not from the old
                // connection.
                if (!string.IsNullOrEmpty(connectionString))
                {
                    tenant.AdminConnection = new ConnectionInformation(databaseTypeName, providerName, connectionString) { AdditionalString = additionalString };
                }
            }
            else
            {
                if (tenant != null)
                {
                    throw new Exception($"Tenant '{tenantId}' already exists");
                }

                DatabaseServer databaseServer = null;
                // A server-derived connection is used only when no connection string was passed
                // and a server name is set; if no server has that name, the connection is built
                // from the arguments as given.
                if (string.IsNullOrEmpty(connectionString) && !string.IsNullOrEmpty(databaseServerName))
                {
                    databaseServer = storage.GetAllDocuments<DatabaseServer>().FirstOrDefault(server => server.Name.Equals(databaseServerName, StringComparison.InvariantCultureIgnoreCase));
                    if (databaseServer != null)
                    {
                        ConnectionInformation CI = databaseServer.Connection;
                        databaseTypeName = CI.DatabaseTypeName;
                        providerName = CI.ProviderName;
                        // For tenant id "acme" the admin database is named InsightAdmin_acme on
                        // the server's connection.
                        string databaseName = $"InsightAdmin_{tenantId}";
                        connectionString = ConnectionManager.CreateConnectionString(CI, databaseName);
                    }
                }

                ConnectionInformation connection = new ConnectionInformation(databaseTypeName, providerName, connectionString) { AdditionalString = additionalString };

                // Without a data folder the tenant id is used, e.g. "acme" stores data under
                // "acme".
                if (String.IsNullOrEmpty(dataFolder))
                {
                    dataFolder = tenantId;
                }

                // ParentId is the same fixed value for every tenant created here; DatabaseServerId
                // stays null when no server supplied the connection.
                tenant = new Tenant(tenantId, connection) 
                { 
                    Id = Guid.NewGuid(), 
                    CustomerName = customerName, 
                    CryptedAdministratorPassword = CryptoManager.Crypt(password), 
                    TenantDataFolder = dataFolder,
                    ParentId = new Guid("{3dbe073d-88ce-4f71-8209-d40d38772941}"),
                    DatabaseServerId = databaseServer?.Id
                };
            }


            // Both paths save through the same storage under the current user; the returned info
            // carries the connection string unencrypted.
            storage.SaveDocument(tenant, user);
            return GetTenantInfo(tenant, false);
        }

        /// <summary>
        /// Uses the same rights rule and case-insensitive name lookup as CreateUpdateTenant, but
        /// changes only IsActive before saving.
        /// </summary>
        public void ActivateDeactivateTenant(Guid sessionId, string tenantId, bool isActive)
        {
            var token = new ComponentToken(sessionId);
            _serviceProvider.CheckStatus(token, tenantId, EApplicationType.Server, EApplicationType.Client);
            var user = _serviceProvider.GetCurrentUser(sessionId);

            if (!user.IsTenantAdmin)
            {
                throw new Exception("Only tenants� administrator can update Tenant");
            }

            tenantId = tenantId?.Trim();
            if (string.IsNullOrEmpty(tenantId))
            {
                throw new ArgumentException("TenantId is empty", nameof(tenantId));
            }
            
            IDocumentStorage storage = _serviceProvider.LoginService.GetStorage(sessionId);
            var tenant = storage.GetAllDocuments<Tenant>().FirstOrDefault(tenant1 => tenant1.Name.Equals(tenantId, StringComparison.InvariantCultureIgnoreCase));
            if (tenant == null)
            {
                throw new Exception($"Tenant '{tenantId}' not found");
            }

            tenant.IsActive = isActive;

            storage.SaveDocument(tenant, user);
        }


        /// <summary>
        /// Creates a project when updateExisting is false, otherwise changes the connections of an
        /// existing one, then hands the definition to the project provider for import and returns
        /// that result as a string. Rights come from CheckRights, so admins may act only in their
        /// own tenant.
        /// </summary>
        public string CreateUpdateProject(Guid sessionId, string projectName, string tenantId=null, bool updateExisting = false,
                                        string metaDatabaseTypeName = null, string metaConnectionString = null, string metaAdditionalString = null,
                                        string dataDatabaseTypeName = null, string dataConnectionString = null, string dataAdditionalString = null,
                                        string databaseServerName = "Default", ProjectProvider.ImportDataType importDataType = ProjectProvider.ImportDataType.Project,
                                        string importDataPath = null, bool importData = true, bool overwrite=true, bool updateVersion = true, bool runPublishAfterImport = true)
        {
            var token = new ComponentToken(sessionId);
            _serviceProvider.CheckStatus(token, tenantId, EApplicationType.Server, EApplicationType.Client);
            var user = _serviceProvider.GetCurrentUser(sessionId);

            tenantId = tenantId?.Trim();
            if (!CheckRights(tenantId, user))
            {
                throw new Exception("Insufficient rights to create/update project");
            }

            // Whitespace-only names are rejected before the name is trimmed.
            if (string.IsNullOrWhiteSpace(projectName))
            {
                throw new ArgumentException("projectName is required", nameof(projectName));
            }
            projectName = projectName.Trim();

            metaDatabaseTypeName = metaDatabaseTypeName?.Trim();
            dataDatabaseTypeName = dataDatabaseTypeName?.Trim();

            string metaProviderName = GetProviderName(metaDatabaseTypeName);
            string dataProviderName = GetProviderName(dataDatabaseTypeName);

            metaConnectionString = metaConnectionString?.Trim();
            metaAdditionalString = metaAdditionalString?.Trim() ?? string.Empty;

            dataConnectionString = dataConnectionString?.Trim();
            dataAdditionalString = dataAdditionalString?.Trim() ?? string.Empty;

            databaseServerName = databaseServerName?.Trim();

            IDocumentStorage storage = _serviceProvider.LoginService.GetStorage(sessionId);

            DatabaseServer databaseServer = null;
            // The server is looked up on both paths but only its connection is used, and only when
            // a new project is created.
            if (!string.IsNullOrEmpty(databaseServerName))
            {
                databaseServer = storage.GetAllDocuments<DatabaseServer>().FirstOrDefault(server => server.Name.Equals(databaseServerName, StringComparison.InvariantCultureIgnoreCase));
            }

            
            // Lookup runs with the trimmed name; names match case-sensitively, tenant ids ignoring
            // case.
            var projectDefinition = GetProjectDefinition(sessionId, projectName, tenantId);
            
            ConnectionInformation importDataConnInfo = null;

            if (updateExisting)
            {
                if (projectDefinition == null)
                {
                    throw new Exception($"Project not found: {projectName}");
                }

                // Each connection is replaced only when a new string is given; parsing and
                // rebuilding puts the string into the form DBManager constructs.
                if (!string.IsNullOrEmpty(metaConnectionString))
                {
                    projectDefinition.MetaConnection = new ConnectionInformation(metaDatabaseTypeName, metaProviderName, metaConnectionString) { AdditionalString = metaAdditionalString };

                    Dictionary<string, string> dict = ConnectionManager.ParseConnectionString(projectDefinition.MetaConnection);
                    projectDefinition.MetaConnection.ConnectionString = DBManager.ConstructConnectionString(projectDefinition.MetaConnection, dict);
                }

                if (!string.IsNullOrEmpty(dataConnectionString))
                {
                    projectDefinition.DataConnection = new ConnectionInformation(dataDatabaseTypeName, dataProviderName, dataConnectionString) {AdditionalString = dataAdditionalString};

                    Dictionary<string, string> dict = ConnectionManager.ParseConnectionString(projectDefinition.DataConnection);
                    projectDefinition.DataConnection.ConnectionString = DBManager.ConstructConnectionString(projectDefinition.DataConnection, dict);
                }

            }
            else
            {
                if (projectDefinition != null)
                {
                    throw new Exception($"Project already exists: {projectName}");
                }

                projectDefinition = new ProjectDefinition(Guid.NewGuid(), projectName, DateTime.Now);
                // Only spaces are replaced: project "Sales Data" gives Sales_Data_META and
                // Sales_Data_DATA, and with tenant "acme" they become acme_Sales_Data_META and
                // acme_Sales_Data_DATA.
                string metaDatabaseName = $"{projectName.Replace(" ", "_")}_META";
                string dataDatabaseName = $"{projectName.Replace(" ", "_")}_DATA";
                if (!string.IsNullOrEmpty(tenantId))
                {
                    metaDatabaseName = $"{tenantId}_{metaDatabaseName}";
                    dataDatabaseName = $"{tenantId}_{dataDatabaseName}";
                }

                ConnectionInformation DBServerConn = databaseServer?.Connection;
                // Meta and data sides are filled from the server independently; an explicit
                // connection string always wins over the server.
                if (string.IsNullOrEmpty(metaConnectionString) && DBServerConn != null)
                {
                    metaDatabaseTypeName = DBServerConn.DatabaseTypeName;
                    // The provider is derived again from the server's type name, since it may
                    // differ from the one passed in.
                    metaProviderName = GetProviderName(metaDatabaseTypeName);
                    metaConnectionString = ConnectionManager.CreateConnectionString(DBServerConn, metaDatabaseName);
                }

                if (string.IsNullOrEmpty(dataConnectionString) && DBServerConn != null)
                {
                    dataDatabaseTypeName = DBServerConn.DatabaseTypeName;
                    dataProviderName = GetProviderName(dataDatabaseTypeName);
                    dataConnectionString = ConnectionManager.CreateConnectionString(DBServerConn, dataDatabaseName);
                }

                projectDefinition.MetaConnection = new ConnectionInformation(metaDatabaseTypeName, metaProviderName, metaConnectionString) { AdditionalString = metaAdditionalString };

                Dictionary<string, string> dict = ConnectionManager.ParseConnectionString(projectDefinition.MetaConnection);
                projectDefinition.MetaConnection.ConnectionString = DBManager.ConstructConnectionString(projectDefinition.MetaConnection, dict);

                projectDefinition.DataConnection = new ConnectionInformation(dataDatabaseTypeName, dataProviderName, dataConnectionString) { AdditionalString = dataAdditionalString };

                dict = ConnectionManager.ParseConnectionString(projectDefinition.DataConnection);
                projectDefinition.DataConnection.ConnectionString = DBManager.ConstructConnectionString(projectDefinition.DataConnection, dict);

                // Set only on creation, from the data connection's database type.
                projectDefinition.MaxDbNameLength = this.GetMaxDbNameLength(projectDefinition.DataConnection.DatabaseType);
            }

            // The project's data connection is the import target; importDataPath and
            // importDataType say what to import.
            var importParameters = new ImportProjectParameters(sessionId, importDataType, projectDefinition, projectDefinition.DataConnection, importDataConnInfo, importDataPath, importData, overwrite);

            // The tenant id is passed on, with the Solution storage container.
            var importResult = _serviceProvider.ProjectProvider.CreateOrUpdateProject(importParameters, updateVersion, null, false, tenantId, EStorageContainerType.Solution, runPublishAfterImport);

            return importResult.ToString();
        }

        /// <summary>
        /// Identifier length limit per database type: 128 for SQL Server, 64 for MySql and 30 for
        /// every other type.
        /// </summary>
        private int GetMaxDbNameLength(EDatabaseType databaseType)
        {
            switch (databaseType)
            {
                case EDatabaseType.MS_SQL_Server:
                    return 128;
                case EDatabaseType.MySql:
                    return 64;
                default:
                    return 30;
            }
        }

        /// <summary>
        /// Tenant administrators always pass. Plain admins pass only when their own tenant id
        /// equals the requested one ignoring case, with null counted as empty, so an admin without
        /// a tenant passes for a null or empty tenant id.
        /// </summary>
        private static bool CheckRights(string tenantId, User user)
        {
            tenantId = tenantId?.Trim() ?? string.Empty;
            bool result;
            
            if (!user.IsTenantAdmin)
            {
                result = user.IsAdmin && string.Equals(user.TenantId ?? string.Empty, tenantId, StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Status is checked against the first tenant id only. Each tenant the caller may manage
        /// gets a tenant-wide update whose completion is reported through the local callback, then
        /// each named project is updated on its own; tenants not found or not permitted are skipped
        /// without a message.
        /// </summary>
        public TenantUpdateResult[] UpdateTenantsAndProjects(Guid sessionId, string[] tenantIds, string[] projectNames=null)
        {
            var token = new ComponentToken(sessionId);
            _serviceProvider.CheckStatus(token, tenantIds?.FirstOrDefault(), EApplicationType.Server, EApplicationType.Client);
            var user = _serviceProvider.GetCurrentUser(sessionId);

            List<TenantUpdateResult> result = new List<TenantUpdateResult>();
            var allTenants = new Dictionary<Guid, Tenant>();

            if (tenantIds != null)
            {
                foreach (var tenantId in tenantIds)
                {
                    var tenant = _serviceProvider.LoginService.GetTenant(sessionId, tenantId);
                    if (tenant != null && CheckRights(tenant.TenantId, user))
                    {
                        // Registered before the update starts so the callback can map r.Id back to
                        // the tenant; naming the same tenant twice makes Add throw.
                        allTenants.Add(tenant.Id, tenant);
                        var processingResult = new ProcessingResult(ProcessingResultCallback, tenant.Id);

                        // The tenant-wide update reports through ProcessingResultCallback, keyed
                        // by the tenant's Id.
                        _serviceProvider.LoginService.UpdateTenantsProjects(new[] {tenant}, processingResult);
                        if (projectNames != null && projectNames.Length > 0)
                        {
                            foreach (string projectName in projectNames)
                            {
                                var projectDefinition = GetProjectDefinition(sessionId, projectName, tenant.TenantId);
                                if (projectDefinition != null)
                                {
                                    // Project results carry no callback; their outcome is read
                                    // from the dictionary the call returns.
                                    processingResult = new ProcessingResult(null, projectDefinition.ProjectId);
                                    var projectResults = _serviceProvider.LoginService.StartUpdateTenantsProjects(sessionId, _serviceProvider, tenant.Id, new Guid[] { projectDefinition.ProjectId }, processingResult);
                                    ProcessingResult pr;
                                    if (projectResults.TryGetValue(projectDefinition.ProjectId, out pr))
                                    {
                                        // An error message, when present, is reported instead of
                                        // the overall status message.
                                        AddProjectUpdateResult(result, tenant.TenantId, projectName, !string.IsNullOrEmpty(pr.ErrorMessage) ? pr.ErrorMessage : pr.OverallStatusMessage);
                                    }
                                }
                            }
                        }
                    }

                }
            }

            // Tenant-level messages appear in this array only if the callback has already run with
            // Complete set.
            return result.ToArray();

            // Local function capturing allTenants and result, so it writes into the same list this
            // method returns.
            void ProcessingResultCallback(ProcessingResult r)
            {
                if (r.Complete)
                {
                    var tenant = allTenants[r.Id];
                    // Reuses a result already created for the tenant, e.g. by a project update, so
                    // each tenant has one entry.
                    var tenantResult = result.FirstOrDefault(tr => string.Equals(tr.TenantId, tenant.TenantId, StringComparison.InvariantCultureIgnoreCase));
                    if (tenantResult == null)
                    {
                        tenantResult = new TenantUpdateResult { TenantId = tenant.TenantId };
                        result.Add(tenantResult);
                    }

                    // Each completed callback overwrites the tenant's message, preferring the
                    // error text.
                    tenantResult.Message = !string.IsNullOrEmpty(r.ErrorMessage) ? r.ErrorMessage : r.OverallStatusMessage;
                }
            }
        }

        /// <summary>
        /// Optionally updates versions first, then imports either admin settings or a project
        /// package from data into each permitted tenant, returning messages grouped per tenant.
        /// </summary>
        public TenantUpdateResult[] ImportAdminSettingsAndProject(Guid sessionId, string[] tenantIds = null, 
                                                                  string[] projectNames = null,
                                                                  byte[] data = null, bool updateVersion=false, bool importData = true, bool overwrite=true,
                                                                  string metaDatabaseTypeName = null, string metaConnectionString = null, string metaAdditionalString = null,
                                                                  string dataDatabaseTypeName = null, string dataConnectionString = null, string dataAdditionalString = null,
                                                                  string databaseServerName = "Default", bool runPublishAfterImport = true)
        {
            var token = new ComponentToken(sessionId);
            _serviceProvider.CheckStatus(token, EApplicationType.Server, EApplicationType.Client);
            var user = _serviceProvider.GetCurrentUser(sessionId);
            var session = _serviceProvider.GetSession(sessionId);

            // In single-tenant mode a null list becomes one null id so the loop below runs once;
            // in multi-tenant mode a null list means nothing is imported.
            if (tenantIds == null && !_serviceProvider.LoginService.IsMultiTenantMode)
            {
                tenantIds = new[] { (string)null };
            }
            var result = new List<TenantUpdateResult>();
            if (updateVersion)
            {
                // The version update runs before the import and without project names, so only
                // tenant-wide results are added here.
                result.AddRange(UpdateTenantsAndProjects(sessionId, tenantIds));
            }

            string importDataPath = null;
            bool isAdminData = false;
            ProjectProvider.ImportDataType importDataType = ProjectProvider.ImportDataType.Solution;
            if (data != null)
            {
                // Bytes that load as XML count as admin data; any exception from loading means a
                // project or solution package.
                try
                {
                    XmlHelper.Load(new MemoryStream(data));
                    isAdminData = true;
                }
                catch (Exception)
                {
                }

                if (!isAdminData)
                {
                    // Packages need the file right on Solution storage and are uploaded under a
                    // random file name.
                    var storageType = EStorageContainerType.Solution;
                    _serviceProvider.CheckFileRight(token, storageType, session.ApplicationType, false);
                    string tempFileName = Path.GetRandomFileName();
                    importDataPath = _serviceProvider.UploadFile(token, data, tempFileName, false, storageType);
                    FileStorageManager stgMgr = new FileStorageManager(_serviceProvider.GetFilePathSettings(new ComponentToken(sessionId)), storageType);
                    ProjectDefinition projectDefinition = new ProjectDefinition(Guid.NewGuid(), tempFileName, DateTime.Now);

                    using (IImportSource source = _serviceProvider.ImportExportProvider.GetImportSource(projectDefinition, importDataPath, stgMgr))
                    {
                        // A package with no zip file besides the uploaded one is imported as a
                        // single project; one holding further zip files is imported as a solution.
                        importDataType = source.GetFiles("*.zip")
                                                .FirstOrDefault(f => f.Name != Path.GetFileName(importDataPath)) == null
                            ? ProjectProvider.ImportDataType.Project
                            : ProjectProvider.ImportDataType.Solution;
                    }
                }
            }

            if (tenantIds != null)
            {
                _serviceProvider.LoginService.GetStorage(sessionId);
                foreach (var tenantId in tenantIds)
                {
                    var tenant = _serviceProvider.LoginService.GetTenant(sessionId, tenantId);
                    if (tenant != null && CheckRights(tenant.TenantId, user))
                    {
                        // Admin data is imported per tenant from the raw bytes, and project names
                        // are then ignored.
                        if (isAdminData)
                        {
                            _serviceProvider.LoginService.AdminDbImportExportProvider.ImportAdminData(sessionId, data, overwrite, null, tenantId);
                        }
                        else if(projectNames != null)
                        {
                            foreach (var projectName in projectNames)
                            {
                                // Whether the project already exists decides between create and
                                // update; CreateUpdateProject then checks status and rights again.
                                bool updateExisting = GetProjectDefinition(sessionId, projectName, tenantId) != null;
                                string projectId = CreateUpdateProject(sessionId, projectName, tenantId, updateExisting, metaDatabaseTypeName, metaConnectionString, metaAdditionalString, dataDatabaseTypeName,
                                                                        dataConnectionString, dataAdditionalString, databaseServerName, importDataType, importDataPath, importData, overwrite, updateVersion, runPublishAfterImport);
                                // The string returned by CreateUpdateProject becomes the project's
                                // message.
                                AddProjectUpdateResult(result, tenantId, projectName, projectId);
                            }
                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Groups by tenant id ignoring case, creating the tenant entry on first use; a null tenant
        /// id matches an entry whose TenantId is also null.
        /// </summary>
        private static void AddProjectUpdateResult(List<TenantUpdateResult> result, string tenantId, string projectName, string message)
        {
            var tenantResult = result.FirstOrDefault(tr => string.Equals(tr.TenantId, tenantId, StringComparison.InvariantCultureIgnoreCase));
            if (tenantResult == null)
            {
                tenantResult = new TenantUpdateResult { TenantId = tenantId };
                result.Add(tenantResult);
            }

            var projectResult = new ProjectUpdateResult { ProjectName = projectName, Message = message };
            tenantResult.AddProjectUpdateResult(projectResult);
        }

        /// <summary>
        /// Looks first in the current user's own project list, then in all projects for the user's
        /// session. Names match case-sensitively; tenant ids ignore case, with null counted as
        /// empty on both sides.
        /// </summary>
        private ProjectDefinition GetProjectDefinition(Guid sessionId, string projectName, string tenantId=null)
        {
            tenantId = tenantId ?? string.Empty;
            var user = _serviceProvider.GetCurrentUser(sessionId);
            
            ProjectDefinition projectDefinition = user.Projects.Find(definition => definition.Name == projectName &&
                                                            string.Equals(definition.TenantId ?? string.Empty, tenantId,
                                                                StringComparison.InvariantCultureIgnoreCase));
            if (projectDefinition != null)
            {
                return projectDefinition;
            }

            return _serviceProvider.GetProjectsForUser(sessionId).Find(
                definition => definition.Name == projectName &&
                              string.Equals(definition.TenantId ?? string.Empty, tenantId,
                                  StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Exact, case-sensitive mapping; any other spelling such as "mysql 5" yields null.
        /// </summary>
        private static string GetProviderName(string databaseTypeName)
        {
            switch (databaseTypeName)
            {
                case "MS SQL Server":
                    return "sql";
                case "MySql 5":
                    return "cn";
                case "Oracle":
                    return "odp";
                case "Memory":
                    return "mem";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Starts a data load plan for the token's project through the scheduler and blocks until
        /// the server log holds a progress row for it or the scheduler no longer runs it. No
        /// session or rights check is made here.
        /// </summary>
        public void RunDataLoad(ComponentToken token, string planName, DateTime from, DateTime to, bool saveHistoryDate, bool useHistoryDate, string tenantId)
        {
            var project =  _serviceProvider.GetProjectDefinition(token.SessionId, token.ProjectId);
            ConnectionInformation CI  = this._serviceProvider.DocumentProvider.GetDataConnection(token);

            var projectName = project.Name;

            // A fresh SessionId identifies this request; the scheduler's task list is later
            // matched against it.
            JobSettings req = new JobSettings
            {
                StartDate    = from, 
                EndDate      = to,
                SaveValues   = saveHistoryDate,
                UseHistoryDate = useHistoryDate, 
                DateIntervalIsDefined = !useHistoryDate,
                SessionId    = Guid.NewGuid()
            };
            req.ProjectName = projectName;
            req.TenantId = tenantId;
            // Plan names are lower-cased before being sent as event names.
            req.EventNames.Add(planName.ToLower());

            TaskItem taskItem = new TaskItem(req)
            {ProjectName = projectName, TenantId = tenantId, SessionId = req.SessionId};

            // The response's ProcessId is the key for finding this load's rows in ServerLog.
            var resp = (CurrentTimeResponse) SchedulerProvider.SendCommand(token, taskItem);
            _logger.InfoFormat($"Request id={req.SessionId} sending…");

            // Selects ServerLog rows with Pid equal to the process id and InformationType equal to
            // Progress; only the first two columns are read.
            SqlSelect selectLog = new SqlSelect("ServerLog",new string[] { "ShortDescription", "Level", "ShortDescription"});
            selectLog.Where.Items.Add(
                new SqlColumn(selectLog.From,"Pid", System.Data.DbType.Object,true),
                SqlOperator.Equal,
                new SqlConstant(System.Data.DbType.Guid,resp.ProcessId),
                SqlOperator.And,
                new SqlColumn(selectLog.From,"InformationType", System.Data.DbType.Object,true),
                SqlOperator.Equal,
                new SqlConstant(System.Data.DbType.Int32,EAdditionInfoType.Progress));

            // processing stays true while no progress row exists; running tracks whether the
            // scheduler still has the task.
            bool proccessing, running;
            string mess = String.Empty;
            EMessageLevel messtype=EMessageLevel.Information;
            do
            {
                // The wait comes before the first read, so every call takes at least 3 seconds.
                // Polling stops once the scheduler no longer runs this load (as CheckDataLoad
                // tells it); it is asked before the read, so a row the load wrote is still seen.
                Thread.Sleep(3000);
                running = ((GetProcessedTasks)SchedulerProvider.SendCommand(token, new GetProcessedTasks())).Tasks.Any(task => task.Second.Settings.SessionId == req.SessionId);
                ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(CI, selectLog);
                // Only the first matching row is read.
                proccessing = !reader.Read();
                if (!proccessing)
                {
                    mess = reader.GetString(0);
                    // The Level column is parsed by enum name; a value that is no EMessageLevel
                    // name makes Enum.Parse throw.
                    messtype = (EMessageLevel)Enum.Parse(typeof(EMessageLevel), reader.GetString(1));
                }
                reader.Dispose();
            } while (proccessing && running);
            
            // Only errors and warnings fail the call. If the loop ends because the task stopped
            // before any row appeared, the level is still Information and the method returns
            // normally.
            if (messtype==EMessageLevel.Error || messtype==EMessageLevel.Warning)
            {
                throw new Exception(mess);   
            }

        }
    }
}
