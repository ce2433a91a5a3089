/*
 * Exposes service operations for exporting and importing admin data, importing solutions,
 * processes and multi-tenant packages, managing licenses, checking and updating the database,
 * browsing data-source connections, and running data-source tests. Most public methods begin with
 * _serviceProvider.CheckStatus, naming the application types allowed to call them, and then hand
 * the work to a provider reached through _serviceProvider, its LoginService, or the shared
 * TestProvider.Instance. Connection-based calls go through GetDataAccessService, which prepares
 * the ConnectionInformation in a fixed order before asking for the data access service.
 * Long-running operations return a Guid that the caller passes back to later result or status
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.LicenseManagement;
using WcfDataService.Code;
using WcfDataService.Code.ImportExport;
using WcfDataService.Code.ProcessImport;
using KTAProcessProvider = WcfDataService.Code.ProcessImport.KTAProcessProvider;
using WcfDataService.Code.Projects;
using System.Web;
using IxbeDor.Insight.DataDefs.Document;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataService;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Sap;
using System.Data;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using Microsoft.AnalysisServices.AdomdClient;
using IxbeDor.Insight.DataBaseManager.Adomd;
using IxbeDor.Insight.DataBaseManager.Schemas.Mdx;

namespace WcfDataService
{
    public partial class HtmlDataService : IHtmlDataService
    {
        #region IHtmlDataService Members

        /// <summary>
        /// Works in two modes chosen by saveSelections, and either way caches the bytes as a
        /// temporary file and returns the Guid under which that cached data can be fetched.
        /// </summary>
        public Guid ExportAdminData(Guid sessionId, List<DocumentDescriptor> documents, bool saveSelections,
                                bool clearDataSources, string tenantId = null)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin, EApplicationType.DbOperator);

            byte[] zipBlock;

            if (!saveSelections)
            {
                // Full export: the selected documents are packed into one byte block, and
                // clearDataSources and tenantId shape what the provider writes.
                zipBlock = _serviceProvider.LoginService.AdminDbImportExportProvider.ExportAdminData(sessionId, documents, clearDataSources, tenantId);
                return _serviceProvider.CacheTempFileData(sessionId, zipBlock, "application/xml", "ExportAdminDatabase","xml","ExportAdminDatabase");
            }
            else
            {
                // Selection-only export: only the list of chosen documents is serialized, not
                // their data, and clearDataSources and tenantId are not used in this branch.
                byte[] data = ImportExportCustomSerializer.SerializeSelectedAdminData(_serviceProvider.LoginService.AdminDbImportExportProvider.SaveSelections(documents));
                return _serviceProvider.CacheTempFileData(sessionId, data, "application/xml", "SelectedAdminDocuments","xml","SelectedAdminDocuments");
            }
        }

        /// <summary>
        /// Turns an uploaded export block into an AdminImportData, the same type ImportAdminData
        /// accepts, so a caller can inspect the contents before importing.
        /// </summary>
        public AdminImportData GetAdminImportData(Guid sessionId, byte[] data, string tenantId = null)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin, EApplicationType.DbOperator);

            return _serviceProvider.LoginService.AdminDbImportExportProvider.GetAdminImportData(sessionId, data, tenantId);
        }

        public string[] ImportAdminData(Guid sessionId, AdminImportData importData, bool overwrite, string tenantId = null)
        {
            ComponentToken token = new ComponentToken(sessionId);
            // This first check uses an empty category list. The category check below runs only for
            // callers that are not Admin.
            _serviceProvider.CheckStatus(token, tenantId, Array.Empty<string>(), EOpeartionType.Write, EApplicationType.Admin, EApplicationType.DbOperator);

            // The session's application type is read only after the first check has passed, so it
            // belongs to an Admin or DbOperator session.
            EApplicationType applicationType = _serviceProvider.GetSession(sessionId).ApplicationType;
            // Admin callers skip the per-category check.
            if (applicationType != EApplicationType.Admin)
            {
                // Categories come from the distinct runtime types of the imported objects. For
                // example, five objects of two document types give two type names and so two
                // category lookups; two types that share a category still yield that category
                // twice.
                IEnumerable<string> categories = importData.Objects.Select(d => d.GetType()).Distinct().Select(t => DocumentHandler.GetAccessInfo(t.Name).GetCategory());
                _serviceProvider.CheckStatus(token, tenantId, categories, EOpeartionType.Write, applicationType);
            }

            // Returns whatever string array the provider produces; the overwrite flag is passed
            // through unchanged.
            return _serviceProvider.LoginService.AdminDbImportExportProvider.ImportData(sessionId, importData, overwrite, tenantId);
        }

        /// <summary>
        /// Only KTAServer callers are allowed. A KTAProcessProvider is built for the project tied
        /// to the token and reads the process list from the named file.
        /// </summary>
        public KTAProcessImportConf GetProcessPreview(ComponentToken token, string filename)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer);

            return new KTAProcessProvider(token, _serviceProvider.GetProjectHolder(token).Project).GetProcessList(filename);
        }

        public ProjectImportResult ImportProcesses(ComponentToken token, string filename, KTAProcessImportConf conf)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer);

            // Takes a KTAProcessImportConf, the type GetProcessPreview returns, and imports the
            // chosen processes from the same file into the token's project.
            return new KTAProcessProvider(token, _serviceProvider.GetProjectHolder(token).Project).ImportProceses(conf, filename);
        }

		/// <summary>
		/// Asynchronous solution import: it validates the project, refreshes it, and returns the
		/// Guid of the started create-or-update job. The overrideIfExists parameter is not read
		/// here.
		/// </summary>
		public Guid StartImportSolution(Guid sessionId, ProjectDefinition project, string importSolutionZipPath, bool overrideIfExists)
		{
			_serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

			// This null check runs after the access check, so an unauthorized caller gets the
			// access failure first.
			if (importSolutionZipPath == null)
				throw new ArgumentNullException("importSolutionZipPath");

			// A project-scoped token is needed because the document provider looks the project up
			// by token.ProjectId.
			ComponentToken projectComponentToken = new ComponentToken(sessionId, project.Id);
			ProjectDefinition projectDefinition = _serviceProvider.DocumentProvider.GetProject(projectComponentToken);
			if (projectDefinition == null)
				throw new InvalidOperationException(string.Format("Project '{0}' not found", projectComponentToken.ProjectId));

			// The project is updated before the import parameters are built.
			_serviceProvider.Update(projectComponentToken, null, false);

			// The definition is read again after Update so the import parameters carry the state
			// Update left in place, not the caller's copy.
			ProjectDefinition updatedProject = _serviceProvider.GetProjectDefinition(sessionId, project.Id);
			ImportProjectParameters importProjectParameters = ImportProjectParameters.Create(sessionId,
				ProjectProvider.ImportDataType.Solution, updatedProject, null, null, importSolutionZipPath);
			return _serviceProvider.ProjectProvider.StartCreateOrUpdateProject(importProjectParameters, false, false, updatedProject.TenantId);
		}

        /// <summary>
        /// Synchronous counterpart of StartImportSolution. It follows the same validation and
        /// Update steps but takes the project from the refreshed storage holder and waits for the
        /// ProjectImportResult.
        /// </summary>
        public ProjectImportResult ImportSolution(Guid sessionId, ProjectDefinition project, string importSolutionZipPath,
                                               bool overrideIfExists)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);

            if (importSolutionZipPath == null)
                throw new ArgumentNullException("importSolutionZipPath");

            ComponentToken projectComponentToken = new ComponentToken(sessionId, project.Id);
            ProjectDefinition projectDefinition = _serviceProvider.DocumentProvider.GetProject(projectComponentToken);
            if (projectDefinition == null)
                throw new InvalidOperationException(string.Format("Project '{0}' not found", projectComponentToken.ProjectId));

            _serviceProvider.Update(projectComponentToken, null, false); 

            ProjectStorageHolder updatedHolder = _serviceProvider.GetProjectHolder(projectComponentToken);
            ImportProjectParameters importProjectParameters = ImportProjectParameters.Create(sessionId,
                ProjectProvider.ImportDataType.Solution, updatedHolder.Project, null, null, importSolutionZipPath);
            // Unlike the Start variant, this calls CreateOrUpdateProject directly, passing true
            // and a null argument where StartCreateOrUpdateProject takes two false flags.
            return _serviceProvider.ProjectProvider.CreateOrUpdateProject(importProjectParameters, true, null, false, updatedHolder.Project.TenantId);
        }

    /// <summary>
    /// Dispatches on the runtime subtype of the parameters. Solution, project and admin-data
    /// imports each go to a different provider, and all three return a job Guid.
    /// </summary>
    public Guid StartMultiTenantImport(Guid sessionId, MultiTenantImportParameters parameters)
    {
      // The null check comes before the access check, so a null argument fails even for a session
      // that is not allowed to call this method.
      if (parameters == null)
        throw new ArgumentNullException("parameters");

      ComponentToken token = new ComponentToken(sessionId);
      _serviceProvider.CheckStatus(token, EApplicationType.InsightDesigner, EApplicationType.Admin);

      var parametersLocal = parameters;

      if (parametersLocal != null)
	  {
        // The type tests run in this order and the first match returns, so a subtype matching more
        // than one test is handled by the earliest.
        if (parametersLocal is MultiTenantSolutionImportParameters solutionImportParameters)
          return _serviceProvider.ProjectProvider.StartMultiTenantCreateOrUpdateProject(sessionId, solutionImportParameters, true, false);

        if (parametersLocal is MultiTenantProjectImportParameters projectImportParameters)
          return _serviceProvider.ImportExportProvider.StartMultiTenantProjectDataImport(sessionId, projectImportParameters);

        if (parametersLocal is MultiTenantAdminImportParameters adminImportParameters)
          return _serviceProvider.LoginService.AdminDbImportExportProvider.StartMultiTenantImportData(sessionId, adminImportParameters);
      }

      // Reached for any parameters type other than the three handled above.
      throw new ArgumentOutOfRangeException("parameters");
    }

    /// <summary>
    /// Returns the stored result for resultId. Access is checked with a token built only from the
    /// session.
    /// </summary>
    public MultiTenantImportResult GetMultiTenantImportResult(Guid sessionId, Guid resultId)
    {
      var componentToken = new ComponentToken(sessionId);
      _serviceProvider.CheckStatus(componentToken, EApplicationType.InsightDesigner, EApplicationType.Admin);
      return _serviceProvider.ImportExportProvider.GetMultiTenantImportResult(componentToken, resultId);
    }

    /// <summary>
    /// Reads the header data of a multi-tenant import file. An ExportFileVersionException is turned
    /// into a typed WCF fault so the client receives the version details as
    /// FaultException&lt;ExportFileVersionExceptionFault&gt;, with the exception message as the
    /// fault reason.
    /// </summary>
    public MultiTenantImportData GetMultiTenantImportData(Guid sessionId, string filePath)
    {
      try
      {
        var componentToken = new ComponentToken(sessionId);
        _serviceProvider.CheckStatus(componentToken, EApplicationType.InsightDesigner, EApplicationType.Admin);
        return _serviceProvider.ImportExportProvider.GetMultiTenantImportData(sessionId, filePath);
      }
      catch (ExportFileVersionException e)
      {
        throw new FaultException<ExportFileVersionExceptionFault>(new ExportFileVersionExceptionFault(e), new FaultReason(e.Message));
      }
    }

        /// <summary>
        /// With onlyMerged set, the result is a one-element list holding the merged license from
        /// GetLicense. Otherwise it is the full list GetLicenses returned for the user and tenant.
        /// </summary>
        public List<InsightLicense> GetLicenses(ComponentToken token,  bool onlyMerged = false, string tenantId = null)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);

            try
            {
                var result = new List<InsightLicense>();
                var user = GetUser(token.SessionId);
                List<InsightLicense> documents = _serviceProvider.LoginService.GetLicenses(user, tenantId);

                if (onlyMerged)
                {
                    var mergedLicense = _serviceProvider.LoginService.GetLicense(user, tenantId);
                    result.Add(mergedLicense);
                }
                else
                {
                    result = documents;
                }

                return result;
            }
            catch (IxbeDorDBException)
            {
                // Database errors are replaced by a generic connection error, and the
                // IxbeDorDBException details are not returned to the client.
                throw new InsightException("Connection failed. Contact the administrator.", InsightExceptionType.ConnectionError);
            }
        }

     
        /// <summary>
        /// Saves the license bytes for the current user and tenant, then notifies a cloud updater
        /// if one is registered. Without one, the save still completes and the result is returned.
        /// </summary>
        public InsightLicense SaveLicense(ComponentToken token, byte[] license, string tenantId = null)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);
            var result = _serviceProvider.LoginService.SaveLicense(_serviceProvider.GetCurrentUser(token, false), license, tenantId);
            if (GlobalServiceProvider.TryGetService<ICloudUpdater>(out var updater))
            {
               updater.UpdateLicense(token, tenantId);
            }
            return result;
        }

        /// <summary>
        /// Mirrors SaveLicense: the license is deleted first, and the optional cloud updater is
        /// told afterwards so it sees the new state.
        /// </summary>
        public void DeleteLicense(ComponentToken token, string license, string tenantId = null)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);
            _serviceProvider.LoginService.DeleteLicense(_serviceProvider.GetCurrentUser(token, false), license, tenantId);
            if (GlobalServiceProvider.TryGetService<ICloudUpdater>(out var updater))
            {
                updater.UpdateLicense(token, tenantId);
            }
        }

        /// <summary>
        /// A version mismatch is returned as a DbVersionExceptionFault value, not thrown. Failures
        /// of any other kind, including a failed access check, still propagate as exceptions.
        /// </summary>
        public DbVersionExceptionFault CheckDbVersion(ComponentToken token)
        {
            try
            {
                _serviceProvider.CheckStatus(token, EApplicationType.KTAServer, EApplicationType.ConfigurationManager,
                    EApplicationType.Admin, EApplicationType.DatabaseUpdater);
                return _serviceProvider.CheckDbVersion(token);
            }
            catch (DbVersionException ex)
            {
                return new DbVersionExceptionFault(ex);
            }
        }

        /// <summary>
        /// The access check uses a session-only token with the project dropped, while the result
        /// lookup still receives the caller's full token.
        /// </summary>
        public ProcessingResult GetOperationResult(ComponentToken token, Guid resultId)
        {
            ComponentToken projectsToken = new ComponentToken(token.SessionId);
            _serviceProvider.CheckStatus(projectsToken, EApplicationType.KTAServer, EApplicationType.Admin);
            return _serviceProvider.GetOperationResult(token, resultId);
        }

        /// <summary>
        /// Starts an update for the token and returns the Guid the service provider assigns to it.
        /// </summary>
        public Guid StartUpdate(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer, EApplicationType.Admin);

            return _serviceProvider.StartUpdate(token);
        }

        /// <summary>
        /// Runs the update synchronously, passing true as the last argument where the solution
        /// import methods pass false.
        /// </summary>
        public void Update(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer, EApplicationType.Admin);

            _serviceProvider.Update(token, null, true);
        }

        /// <summary>
        /// Prepares the connection in order: restore the connection string, resolve file-based
        /// connections, then attach the user's SAP SSO ticket. Only after these steps is the data
        /// access service requested, so it sees the final connection settings.
        /// </summary>
        private IDataAccessService GetDataAccessService(ComponentToken token, ConnectionInformation connection)
        {
            RestoreConnection(token, connection);

            ProcessFileConnection(token, connection);

            var user = GetUser(token.SessionId);
            var sapssoCertificate = user.UserProperties.SAPSSO2Ticket;
            // A non-empty SAPSSO2Ticket is carried as a certificate on a WSAutorization object
            // with null values for its two constructor arguments. An empty ticket leaves
            // AutorizationAdditionObject untouched.
            if (!String.IsNullOrEmpty(sapssoCertificate))
                connection.AutorizationAdditionObject = new IxbeDor.Insight.DBCore.DatabaseConnectionSettings.WSAutorization(null, null) { Certificate = sapssoCertificate };

            return _serviceProvider.GetDataAccessService(token, connection);
        }

        /// <summary>
        /// In multi-tenant mode, the password is taken from the tenant's stored DatabaseServer
        /// document and copied into the connection's parameters. In every mode, the connection
        /// string is then rebuilt through RestoreConnectionString.
        /// </summary>
        private void RestoreConnection(ComponentToken token, ConnectionInformation connection)
        {
            if (connection != null && _serviceProvider.LoginService.IsMultiTenantMode)
            {
                // A missing or empty DatabaseServerId skips the lookup, and the connection keeps
                // whatever password it already had.
                if (connection.DatabaseServerId.HasValue && connection.DatabaseServerId.Value != Guid.Empty)
                {
                    if (_serviceProvider.LoginService.TenantAdminProvider.TryLoadDocument(token, connection.DatabaseServerId.Value, string.Empty, new[] { "DatabaseServer" }, out DocumentBase document))
                    {
                        if (document is DatabaseServer databaseServer)
                        {
                            // The stored connection string is parsed into key/value pairs. Only
                            // the "Password" entry is copied, and the Dictionary indexer throws
                            // KeyNotFoundException if that key is absent.
                            Dictionary<string, string> dictionaryConnectionString = ConnectionManager.ParseConnectionString(databaseServer.Connection);
                            connection.ConnectionParameters["Password"] = dictionaryConnectionString["Password"];
                        }
                    }
                }
            }

            // The null-conditional call lets a null connection pass through without an exception
            // here.
            connection?.RestoreConnectionString();
        }

        private void ProcessFileConnection(ComponentToken token, ConnectionInformation connectionInfo)
        {
            // File-based connections are resolved against the project-files storage container
            // built from the token's file path settings.
            var fileStorageManager = new FileStorageManager(_serviceProvider.GetFilePathSettings(token), EStorageContainerType.ProjectFiles);

            fileStorageManager.ProcessFileConnection(connectionInfo, null, false, true);
        }

        public string TestConnection(ComponentToken token, ConnectionInformation connection)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer, EApplicationType.Admin);
            IDataAccessService accessService = GetDataAccessService(token, connection);

            // The "Debug" setting decides whether the test output includes the command used. It
            // defaults to false when no settings manager is registered or the setting is absent.
            bool showCommand = GlobalServiceProvider.GetService<ISettingsManager>()?.GetBoolSettings("Debug", false) ?? false;
            return accessService.TestConnection(connection, showCommand);
        }

        /// <summary>
        /// Performs no CheckStatus of its own, so the access check rests with whoever calls it.
        /// </summary>
        private long GetDatabaseSizeInternal(ComponentToken token, ConnectionInformation connection)
        {
            return GetDataAccessService(token, connection).GetDatabaseSize(connection);
        }

        public string[] GetSchemas(ComponentToken token, ConnectionInformation connection)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer, EApplicationType.Admin);
            return GetDataAccessService(token, connection).GetSchemas(connection);
        }

        public DataSourceTable GetTableFields(ComponentToken token, ConnectionInformation connection, string table, Guid id)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer, EApplicationType.Admin);

            return GetDataAccessService(token, connection).GetTable(connection, table);
        }

        /// <summary>
        /// Reads the possible values of a SAP BW variable. The arguments are validated before the
        /// access check, and the connection is opened directly without going through
        /// GetDataAccessService, so no tenant password restore, file processing or SSO ticket is
        /// applied.
        /// </summary>
        public List<SapObjectId> GetSapVariableValues(ComponentToken token, ConnectionInformation connection, SapVariable variable)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (connection.DatabaseType != EDatabaseType.SapBW)
            {
                throw new ArgumentException("connection.DatabaseType != EDatabaseType.SapBW");
            }

            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }

            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer, EApplicationType.Admin);
            connection.RestoreConnectionString();
            // The using block disposes the opened connection on every path, including the
            // unsupported-provider exception.
            using (IDbConnection dbConnection = ConnectionManager.GetDBConnection(connection))
            {
                dbConnection.Open();
                IMdxSchemaDiscoverer mdxSchemaDiscoverer;
                // The provider name selects the schema discoverer: "olap" expects an
                // AdomdConnection and "ws for olap" expects a SapBwConnectionWrapper. The casts
                // throw if the connection object is of another type.
                if (connection.ProviderName == "olap")
                {
                    mdxSchemaDiscoverer = new AdomdSchemaDiscoverer((AdomdConnection)dbConnection);
                }
                else if (connection.ProviderName == "ws for olap")
                {
                    mdxSchemaDiscoverer = new SapWebSchemaDiscoverer(((SapBwConnectionWrapper)dbConnection).GetMsXmlAnalysis());
                }
                else
                {
                    throw new ArgumentException(string.Format("SapVariables are note supported for provider {0}", connection.ProviderName));
                }

                SapVariablesReader reader = new SapVariablesReader(mdxSchemaDiscoverer);
                // ToList forces the values to be read while the connection is still open; a lazy
                // sequence would be enumerated only after disposal.
                return reader.GetValues(variable).ToList();
            }
        }

        public List<DataSourceTable> GetTableRecords(ComponentToken token, ConnectionInformation connectionInfo, string[] schemas, string tableMask, bool useView = true)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer, EApplicationType.Admin);

            return GetDataAccessService(token, connectionInfo).GetTableRecords(connectionInfo, schemas, tableMask, useView);
        }

        public GetTableNameResponce GetTableNames(ComponentToken token, ConnectionInformation connectionInfo, string[] schemas, string tableMask, bool useView = true)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer, EApplicationType.Admin);

            return GetDataAccessService(token, connectionInfo).GetTableNames(connectionInfo, schemas, tableMask, useView);
        }

        /// <summary>
        /// Starts a test run in the shared TestProvider and returns its id for the status and
        /// result methods below. limitRecords is cast to int, so in an unchecked context a value
        /// such as 3,000,000,000 wraps to a negative number.
        /// </summary>
        public Guid StartTest(ComponentToken token, DocumentBase document, List<ParameterContainer> parameters, bool isAdvancedTest, long limitRecords)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer);

            var repository = _serviceProvider.DocumentProvider.GetRepository(token);

            var accessInfo = DocumentHandler.GetAccessInfo(document.GetType());
            var settings = _serviceProvider.GetFilePathSettings(token);

            return TestProvider.Instance.StartTest(token, document, parameters, repository,
                isAdvancedTest, (int)limitRecords);
        }

        /// <summary>
        /// Test status, stopping and result retrieval are all keyed by testId in the same
        /// TestProvider.Instance, and each allows only KTAServer callers.
        /// </summary>
        public bool IsTestFinished(ComponentToken token, Guid testId)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer);

            return TestProvider.Instance.IsTestFinished(testId);
        }

        public void StopTest(ComponentToken token, Guid testId)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer);

            TestProvider.Instance.StopTest(testId);
        }

        public List<TestStage> GetSimpleTestResults(ComponentToken token, Guid testId)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer);

            return TestProvider.Instance.GetSimpleTestResults(testId);
        }

        /// <summary>
        /// Detailed results are returned as an untyped object, so callers must know the shape
        /// TestProvider produces.
        /// </summary>
        public object GetDetailedTestResults(ComponentToken token, Guid testId)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.KTAServer);

            return TestProvider.Instance.GetDetailedTestResults(testId);
        }

        #endregion
    }
}
