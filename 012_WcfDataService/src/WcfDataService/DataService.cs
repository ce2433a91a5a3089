/*
 * Exposes a WCF endpoint that implements three service contracts and passes each operation to the
 * shared WebServiceProvider singleton. A new DataService is created per call, but every instance
 * reads the same provider, so all state lives there and in its login, document, scheduler,
 * import/export and data-load providers. Most operations first validate the caller through
 * CheckStatus, using a ComponentToken, a session id or a tenant, and then delegate. A few wrap
 * their work in Do, which checks initialization and turns any exception into a FaultException.
 * File-parsing operations run in this process when DataFileProcessorClient.Create returns null and
 * are otherwise forwarded to that client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.Repository;
using Ixbedor.Insight.DocumentServiceClient;
using log4net;
using WcfDataService.Code;
using WcfDataService.Code.DebugHelpers;
using WcfDataService.Code.Projects;
using ParsingEngine = IxbeDor.Insight.DataFileProcessor.ParsingEngine;

namespace WcfDataService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public partial class DataService : IComponentDataService, IDocumentService, ILoginProvider

    {
        /// <summary>
        /// Set once in the constructor. Because the instance context is PerCall, each request gets
        /// a fresh reference to the same singleton provider.
        /// </summary>
        private readonly WebServiceProvider _provider;
        /// <summary>
        /// Static, so all per-call instances share one logger. StartDropDataLoadTables also hands
        /// it to a LogWriter.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DataService));

        public DataService()
        {
            _provider = WebServiceProvider.Instance;
        }

        [OperationLogger]
        public EAuthenticationType GetAuthenticationType(EApplicationType applicationType, string applicationName, string serverName)
        {
            // There is no token to check here, so only provider initialization is verified. The
            // login service takes serverName as its first argument, unlike this operation's
            // parameter order.
            _provider.CheckForInit();
            return _provider.LoginService.GetAuthenticationType(serverName, applicationType, applicationName);
        }

        [OperationLogger]
        public Guid Login(ParametersDictionary parameters, out User user)
        {
            // The provider produces both the session id and the returned user; this method adds no
            // status check of its own.
            return _provider.Login(parameters, out user);
        }

        public bool IsCloud()
        {
            return _provider.IsCloud;
        }

        public Guid ChangePassword(ParametersDictionary parameters, string password, out User user)
        {
           return _provider.ChangePassword(parameters, password, out user);
        }

        public void Logout(ParametersDictionary parameters, ComponentToken token)
        {
            // The tenant is resolved from the same parameters first, so Logout receives the
            // session id and the tenant together.
            var tenantId = _provider.LoginService.GetTenantId(parameters);
            _provider.LoginService.Logout(parameters, token.SessionId, tenantId);
        }

        public void LogoutAsync(ParametersDictionary parameters, ComponentToken token)
        {
            // Fire-and-forget: the operation returns at once and Logout runs on a thread-pool
            // task. Any exception there is logged and swallowed, so the caller never learns that a
            // logout failed.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    Logout(parameters, token);
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to logout.", e);
                }
            });
        }

        public void GenerateAndDistributeReport(ComponentToken token, Guid reportId, Guid projectId, string instanceId, DimensionFilterValue dimensionFilterValue, string tenantId)
        {
            _provider.GenerateAndDistributeReport(token, reportId, projectId, instanceId, dimensionFilterValue, tenantId);
        }

        public List<DimensionFilterValue> GetReportDimensionValues(ComponentToken token, Guid reportId, Guid projectId, string tenantId)
        {
            return _provider.GetReportDimensionValues(token, reportId, projectId, tenantId);
        }

        public void ProcessAlert(ComponentToken token, Guid alertId, Guid projectId, string tenantId)
        {
            _provider.ProcessAlert(token, alertId, projectId, tenantId);
        }

        public User GetCurrentUser(ComponentToken token)
        {
            // Passes true for the flag, while ReadScheduledTasks and GetStatus pass false to the
            // same provider method.
            return _provider.GetCurrentUser(token, true);
        }

        public DocumentBase LoadDocumentNew(ComponentToken token, Guid documentId, string documentName, params string[] categories)
        {
            // The document operations below share one pattern: validate the token via CheckStatus,
            // then delegate to DocumentProvider with the same token.
            _provider.CheckStatus(token);
            return _provider.DocumentProvider.LoadDocument(token, documentId, documentName, categories);
        }

        public bool TryLoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory, out DocumentBase document)
        {
            _provider.CheckStatus(token);
            return _provider.DocumentProvider.TryLoadDocument(token, documentId, documentName, documentCategory, out document);
        }

        public void SaveDocumentNew(ComponentToken token, DocumentBase document)
        {
            _provider.CheckStatus(token);
            _provider.DocumentProvider.SaveDocument(token, document);
        }

        public DocumentDescriptor GetDescriptorById(ComponentToken token, Guid id)
        {
            _provider.CheckStatus(token);
            return _provider.DocumentProvider.GetContainerById(token, id);
        }

        public bool TryGetDescriptor(ComponentToken token, Guid id, out DocumentDescriptor descriptor)
        {
            _provider.CheckStatus(token);
            return _provider.DocumentProvider.TryGetDescriptor(token, id, out descriptor);
        }

        public List<DocumentAttribute> GetDocumentAttributes(ComponentToken token, string attributeName, string category)
        {
            _provider.CheckStatus(token);
            return _provider.DocumentProvider.GetDocumentAttributes(token, attributeName, category);
        }

        public bool IsDocumentExists(ComponentToken token, Guid id, string name, params string[] category)
        {
            _provider.CheckStatus(token);
            return _provider.DocumentProvider.IsDocumentExists(token, id, name, category);
        }

        public DocumentDescriptor[] GetDescriptorsByCategoryies(ComponentToken token, string[] categories)
        {
            _provider.CheckStatus(token);
            // Unlike its neighbours, this goes through the provider's LoadAllDescriptors rather
            // than through DocumentProvider.
            return _provider.LoadAllDescriptors(token, categories);
        }

        public DocumentBase[] LoadDocumentsByCategory(ComponentToken token, params string[] documentCategory)
        {
            _provider.CheckStatus(token);
            return _provider.DocumentProvider.LoadDocumentsByCategory(token, documentCategory);
        }

        public void SetJobStatus(ComponentToken token, long jobId, ExecutionStatus status)
        {
            _provider.CheckStatus(token);
            _provider.CheckStatus(token);
            // The job status is written through the publish database connection obtained for this
            // token.
            var databaseConnection = _provider.DocumentProvider.GetPublishDbConnection(token);
            _provider.DocumentProvider.SetJobStatus(databaseConnection, jobId, status);
        }

        public bool IsAllowFullPath(ComponentToken token)
        {
            _provider.CheckStatus(token);
            return _provider.IsAllowFullPath(token);
        }

        public void RunJob(ComponentToken token, long jobId)
        {
            _provider.CheckStatus(token);

            // A null result from Create selects in-process execution; otherwise the job is
            // forwarded to the separate file processor with the caller's token.
            var dataFileProcessorClient = DataFileProcessorClient.Create();

            if (dataFileProcessorClient == null)
            {
                // CreateDataAccessManager does its own CheckStatus and builds the manager over the
                // publish connection. The file access manager reuses that manager's path settings,
                // so both use the same storage layout.
                var dataAccessManager = CreateDataAccessManager(token);
                var fileAccessManager = new FileAccessManager(dataAccessManager.GetFilePathSettings());
                _provider.DocumentProvider.RunJob(dataAccessManager, fileAccessManager, jobId);
            }
            else
            {
                dataFileProcessorClient.RunJob(token, jobId);
            }
        }

        public List<string> GetBatchFiles(ComponentToken token, BatchFileDS batchFile)
        {
            // The batch file list comes from the parsing engine, using the path settings resolved
            // for this token.
            var fileAccessManager = new FileAccessManager(_provider.GetFilePathSettings(token));

            return ParsingEngine.BatchManager.GetFiles(batchFile, fileAccessManager);
        }

        public PreviewTemplateDS PreviewTemplateFile(ComponentToken token, ParsingTemplateDS templateDs)
        {
            // Same local-or-remote choice as RunJob; either branch returns the preview produced
            // for the template.
            var dataFileProcessorClient = DataFileProcessorClient.Create();

            if (dataFileProcessorClient == null)
            {
                var dataAccessManager = CreateDataAccessManager(token);
                var fileAccessManager = new FileAccessManager(dataAccessManager.GetFilePathSettings());

                return _provider.DocumentProvider.PreviewTemplateFile(dataAccessManager, fileAccessManager, templateDs);
            }
            else
            {
                return dataFileProcessorClient.PreviewTemplateFile(token, templateDs);
            }
        }

        public IEnumerable<string> GetSheetNames(ComponentToken token, EStorageContainerType container, string fileName)
        {
            // The project holder is fetched before the branch is chosen, so its Project is ready
            // for the local DataAccessManager.
            var holder = _provider.GetProjectHolder(token);

            // The bare file name is mapped to its path inside the given storage container. Both
            // the local and the remote branch receive this resolved path, not the caller's string.
            fileName =
               new FileStorageManager(_provider.GetFilePathSettings(token), container)
                   .GetPathForConnectionString(fileName);

            var dataFileProcessorClient = DataFileProcessorClient.Create();

            if (dataFileProcessorClient == null)
            {
                // The local branch checks status before it opens the publish connection and the
                // repository.
                _provider.CheckStatus(token);
                var databaseConnection = _provider.DocumentProvider.GetPublishDbConnection(token);
                var repository = _provider.DocumentProvider.GetRepository(token);

                // Built with the repository from DocumentProvider, whereas CreateDataAccessManager
                // uses the holder's Work object.
                var manager = new DataAccessManager(databaseConnection, repository, holder.Project, this.IsAllowFullPath(token));

                return ParsingEngine.PreviewManager.GetSheetNames(fileName, manager);
            }

            return dataFileProcessorClient.GetSheetNames(token, fileName);
        }

        public DocumentBase LoadOrCreateDocuments(ComponentToken token, string category)
        {
            return _provider.DocumentProvider.LoadOrCreateDocument(token, category);
        }

        public void CheckDbVersion(ComponentToken token)
        {
            _provider.CheckStatus(token);
            
            try
            {
                // The metadata connection comes from the definition of the token's project, and
                // the data connection from DocumentProvider. The meta database is checked first,
                // so if that check throws, the publish database is not checked.
                var def = _provider.GetProjectDefinition(token, token.ProjectId);

                DBVersion.Check(def.MetaConnection, EDBType.MetaDb);
                DBVersion.Check(_provider.DocumentProvider.GetDataConnection(token), EDBType.PublishDb);
            }
            catch (DbVersionException exc)
            {
                // Only DbVersionException is turned into a typed fault, with an empty reason text,
                // so the client receives DbVersionExceptionFault. Other exceptions propagate
                // unchanged.
                throw new FaultException<DbVersionExceptionFault>(new DbVersionExceptionFault(exc), "");
            }
        }

        public void Update(ComponentToken token)
        {
            _provider.CheckStatus(token);
            // Passes null as the second argument to the provider's Update.
            _provider.Update(token, null);
        }

        public bool IsDatabaseExistsOld(ComponentToken token, ConnectionInformation connectionInformation)
        {
            _provider.CheckStatus(token);
            // The token serves only the status check; existence is tested against the supplied
            // connection information.
            return ConnectionManager.IsDatabaseExists(connectionInformation);
        }

        public Guid StartExecuteTest(ComponentToken token, ExecuteTestCommand testCommand)
        {
            _provider.CheckStatus(token);

            var repository = _provider.DocumentProvider.GetRepository(token);

            // Test execution is held by the TestServer singleton. Only the new test's id is
            // returned to the caller.
            return TestServer.GetInstance().StartExecuteTest(testCommand, repository).TestId;
        }

        public GetTestResult GetResult(GetTestResult result)
        {
            // There is no token here: status is checked for the TestServer application type
            // instead of for a session.
            _provider.CheckStatus(EApplicationType.TestServer);

            return TestServer.GetInstance().GetResult(result);
        }

        public void CancelTest(StopExecuteTestCommand command)
        {
            _provider.CheckStatus(EApplicationType.TestServer);

            TestServer.GetInstance().CancelTest(command);
        }

        public EMailNotificationsSettings GetMailNotificationsSettings(ComponentToken token, string tenantId)
        {
            _provider.CheckStatus(token);
            // The storage is looked up by session and tenant, and the notification settings
            // document is read from it.
            var storage = _provider.LoginService.GetStorage(token.SessionId, tenantId);
            return storage.LoadOrCreateDocument<EMailNotificationsSettings>();
        }

        public List<InsightObject> GetAllObjects(Guid sessionId, string[] objectTypes, string tenantId)
        {
            // A token is built from the bare session id so the token-based CheckStatus overload
            // can be used together with the tenant.
            _provider.CheckStatus(new ComponentToken(sessionId), tenantId);
            return _provider.LoginService.GetAllObjects(sessionId, objectTypes, tenantId);
        }

        public void SaveGlobalDocument(Guid sessionId, InsightObject obj)
        {
            // Passes null as the third argument of SaveObject.
            _provider.LoginService.SaveObject(sessionId, obj, null);
        }

        #region Support methods

       /// <summary>
       /// Calls to this method are omitted unless the DEBUG symbol is defined. With the default
       /// argument it blocks for 65 × 1000 = 65000 ms.
       /// </summary>
       [System.Diagnostics.Conditional("DEBUG")]
        void DebugSleep(int second = 65)
        {
            System.Threading.Thread.Sleep(second * 1000);
        }

        private void Do(Action method)
        {
            // Uses Guid.Empty as the session id and no method name, so no entry or exit lines are
            // logged.
            Do(method, Guid.Empty);
        }

        /// <summary>
        /// When a method name is given, an entry line is logged and, in finally, an exit line, so
        /// the exit line appears whether the call succeeds or throws. Any exception, including one
        /// from CheckForInit, is logged and rethrown as FaultException&lt;ExceptionDetail&gt; with
        /// the original message, so WCF clients no longer see the original exception type.
        /// </summary>
        private void Do(Action method, Guid sessionId, string methodName = null)
        {
            if (!string.IsNullOrEmpty(methodName))
            {
                _logger.Info($">>>{methodName} == {sessionId}");
            }

            try
            {
                _provider.CheckForInit();

                method.Invoke();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                if (!string.IsNullOrEmpty(methodName))
                {
                    _logger.Info($"<<<{methodName} == {sessionId}");
                }
            }
        }

        private T Do<T>(Func<T> method)
        {
            return Do(method, Guid.Empty);
        }

        /// <summary>
        /// Value-returning twin of the Action overload, with the same logging and exception
        /// translation. The invocation is returned from inside the try, so exceptions it raises are
        /// translated too.
        /// </summary>
        private T Do<T>(Func<T> method, Guid sessionId, string methodName = null)
        {
            if (!string.IsNullOrEmpty(methodName))
            {
                _logger.Info($">>>{methodName} == {sessionId}");
            }

            try
            {
                _provider.CheckForInit();

                return method.Invoke();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                if (!string.IsNullOrEmpty(methodName))
                {
                    _logger.Info($"<<<{methodName} == {sessionId}");
                }
            }
        }

        #endregion
        #region Scheduler methods
        public List<DataLoadInfo> GetDataLoadInfo(ComponentToken token, DataLoadInfoFilter filter)
        {
            _provider.CheckStatus(token);

            // Passes an empty id array and null to the scheduler provider alongside the filter.
            return _provider.SchedulerProvider.GetDataLoadInfo(token, new Guid[0], null, filter);
        }

        public void InsertRow(ComponentToken token, string tableName, List<ColumnValue> values)
        {
            // GetSession is called outside Do, so an error there reaches the client as thrown, not
            // wrapped in FaultException<ExceptionDetail>. Only the insert itself is wrapped.
            _provider.GetSession(token.SessionId);

            Do(() =>
            {
                _provider.SchedulerProvider.InsertRow(token, tableName, values);
            });
        }

        public void UpdateRow(ComponentToken token, string tableName, List<ColumnValue> values, ColumnValue key)
        {
            _provider.GetSession(token.SessionId);

            Do(() =>
            {
                _provider.SchedulerProvider.UpdateRow(token, tableName, values, key);
            });
        }

        public void UpdateLicense(ComponentToken token, string tenantId)
        {
            // Do verifies provider initialization and turns any failure of the license update into
            // a FaultException.
            Do(() =>
            {
                _provider.LoginService.UpdateLicense(token, tenantId);
            });
        }

        public ProjectDefinition[] GetAllProjectForScheduler(ComponentToken token)
        {
            _provider.CheckStatus(token);
            return _provider.GetAllProjectForScheduler(token);
        }

        public DistributionOptions GetDistributionOptions(ComponentToken token)
        {
            _provider.CheckStatus(token);
            return _provider.GetDistributionOptions(token);
        }

        public void DataLoadComplete(ComponentToken token, InfoContainer[] infos)
        {
            _provider.CheckStatus(token);

            // Status is checked before returning, but OnDataChanged runs on a thread-pool task.
            // The operation therefore returns before the change handling finishes, and the caller
            // learns nothing of its result.
            System.Threading.Tasks.Task.Run(() =>
            {
                _provider.OnDataChanged(token, infos);
            });
        }

        public List<TaskItem> GetScheduledTasks(ComponentToken token, DateTime now, string tenantId)
        {
            // Uses the tenant-aware CheckStatus overload with the tenant supplied by the caller.
            _provider.CheckStatus(token, tenantId);
            return _provider.SchedulerProvider.GetScheduledTasks(token, now, tenantId);
        }

        #endregion

        #region Import|Export Projects

        public string ExportProject(ComponentToken token, bool exportData)
        {
            _provider.CheckStatus(token);

            // Only the ExportData flag is set on the options; the returned string comes straight
            // from the import/export provider.
            return _provider.ImportExportProvider.ExportProject(token, new ExportProjectOptions() { ExportData = exportData });
        }

        public Guid StartImportProject(ComponentToken token, ImportProjectOptions importOptions)
        {
            // Checked before CheckStatus because importOptions.ImportPath is read below.
            if (importOptions == null)
            {
                throw new ArgumentNullException("importOptions");
            }

            _provider.CheckStatus(token);

            // Only the file-name part is kept; it names both the fallback source in zip storage
            // and the saved copy.
            var filename = Path.GetFileName(importOptions.ImportPath);
            var fileStorageManager = new FileStorageManager(_provider.GetFilePathSettings(token), EStorageContainerType.ProjectZipPath);
            // A full path is read where full paths are allowed or inside the import/export folder
            // (where ExportProject writes); otherwise the file is taken from the project zip storage.
            var importExportPath = Path.GetFullPath(GlobalServiceProvider.GetService<IxbeDor.Insight.DataService.Code.ImportExport.IImportExportStorage>().GetImportExportPath());
            // The separator is appended before the prefix test so that a sibling folder sharing
            // the prefix does not match. With an import/export path of C:\ie, C:\ie\p.zip passes
            // but C:\ie2\p.zip falls back to zip storage. GetFullPath resolves relative segments
            // before the comparison, which ignores case.
            var sourcePath = IsAllowFullPath(token) || Path.GetFullPath(importOptions.ImportPath).StartsWith(importExportPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                ? importOptions.ImportPath : fileStorageManager.GetPathForConnectionString(filename);
            // The whole file is read into memory and saved into ProjectZipPath storage. ImportPath
            // is then replaced with the saved location, so the import always starts from that
            // container.
            var data = File.ReadAllBytes(sourcePath);
            importOptions.ImportPath = fileStorageManager.Save(filename, data);

            // The import runs against the Work object of the token's project holder, with
            // ProjectZipPath named as the source container.
            return _provider.ImportExportProvider.StartImportProjectData(token, importOptions, _provider.GetProjectHolder(token).Work,
                EStorageContainerType.ProjectZipPath);
        }

        public Guid StartImportSolution(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnection, ConnectionInformation stagingConnection, string importProjectZipPath, bool overrideIfExists)
        {
            _provider.CheckStatus(new ComponentToken(sessionId));

            // The parameters use ImportDataType.Solution with both boolean flags set to true;
            // overrideIfExists is passed separately to the provider.
            var importProjectParameters = new ImportProjectParameters(sessionId,
                ProjectProvider.ImportDataType.Solution, project, dataConnection, stagingConnection, importProjectZipPath, true, true);

            return _provider.ImportExportProvider.StartImportSolution(importProjectParameters, overrideIfExists);
        }

        public ProjectImportResult GetImportResult(ComponentToken token, Guid operationId, bool projectExists)
        {
            return _provider.ImportExportProvider.GetProjectImportResult(token, operationId, projectExists);
        }

        public void ImportGeoData(ComponentToken token, ImportProjectOptions importOptions)
        {
            _provider.CheckStatus(token);
            // Only ImportPath is taken from the options, so a null importOptions throws
            // NullReferenceException here.
            _provider.ImportExportProvider.ImportGeoData(token, importOptions.ImportPath);
        }

        #endregion
        #region Admin Export/Import 

        public byte[] ExportAdminData(Guid sessionId)
        {
            // Admin export and import are keyed by session id alone; a token is built from it just
            // for the status check.
            _provider.CheckStatus(new ComponentToken(sessionId));
            return _provider.LoginService.AdminDbImportExportProvider.ExportAdminData(sessionId);
        }

        public void ImportAdminData(Guid sessionId, byte[] data, bool overwrite)
        {
            _provider.CheckStatus(new ComponentToken(sessionId));
            _provider.LoginService.AdminDbImportExportProvider.ImportAdminData(sessionId, data, overwrite);
        }

        public void ImportSelectedAdminData(Guid sessionId, byte[] data, byte[] selectedData)
        {
            _provider.CheckStatus(new ComponentToken(sessionId));
            _provider.LoginService.AdminDbImportExportProvider.ImportSelectedAdminData(sessionId, data, selectedData);
        }

        #endregion
        #region Project Nami

        public int GetMaxDbNameLength(ComponentToken token)
        {
            _provider.CheckStatus(token);
            // Read from the Project of the holder resolved for the token.
            return _provider.GetProjectHolder(token).Project.MaxDbNameLength;
        }
        #endregion

        public List<TaskItem> ReadScheduledTasks(ComponentToken token, DataLoadInfoFilter filter, string tenantId)
        {
            _provider.CheckStatus(token, tenantId);
            // filter must not be null, since From, To and Status are read from it. The current
            // user is resolved with false, and null and true fill the remaining arguments.
            return _provider.SchedulerProvider.ReadScheduledTasks(token, _provider.GetCurrentUser(token, false), filter.From, filter.To, filter.Status, null, true, tenantId);
        }

        public string GetDocumentPath(ComponentToken token, Guid id)
        {
            _provider.CheckStatus(token);
            // The path comes from the repository that DocumentProvider returns for this token.
            return _provider.DocumentProvider.GetRepository(token).GetDocumentPath(id);
        }

        public EProjectStatus GetStatus(Guid sessionId, string tenantId=null)
        {
            _provider.CheckStatus(new ComponentToken(sessionId), tenantId);

            // Without load balancing, every session that passes the check is Running. With load
            // balancing, a tenant admin who names no tenant is also Running; otherwise the tenant
            // is resolved and its stored status is returned.
            if (_provider.LoginService.LoadBalancingEnabled)
            {
                if (_provider.GetCurrentUser(sessionId, false).IsTenantAdmin && string.IsNullOrEmpty(tenantId))
                {
                    return EProjectStatus.Running;
                }

                // tenantId may be null or empty here; GetTenant also receives the session, and the
                // TenantId of its result replaces the argument.
                tenantId = _provider.LoginService.GetTenant(sessionId, tenantId).TenantId;

                return _provider.ReadStatus(tenantId);
            }

            return EProjectStatus.Running;
        }

        public List<string> GetSchedulerSettings(ComponentToken token, string name)
        {
            var schedulerSettings = new List<string>();

            // name must equal CryptoManager.Crypt of the session id string. For any other value
            // the list stays empty and no connection data is read.
            if (name == CryptoManager.Crypt(token.SessionId.ToString()))
            {
                var connectionInformation = _provider.LoginService.GetConnectionFromSession(token.SessionId);

                // The session's connection information is turned into XML and passed through
                // CryptoManager.Crypt before it is added, so the list holds at most one entry.
                var xml = DBManager.GetXmlFromConnectionInformation(connectionInformation);

                schedulerSettings.Add(CryptoManager.Crypt(xml));
            }

            return schedulerSettings;
        }
        #region HIGH AVAILABILITY

        public void StoreSchedulerHost(ComponentToken token, string hostName, int schedulerPort)
        {
            // The result of GetSession is discarded; it is called before the scheduler host and
            // port are stored for that session.
            _provider.GetSession(token.SessionId);
            _provider.LoginService.StoreSchedulerHost(token.SessionId, hostName, schedulerPort);
        }

        public bool IsHighAvailabilityEnabled(ComponentToken token)
        {
            _provider.GetSession(token.SessionId);
            return _provider.LoginService.HighAvailabilityEnabled();
        }

        /// <summary>
        /// Returns whether the tenant of the host is active, together with its tenant id.
        /// Outside multi-tenant mode returns true and an empty id.
        /// </summary>
        public Tuple<bool, string> IsTenantActive(ComponentToken token, string host)
        {
            // The tenant is derived from the host before CheckStatus, so the check runs for that
            // tenant.
            var tenantId = _provider.LoginService.GetTenantId(host);
            _provider.CheckStatus(token, tenantId);


            if (_provider.LoginService.IsMultiTenantMode)
            {
                // Tenant ids are compared ignoring case. An unknown tenant gives false, and the
                // looked-up id is still returned.
                var tenant = _provider.LoginService.GetAllTenants().FirstOrDefault(t => t.TenantId.Equals(tenantId, StringComparison.InvariantCultureIgnoreCase));

                return new Tuple<bool, string>(tenant != null && tenant.IsActive, tenantId);
            }

            return new Tuple<bool, string>(true, "");
        }

        #endregion

        public List<IIdentifiable> GetRelatedDocuments(ComponentToken token, Guid baseDocumentId, string category)
        {
            _provider.CheckStatus(token);
            // The repository is cast to DirectDocumentStorage; if DocumentProvider returns another
            // type, the cast throws InvalidCastException.
            return ((DirectDocumentStorage)_provider.DocumentProvider.GetRepository(token)).GetRelatedDocuments(baseDocumentId, category);
        }

        public string UploadFile(ComponentToken token, byte[] uploadData, string filename, bool appendData, EStorageContainerType container)
        {
            // The raw bytes, appendData and container go straight to the provider's UploadFile
            // together with the token.
            return _provider.UploadFile(token, uploadData, filename, appendData, container);
        }

        public long LoadModelChangeTime(Guid sessionId)
        {
            return _provider.LoadModelChangeTime(sessionId);
        }

        #region Project Test Run

        public TestRunSessionState StartProjectTestRunSession(ComponentToken token, TestRunParameters parameters = null)
        {
            // Test-run sessions are created, polled and stopped through the provider with the
            // caller's token; parameters may be null.
            return _provider.StartTestProjectRunSession(token, parameters);
        }

        public TestRunSessionState GetProjectTestRunSessionState(ComponentToken token, int? testRunsStartIndex = null)
        {
            // testRunsStartIndex is optional, and null is passed through unchanged.
            return _provider.GetTestProjectRunSessionState(token, testRunsStartIndex);
        }

        public TestRunSessionState StopProjectTestRunSession(ComponentToken token)
        {
            return _provider.StopTestProjectRunSession(token);
        }

        #endregion

        public List<TaskItem> FindFailedDataloadForHAMode(ComponentToken token, string tenantId)
        {
            _provider.CheckStatus(token, tenantId);
            return _provider.SchedulerProvider.FindFailedDataloadForHAMode(token, tenantId);
        }

        public List<DataLoadTable> GetExistingDataLoadTables(ComponentToken token)
        {
            _provider.CheckStatus(token);

            return _provider.DataLoadProvider.GetExistingDataLoadTables(token);
        }

        public void DropDataLoadTable(ComponentToken token, DataLoadTable table)
        {
            _provider.CheckStatus(token);

            _provider.DataLoadProvider.DropDataLoadTable(token, table);
        }

        public void StartDropDataLoadTables(ComponentToken token, string[] tables)
        {
            _provider.CheckStatus(token);

            // The provider receives a LogWriter built over the class logger for dropping the named
            // tables.
            _provider.DataLoadProvider.StartDropDataLoadTables(token, tables, LogWriter.Create(_logger, false));
        }

        public string GetTenantFolder(ComponentToken token, string tenantId)
        {
            // GetSession runs outside Do; the folder lookup runs inside it, so its failures become
            // FaultExceptions.
            _provider.GetSession(token.SessionId);

            return Do(() =>
            {
                return _provider.LoginService.GetFolderForTenant(tenantId);
            });
        }

        #region private methods

        private DataAccessManager CreateDataAccessManager(ComponentToken token)
        {
            // Shared by RunJob and PreviewTemplateFile for local processing. It runs its own
            // CheckStatus, which RunJob has already done once.
            _provider.CheckStatus(token);

            var databaseConnection = _provider.DocumentProvider.GetPublishDbConnection(token);
            var holder = _provider.DocumentProvider.GetHolder(token);

            // Combines the publish connection, the holder's Work object, the definition of the
            // token's project and whether full paths are allowed.
            return new DataAccessManager(databaseConnection, holder.Work, _provider.GetProjectDefinition(token, token.ProjectId), this.IsAllowFullPath(token));
        }

        public void UpdateFileProcessor(ComponentToken token, string newLogin, string oldLogin, string userId, string newPassword)
        {
            _provider.CheckStatus(token);
            // The token check runs outside Do, so its exceptions are not translated; only the file
            // processor update runs inside it.
            Do(() =>
                {
                    _provider.UpdateFileProcessor(token, newLogin, oldLogin, userId, newPassword);
                });

        }

        public void FlushLogBuffers(ComponentToken token)
        {
            _provider.CheckStatus(token);

            Do(() =>
            {
                // The log provider's buffers are flushed inside Do, after the token check.
                _provider.LogProvider.FlushLogBuffers();
            });
        }

        public void LogoutInternal(Guid sessionId, string tenantId)
        {
            // Delegates with the session id and tenant directly; unlike Logout, it needs no
            // parameters dictionary.
            _provider.LoginService.LogoutInternal(sessionId, tenantId);
        }

        #endregion


    }
}
