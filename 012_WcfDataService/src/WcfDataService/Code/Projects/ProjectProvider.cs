/*
 * Creates or updates a project from start to finish. It makes sure the meta, data and staging
 * databases exist, registers the project, upgrades the schemas and points the solution
 * configuration at the publish and staging connections. It then imports a solution bundle or
 * project data, publishes, rebuilds the search index and schedules execution plans.
 * CreateOrUpdateProject runs these steps in order on the calling thread.
 * StartCreateOrUpdateProject puts a ProjectImportResult in the session import cache and runs the
 * same path on a thread-pool worker, which reports progress and the final state through that
 * result. StartMultiTenantCreateOrUpdateProject starts one such worker per project and groups
 * their result ids under one multi-tenant cache entry. The solution configuration in the meta
 * database is shared state: several steps read and rewrite its data source entries, so each step
 * sees what earlier steps wrote.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataService.Code.ImportExport;
using IxbeDor.Insight.DataService.Code.InsightService;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage.Repository;
using log4net;

namespace WcfDataService.Code.Projects
{
    /// <summary>
    /// Holds no per-import state of its own. Every session, storage, import/export, publish and
    /// scheduler call goes through the WebServiceProvider passed to the constructor, so one
    /// instance can serve concurrent background imports.
    /// </summary>
    public class ProjectProvider
    {
        /// <summary>
        /// Solution always takes the bundle path, which requires an inner project zip. Project
        /// imports data directly, unless the import source also contains an inner zip; in that case
        /// it is handled as a solution as well.
        /// </summary>
        public enum ImportDataType
        {
            Project,
            Solution
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ProjectProvider));

        private readonly WebServiceProvider _serviceProvider;

        public ProjectProvider(WebServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Decides separately for each database whether to create it. Meta is created unless it can
        /// be opened and already reports EDBType.ProjectDB. Data is skipped when no connection is
        /// given, or when it can be opened and reports EDBType.DataDB. Staging gets no existence or
        /// type check; it is created empty whenever its type is one of the two SQL Server 2016
        /// types. Example: a reachable meta database that reports DataDB keeps isMetaDb true and is
        /// run through the script anyway.
        /// </summary>
        private static void CreateNewDb(Action<string> updateProgress, ConnectionInformation metaConnectionInfo,
            ConnectionInformation dataConnectionInfo = null, ConnectionInformation stagingConnectionInfo = null)
        {
            bool isMetaDb = true, isDataDb = true;
            // The && ensures GetCurrentDBType is only asked about a connection that could actually
            // be opened.
            if (IsDataBaseExist(metaConnectionInfo) && DBVersion.GetCurrentDBType(metaConnectionInfo) == EDBType.ProjectDB)
                isMetaDb = false;
            if (dataConnectionInfo == null)
                isDataDb = false;
            else if (IsDataBaseExist(dataConnectionInfo)
                     && DBVersion.GetCurrentDBType(dataConnectionInfo) == EDBType.DataDB)
                isDataDb = false;

            if (isMetaDb)
            {
                var databaseName = metaConnectionInfo.DatabaseName;
                var message = $"Create Meta database: {databaseName}";
                _logger.Info(message);
                updateProgress.Invoke(message);
                // Existence is probed again here, so the flag passed is true only when the
                // connection still cannot be opened. The last argument is true for the meta
                // database and false for the data database below.
                ConnectionManager.CreateDBFromScript(metaConnectionInfo, databaseName, !IsDataBaseExist(metaConnectionInfo), true);
            }

            if (isDataDb)
            {
                var databaseName = dataConnectionInfo.DatabaseName;
                var message =
                    $"Create Data database: {databaseName}";
                _logger.Info(message);
                updateProgress.Invoke(message);
                ConnectionManager.CreateDBFromScript(dataConnectionInfo, databaseName, !IsDataBaseExist(dataConnectionInfo), false);
            }

            // Other staging database types are left alone here, although their connection is still
            // stored later by SetStagingConnectionString.
            if (stagingConnectionInfo != null && (stagingConnectionInfo.DatabaseType == EDatabaseType.SqlServer2016AzureDB
                                                  || stagingConnectionInfo.DatabaseType == EDatabaseType.SqlServer2016DB))
            {
                var databaseName = stagingConnectionInfo.DatabaseName;
                var message =
                    $"Create Staging database: {databaseName}";
                _logger.Info(message);
                updateProgress.Invoke(message);
                ConnectionManager.CreateEmptyDatabase(stagingConnectionInfo, databaseName);
            }
        }

        /// <summary>
        /// Returns true only if the connection both opens and closes without an exception. Any
        /// failure gives false, including an unknown server, a missing database or rejected
        /// credentials, so callers cannot tell these cases apart.
        /// </summary>
        private static bool IsDataBaseExist(ConnectionInformation connectionInfo)
        {
            IDbConnection connection = ConnectionManager.GetDBConnection(connectionInfo);
            try
            {
                connection.Open();
                connection.Close();
                return true;
            }
            catch
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Returns the updater's result. CreateOrUpdateProject ORs it into updatedMetaDB, which
        /// decides whether the work storage cache must be cleared before documents are loaded.
        /// </summary>
        private bool UpdateMetaDb(ConnectionInformation metaConnectionInfo, Guid projectId, User user, string tenantId)
        {
            _logger.Info($"Update Meta database: {metaConnectionInfo.DatabaseName}");
            return DBVersionUpdater.SimpleUpdateRepositoryBase(projectId, metaConnectionInfo, new UpdaterContext(user, _serviceProvider.LoginService.GetStorage(user, tenantId)));
        }

        /// <summary>
        /// Also hands the project's loaded work storage to the updater context, so the data
        /// database upgrade can use the project's documents. The updater's return value is not
        /// used.
        /// </summary>
        private void UpdateDataDb(IDocumentStorage storage, ConnectionInformation dataConnectionInfo, Guid projectId, User user, string tenantId)
        {
            _logger.Info($"Update Data database: {dataConnectionInfo.DatabaseName}");
            DBVersionUpdater.SimpleUpdateDeployBase(projectId, dataConnectionInfo,
                new UpdaterContext(user, _serviceProvider.LoginService.GetStorage(user, tenantId), storage));
        }

        /// <summary>
        /// Works through the document model, unlike the static overload that edits raw XML. It
        /// registers a DBNameGenerator for this storage as a global service before loading the
        /// configuration. If the configuration has no usable data source (null reference, empty id
        /// or unresolved document), a new "DataDB" source with a fresh id is attached. In every
        /// case the source's connection is then replaced by dataInfo. The data source is saved
        /// before the configuration that refers to it.
        /// </summary>
        private static void SetPublishConfiguration(IDocumentStorage storage, ConnectionInformation dataInfo)
        {
            _logger.Debug("Set Publish Configuration");
            GlobalServiceProvider.RegisterService(new DBNameGenerator(storage));
            
            var settings = storage.LoadOrCreateDocument<SolutionConfiguration>();
            if (settings.DataSource == null || settings.DataSource.Id == Guid.Empty || (settings.DataSource.Document == null))
            { 
                settings.DataSource = new DocumentReference<DataSource>(new DataSource("DataDB", dataInfo) {Id = Guid.NewGuid()});
            }
            
            ((DataSource)settings.DataSource.Document).Connection = dataInfo;
            storage.SaveDocument(settings.DataSource.Document, new AdministratorUser());
            storage.SaveDocument(settings, new AdministratorUser());
        }

        /// <summary>
        /// Edits the raw XML containers in the meta database through a fresh DBRepository, before
        /// the project holder or its cached documents are loaded. It returns without changes when
        /// there is no SolutionConfigDocument container or no parseable dataSource Id. Otherwise it
        /// finds the Connection element of the referenced DataSource, sets three of its attributes
        /// from dataConnectionInfo and saves the container as an administrator.
        /// </summary>
        public static void SetPublishConfiguration(ConnectionInformation metaConnectionInfo, ConnectionInformation dataConnectionInfo)
        {
            var storage = new DBRepository(metaConnectionInfo);
            var solutionConfigContaner = storage.GetContainers("SolutionConfigDocument").FirstOrDefault();
            if (solutionConfigContaner == null)
                return;

            XDocument xDocConfig = CreateXmlDocument(solutionConfigContaner);
            var dataSourceId = Guid.Empty;
            if (xDocConfig.Root != null)
            {
                var dataSourceElement = xDocConfig.Root.Element("dataSource");
                if (dataSourceElement != null)
                    Guid.TryParse(dataSourceElement.Attribute("Id").Value, out dataSourceId);
            }

            if (dataSourceId != Guid.Empty)
            {
                var dataSourceContaner = storage.GetContainerById(dataSourceId, string.Empty, "DataSource");

                XDocument xDocDataSource = CreateXmlDocument(dataSourceContaner);

                if (xDocDataSource.Root != null)
                {
                    // Two layouts are accepted: a Connection directly under the root, or one
                    // nested as Connections/ConnectionContainer/Connection. Only the first
                    // ConnectionContainer is checked.
                    var connectionElement = xDocDataSource.Root.Element("Connection");
                    if (connectionElement == null)
                    {
                        var connectionsElement = xDocDataSource.Root.Element("Connections");
                        if (connectionsElement != null)
                        {
                            var connectionContainerElement = connectionsElement.Element("ConnectionContainer");
                            if (connectionContainerElement != null)
                                connectionElement = connectionContainerElement.Element("Connection");
                        }
                    }

                    if (connectionElement != null)
                    {
                        connectionElement.SetAttributeValue("DatabaseName", dataConnectionInfo.DatabaseTypeName);
                        connectionElement.SetAttributeValue("ProviderName", dataConnectionInfo.ProviderName);
                        connectionElement.SetAttributeValue("ConnectionString", dataConnectionInfo.CryptedConnectionString);

                        // XDocument.ToString leaves out the XML declaration, and UTF8.GetBytes
                        // adds no byte order mark, so the rewritten container is stored without
                        // one.
                        dataSourceContaner.Data = Encoding.UTF8.GetBytes(xDocDataSource.ToString());
                        storage.Save(dataSourceContaner, new AdministratorUser());
                    }
                }
            }
        }

        /// <summary>
        /// Encoding.UTF8.GetString keeps a leading byte order mark as the character U+FEFF, which
        /// XDocument.Parse would reject. When that character is present it is cut off, and the rest
        /// is read through an XmlTextReader with DTD processing prohibited and no resolver.
        /// Otherwise the text is parsed directly.
        /// </summary>
        private static XDocument CreateXmlDocument(DocumentContainer solutionConfigContaner)
        {
            var settings = Encoding.UTF8.GetString(solutionConfigContaner.Data);
            if (settings[0] == 65279) //65279 BOM (Byte Order Mark)
                return XDocument.Load(new XmlTextReader(new StringReader(settings.Substring(1))) {XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit});
            return XDocument.Parse(settings);
        }

        /// <summary>
        /// Assumes the solution configuration already has a resolvable DataSource document.
        /// CreateOrUpdateProject calls it when no data connection was supplied, and again after an
        /// import that may have replaced the configuration.
        /// </summary>
        public static ConnectionInformation GetPublishConnectionInformation(IDocumentStorage storage)
        {
            var solutionConfig = storage.LoadOrCreateDocument<SolutionConfiguration>();
            return ((DataSource)solutionConfig.DataSource.Document).Connection;
        }

        /// <summary>
        /// The staging connection is found through ParsingManager.StagingConnectionGuid. If that
        /// guid is empty, a new "Staging DB" data source is saved and its id written into the
        /// configuration. Otherwise the existing source with that id gets the new connection. If
        /// none is found, a warning is logged and a source is created under the same id, so the
        /// stored reference resolves again. Only the data source is saved in that branch, because
        /// the guid does not change.
        /// </summary>
        private static void SetStagingConnectionString(IDocumentStorage storage, ConnectionInformation stagingСonnection)
        {
            var tempStorage = storage;
            GlobalServiceProvider.RegisterService(new DBNameGenerator(tempStorage));
            var settings = tempStorage.LoadOrCreateDocument<SolutionConfiguration>();
            if (settings.Configuration.ParsingManager.StagingConnectionGuid == Guid.Empty)
            {
                var dataSource = new DataSource("Staging DB", stagingСonnection) {Id = Guid.NewGuid()};
                tempStorage.SaveDocument(dataSource, new AdministratorUser());
                settings.Configuration.ParsingManager.StagingConnectionGuid = dataSource.Id;
                tempStorage.SaveDocument(settings, new AdministratorUser());
            }
            else
            {
                var dataSource = tempStorage.GetAllDocuments<DataSource>().Where(c => c.Id == settings.Configuration.ParsingManager.StagingConnectionGuid)
                                            .FirstOrDefault();
                if (dataSource != null)
                    dataSource.Connection = stagingСonnection;
                else
                {
                    _logger.Warn("Staging data source not found.");
                    dataSource = new DataSource("Staging DB", stagingСonnection) {Id = settings.Configuration.ParsingManager.StagingConnectionGuid};
                }
                tempStorage.SaveDocument(dataSource, new AdministratorUser());
            }
        }

        /// <summary>
        /// Saves the project definition through the login service under the given tenant.
        /// </summary>
        private void SaveProject(Guid sessionId, ProjectDefinition project, string tenantId)
        {
            _logger.Debug("Save project");
            _serviceProvider.LoginService.SaveObject(sessionId, project, tenantId);
        }

        /// <summary>
        /// Expects up to two XML files and classifies only the first one by its root element. If it
        /// is a wizard file, the second file is the admin configuration. Otherwise the first is the
        /// admin configuration and the second is treated as the wizard file. Example: [admin.xml,
        /// wizard.xml] gives adminConfigPath = admin.xml and wizardFilePath = wizard.xml. Files
        /// past the second are ignored. Admin data is imported before the nested project zip, and
        /// IsImportedAdmin is set even when no admin file was present.
        /// </summary>
        private void ImportSolution(Guid sessionId, ProjectDefinition project, IImportSource solutionSource,
            string[] xmlFiles, string projectZip, IDocumentStorage storage, ProjectImportResult result, bool needUpdateProgress,
            string tenantId = null, bool importData = true, bool overwrite = true)
        {
            string wizardFilePath = null;
            string adminConfigPath = null;
            if (xmlFiles.Length > 0)
            {
                if (IsWizardFile(xmlFiles[0]))
                {
                    wizardFilePath = xmlFiles[0];
                    if (xmlFiles.Length > 1)
                        adminConfigPath = xmlFiles[1];
                }
                else
                {
                    adminConfigPath = xmlFiles[0];
                    if (xmlFiles.Length > 1)
                        wizardFilePath = xmlFiles[1];
                }
            }

            if (wizardFilePath != null)
                SetWizardOptions(wizardFilePath, result);

            if (adminConfigPath != null)
            {
                // FileMode.Open requires the file to exist. The whole file is read into one
                // buffer, and ImportAdminData is called with true for its third argument.
                using (var stream = new FileStream(adminConfigPath, FileMode.Open))
                {
                    var bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    _serviceProvider.LoginService.AdminDbImportExportProvider.ImportAdminData(sessionId, bytes,
                        true, project, tenantId);
                }
            }

            // The project zip is opened as its own import source, nested inside the solution
            // source, and is disposed when the project data import returns.
            using (var projectSource = _serviceProvider.ImportExportProvider.GetImportSource(projectZip, solutionSource))
            {
                ImportProjectData(sessionId, project, projectSource, storage, result, needUpdateProgress,importData, overwrite);
            }
            result.IsImportedAdmin = true;
        }

        /// <summary>
        /// Reads forward past the declaration, comments and whitespace to the first element node
        /// and compares its name. A file with no element ends the loop with an empty Name and
        /// counts as not a wizard file.
        /// </summary>
        private static bool IsWizardFile(string wizardFile)
        {
            using (var reader = XmlReader.Create(wizardFile))
            {
                while (reader.Read() && reader.NodeType != XmlNodeType.Element)
                {
                }
                return reader.Name == "setupConfiguration";
            }
        }

        /// <summary>
        /// First() requires at least one "documents" element under the root. Options are stored
        /// only when that element has child elements. Both the original XML and its JSON-like
        /// rendering from CreateNode are kept on the result.
        /// </summary>
        private static void SetWizardOptions(string wizardFile, ProjectImportResult result)
        {
            var wizardDoc = XDocument.Load(wizardFile);
            if (wizardDoc.Root != null && wizardDoc.Root.Descendants("documents").First().HasElements)
            {
                var sb = new StringBuilder();
                CreateNode(wizardDoc.Root, sb);
                result.WizardOptionsXML = wizardDoc.ToString();
                result.WizardOptions = sb.ToString();
            }
        }

        /// <summary>
        /// Renders an element recursively as JSON-like text: an object with elementName, one
        /// property per attribute, then either a "childs" array of child objects or a "value"
        /// property for a leaf. Example: &lt;a x="1"&gt;&lt;b&gt;t&lt;/b&gt;&lt;/a&gt; becomes
        /// {"elementName":"a","x":"1","childs":[{"elementName":"b","value":"t"}]}, with line breaks
        /// in between. Attribute names are written without escaping.
        /// </summary>
        private static void CreateNode(XElement root, StringBuilder sb)
        {
            sb.AppendLine("{");
            sb.AppendFormat("\"elementName\":{0}", PrepareStr(root.Name.ToString()));
            sb.AppendLine();
            foreach (var attribute in root.Attributes())
            {
                sb.AppendFormat(",\"{0}\":{1}", attribute.Name, PrepareStr(attribute.Value));
                sb.AppendLine();
            }

            if (root.Elements().Any())
            {
                sb.Append(",\"childs\":[");
                foreach (var element in root.Elements())
                {
                    sb.AppendLine();
                    CreateNode(element, sb);
                    sb.Append(",");
                }

                // The Any() check guarantees the loop ran at least once, so the last character is
                // always the comma written after the final child.
                sb.Remove(sb.Length - 1, 1);
                sb.AppendLine("]");
            }
            else
            {
                sb.AppendFormat(",\"{0}\":{1}", "value", PrepareStr(root.Value));
            }

            sb.AppendLine("}");
        }

        /// <summary>
        /// Wraps the text in double quotes and escapes only double quotes and line feeds. Example:
        /// say "hi" becomes "say \"hi\"". The return type is object so the value fits
        /// AppendFormat's arguments.
        /// </summary>
        private static object PrepareStr(string value)
        {
            return "\"" + value.Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
        }

        /// <summary>
        /// Packs the two flags into ImportProjectOptions and delegates to the import/export
        /// provider, using a token scoped to this session and project id.
        /// </summary>
        private void ImportProjectData(Guid sessionId, ProjectDefinition project, IImportSource importSource,
            IDocumentStorage storage, ProjectImportResult result, bool needUpdateProgress,
            bool importData = true, bool overwrite = true)
        {
            var options = new ImportProjectOptions
            {
                ImportData = importData,
                Overwrite = overwrite
            };

            _serviceProvider.ImportExportProvider.ImportProjectData(new ComponentToken(sessionId, project.ProjectId),
                options, storage, result, importSource, needUpdateProgress);
        }

        /// <summary>
        /// The result is added to the session's import cache before the work is queued. This lets
        /// the caller poll with the returned id right away, even before the worker starts. The
        /// queued call passes true for progress reporting.
        /// </summary>
        public Guid StartCreateOrUpdateProject(ImportProjectParameters parameters,
            bool needUpdate = true, bool needUpdateProgress = false, string tenantId = null,
            EStorageContainerType container = EStorageContainerType.AbsoluteActual)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            ProjectImportResult result = ProjectImportResult.Create(parameters.SessionToken, parameters.Project);
            GetImportCache(parameters.SessionId).Add(result.Id, result);
            ThreadPool.QueueUserWorkItem(a =>
                DoCreateOrUpdateProject(parameters, needUpdate, result, true, tenantId, container));
            return result.Id;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It catches every exception, logs it and records it on the
        /// result as a completed, failed step with the exception message. This gives pollers a
        /// final state and keeps the exception from going unhandled on a pool thread.
        /// </summary>
        private void DoCreateOrUpdateProject(ImportProjectParameters parameters, bool needUpdate = true, ProjectImportResult result = null, 
            bool needUpdateProgress = false, string tenantId = null, EStorageContainerType container = EStorageContainerType.AbsoluteActual)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            try
            {
                CreateOrUpdateProject(parameters, needUpdate, result, true, tenantId, container);
                // A value of -1 with isCompleted set marks the end. The current ProgressMaximum is
                // passed back, or 0 when result is null.
                UpdateProgress(result, "Complete", -1, needUpdateProgress, result?.ProgressMaximum ?? 0, true);
            }
            catch (Exception ex)
            {
                _logger.Error("Could not create project.", ex);
                UpdateProgress(result, "Could not create project.", -1, needUpdateProgress, result?.ProgressMaximum ?? 0, true, true,
                    ex.Message);
            }
        }

        /// <summary>
        /// Запускает создание нескольких проектов в многопользовательском режиме
        /// </summary>
        /// <param name="sessionId">ID сессии</param>
        /// <param name="parameters">Параметры импорта проектов</param>
        /// <param name="needUpdate">Нужно ли обновлять бд</param>
        /// <param name="needUpdateProgress">Нужно ли обновлять прогресс</param>
        public Guid StartMultiTenantCreateOrUpdateProject(Guid sessionId, MultiTenantSolutionImportParameters parameters,
            bool needUpdate = true, bool needUpdateProgress = false)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // Loads each project's definition and builds Solution-type import parameters from it,
            // with two null arguments and the shared ImportDataPath. The tenant id is the
            // definition's TenantId combined with the item's TenantId through Or. ToList runs the
            // pipeline, so every definition is loaded before any project is cleared or started.
            var originalParameters = parameters.Projects.Select(item => new
                {
                    item, 
                    token = new ComponentToken(sessionId, item.ProjectId)
                })
                .Select(a => new
                {
                    a, 
                    projectDefinition = _serviceProvider.GetProjectDefinition(sessionId, a.item.ProjectId)
                })
                .Select(a => new
                {
                    a,
                    projectParameters = ImportProjectParameters.Create(
                        sessionId,
                        ImportDataType.Solution,
                        a.projectDefinition,
                        null,
                        null,
                        parameters.ImportDataPath
                    )
                })
                .Select(a => new
                {
                    a.projectParameters,
                    tenantId = a.a.projectDefinition.TenantId.Or(a.a.a.item.TenantId)
                })
                .ToList();

            // предусмотрительно очищаем перед стартом, чтобы "эти" проекты не отдавались в промежутке между запусками
            foreach (var item in originalParameters)
                _serviceProvider.Update(item.projectParameters.ProjectToken, null, false);
            
            // Each StartCreateOrUpdateProject call queues its own pool work item, so the projects
            // import concurrently, each unpacking into the
            // MultiTenantSolutionImportUnpackDirectory container. ToList queues them all before
            // the combined state is built.
            var resultStates = originalParameters
                .Select(item => new
                {
                    item,
                    projectParameters = item.projectParameters
                })
                .Select(a => new
                {
                    a,
                    importResultId = StartCreateOrUpdateProject(
                        a.projectParameters,
                        needUpdate,
                        needUpdateProgress,
                        a.item.tenantId,
                        EStorageContainerType.MultiTenantSolutionImportUnpackDirectory)
                })
                .Select(a => new ImportResultState(a.importResultId, a.a.item.tenantId, a.a.projectParameters.ProjectToken))
                .ToList();
            
            // The combined state is cached only after every worker has been queued, so some
            // workers may already be running or finished when the caller receives this id.
            var operationState = new MultiTenantImportResultState(
                new ComponentToken(sessionId), resultStates, MultiTenantImportStateType.Solution);
            
            var cache = GetMultiTenantImportCache();
            cache.Add(operationState.Id, operationState);
            
            return operationState.Id;
        }

        /// <summary>
        /// Forwards to the service provider with null for the argument that comes before the
        /// messages.
        /// </summary>
        private void UpdateProgress(ProjectImportResult result, string title, int value, bool needUpdateProgress,
            int maximum = 0, bool isCompleted = false, bool isFailed = false, params string[]  messages)
        {
            _serviceProvider.UpdateProgress(result, title, value, needUpdateProgress, maximum, isCompleted, isFailed, null, messages);
        }

        private void UpdateProgress(ProjectImportResult result)
        {
            _serviceProvider.UpdateProgress(result);
        }

        /// <summary>
        /// Reports an intermediate step: value -1 and not completed, so the step title changes
        /// without ending the operation.
        /// </summary>
        private void UpdateProgress(Guid sessionId, ProjectImportResult importResult, bool needUpdateProgress, string message)
        {
            UpdateProgress(importResult, message, -1, needUpdateProgress);
        }

        /// <summary>
        /// The cache is keyed by a token built from the session id alone, so every import in one
        /// session shares it.
        /// </summary>
        private ICache<ProjectImportResult> GetImportCache(Guid sessionId)
        {
            return _serviceProvider.GetImportCache(new ComponentToken(sessionId), false);
        }
        
        private ICache<MultiTenantImportResultState> GetMultiTenantImportCache()
        {
            return _serviceProvider.GetMultiTenantImportCache();
        }

        /// <summary>
        /// Runs the full sequence on the calling thread and returns the result it filled in.
        /// Validation failures (tenant rights, duplicate name, missing password, missing project
        /// zip) throw before the step they guard. Passing needUpdate false skips database creation
        /// and schema upgrades but keeps every other step. The step order matters: the raw XML
        /// rewrite runs before the meta upgrade, the document-level configuration after the storage
        /// is loaded, and staging after the import.
        /// </summary>
        public ProjectImportResult CreateOrUpdateProject(ImportProjectParameters parameters,
            bool needUpdate = true, ProjectImportResult result = null, 
            bool needUpdateProgress = false, string tenantId = null, EStorageContainerType containerType = EStorageContainerType.AbsoluteActual,
            bool runPublishAfterImport = true)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // In multi-tenant mode, only a user whose ID equals the fixed identifier, or any user
            // whose tenant has CanCreateProject set, may continue.
            if (_serviceProvider.LoginService.IsMultiTenantMode)
            {
                var currentUser = _serviceProvider.GetCurrentUser(parameters.SessionId, false);
                var tenant = _serviceProvider.LoginService.GetTenantDocument(currentUser.TenantId);
                if (currentUser.ID != "{0707A12A-F458-4d9a-B006-2DF90707A12A}" && !(tenant.CanCreateProject))
                    throw new Exception("Only tenants’ administrator can create project");
            }
            ProjectDefinition project = parameters.Project;
            ConnectionInformation dataConnectionInfo = parameters.DataConnection;
            ConnectionInformation stagingConnectionInfo = parameters.StagingConnection;

            // A different Id with the same Name is rejected, but the same Id is accepted. Example:
            // re-importing project P updates P, while a new project also named "P" throws.
            if (
                _serviceProvider.LoginService.GetAllObjects<ProjectDefinition>(parameters.SessionId, true, tenantId)
                                .Any(p => p.Name == project.Name && p.Id != project.Id))
                throw new InvalidOperationException("Project with same name already exist.");

            _logger.Info($"Begin create project with name {project.Name}");

            // When called directly with no result, a fresh one is created from the project token.
            result = result ?? ProjectImportResult.Create(parameters.ProjectToken, parameters.Project);

            project.MetaConnection.RestoreConnectionString();
            dataConnectionInfo?.RestoreConnectionString();
            stagingConnectionInfo?.RestoreConnectionString();

            // Passwords are checked after RestoreConnectionString, so the decoded connection
            // string is what gets inspected. A null staging connection passes the check.
            CheckConnectionPassword(project.MetaConnection, "Meta");
            if(dataConnectionInfo != null) CheckConnectionPassword(dataConnectionInfo, "Data");
            CheckConnectionPassword(stagingConnectionInfo, "Staging");

            _logger.Debug($"Meta connection ={project.MetaConnection} Import type={parameters.ImportType} tenantId={tenantId}");

            bool updatedMetaDB = false;

            // Progress messages from database creation reach the result through this callback.
            if (needUpdate)
                CreateNewDb(message =>
                    { UpdateProgress(parameters.SessionId, result, needUpdateProgress, message); }, project.MetaConnection,
                    dataConnectionInfo, stagingConnectionInfo);
            // The project is saved to tenant storage and placed in the session's project list
            // before any schema work, so the holder fetched below can resolve it.
            AddProjectIfNeed(parameters.SessionId, project, tenantId);

            // This raw rewrite runs before UpdateMetaDb and before any documents are cached, so
            // the later load sees the new connection.
            if (dataConnectionInfo != null)
                SetPublishConfiguration(project.MetaConnection, dataConnectionInfo);

            User user = _serviceProvider.GetCurrentUser(parameters.SessionToken);
            if (needUpdate)
            {
                UpdateProgress(parameters.SessionId, result, needUpdateProgress, "Update meta database.");
                // |= records whether the meta upgrade reported a change. If it did, the storage
                // cache is cleared below so documents cached before the upgrade are not reused.
                updatedMetaDB |= UpdateMetaDb(project.MetaConnection, project.ProjectId, user, tenantId);
            }

            var holder = _serviceProvider.GetProjectHolder(parameters.ProjectToken);
            // When no data connection was supplied, the one already in the solution configuration
            // is used, and its password is checked like a supplied one.
            if (dataConnectionInfo == null)
            {
                dataConnectionInfo = GetPublishConnectionInformation(holder.Work);
                dataConnectionInfo.RestoreConnectionString();
                CheckConnectionPassword(dataConnectionInfo, "Data");
            }

            holder.ClearVersions();
            var storage = holder.Work;
            if (updatedMetaDB)
                storage.ClearCache();
            storage.LoadAllDocumentIntoCache(false);
            // The value is read and discarded; only the getter's side effect is needed at this
            // point.
            var _ = holder.LocalizationTables;

            if (needUpdate)
            {
                UpdateProgress(parameters.SessionId, result, needUpdateProgress, "Update data database.");
                UpdateDataDb(storage, dataConnectionInfo, project.ProjectId, user, tenantId);
            }

            // Runs again through documents on the loaded storage, creating a data source if the
            // configuration had none and saving the final connection.
            SetPublishConfiguration(storage, dataConnectionInfo);

            if (parameters.ImportDataPath != null)
            {
                _logger.Debug($"Data path is {parameters.ImportDataPath}");
                var fileStorageManager = new FileStorageManager(_serviceProvider.GetFilePathSettings(parameters.SessionToken), containerType);
                using (IImportSource importSource = _serviceProvider.ImportExportProvider.GetImportSource(project, parameters.ImportDataPath, fileStorageManager))
                {
                    var xmls = importSource.GetFiles("*.xml").Select(fi => fi.FullName).ToArray();
                    // Picks the first zip whose name differs from the import package's own file
                    // name, so the outer archive is never mistaken for the project. Example:
                    // ImportDataPath ending in bundle.zip with files bundle.zip and project.zip
                    // selects project.zip.
                    var projectZip = importSource.GetFiles("*.zip").FirstOrDefault(f => f.Name != Path.GetFileName(parameters.ImportDataPath));

                    if (parameters.ImportType == ImportDataType.Solution || projectZip != null)
                    {
                        if (projectZip == null)
                            throw new InvalidOperationException("The bundle must contain project import.");
                        UpdateProgress(parameters.SessionId, result, needUpdateProgress, "Import solution.");
                        ImportSolution(parameters.SessionId, project, importSource, xmls, projectZip.Name, storage,
                            result, needUpdateProgress, tenantId, parameters.ImportData, parameters.Overwrite);
                    }
                    else
                    {
                        UpdateProgress(parameters.SessionId, result, needUpdateProgress, "Import project data.");
                        ImportProjectData(parameters.SessionId, project, importSource, storage, result, needUpdateProgress,
                            parameters.ImportData, parameters.Overwrite);
                    }
                }

                // The import may have replaced the solution configuration, so the publish
                // connection is read back from storage before Publish uses it.
                dataConnectionInfo = GetPublishConnectionInformation(storage);
            }

            // Runs after the import, so the staging data source written here is the one that stays
            // in the stored configuration.
            if (stagingConnectionInfo != null)
                SetStagingConnectionString(storage, stagingConnectionInfo);

            if (runPublishAfterImport)
            {
                _logger.Debug("Publish");
                UpdateProgress(parameters.SessionId, result, needUpdateProgress, "Publish");
                _serviceProvider.PublishProvider.Publish(parameters.ProjectToken, holder, dataConnectionInfo, false, storage);
            }
            else
            {
                _logger.Info("Publish is disabled");
            }
            
            UpdateProgress(parameters.SessionId, result, needUpdateProgress, "Fill documents indexes.");
            // Indexing runs after publish over the same storage.
            FillIndex(parameters.SessionId, project, storage);

            _serviceProvider.DocumentProvider.GetRepository(parameters.ProjectToken).ClearCache();

            // Plans the import put on the result take priority. Otherwise every scheduled
            // ExecutionPlan whose schedule type is not Off is collected from storage.
            var planList = result.Plans
                           ?? storage
                              .GetAllDocuments<ExecutionPlan>()
                              .Where(plan => plan.Scheduled && plan.Scheduling.SheduleType != SchedulingType.Off)
                              .ToList();
            if (planList != null && planList.Count > 0)
            {
                // A scheduling failure is logged and added to the result messages but does not
                // fail the project creation, which has already published by this point.
                try
                {
                    UpdateProgress(parameters.SessionId, result, needUpdateProgress, "Schedule execution plans.");
                    _serviceProvider.SchedulerProvider.ScheduleExecutionPlan(parameters.ProjectToken,
                        new List<IIdentifiable>(planList), true, true);
                }
                catch (Exception ex)
                {
                    _logger.Error("Could not schedule plans.", ex);
                    result.Messages.Add("Could not schedule plans.");
                }
            }

            _logger.Info($"End create project with name {project.Name}");
            return result;
        }

        /// <summary>
        /// Null connections pass. Otherwise a non-empty Password entry is required unless
        /// UseWindowsAuthentification parses to true. Example: UseWindowsAuthentification=True with
        /// no password passes, while a value of yes fails, because bool.TryParse rejects it.
        /// </summary>
        private static void CheckConnectionPassword(ConnectionInformation connectionInfo, string dataBaseName)
        {
            if (connectionInfo != null)
            {
                connectionInfo.RestoreConnectionString();
                var connectionParameters = DBManager.ParseConnectionString(connectionInfo);

                var passwordKey = "Password";
                var windowsAuth = "UseWindowsAuthentification";
                if (!connectionParameters.ContainsKey(passwordKey) || string.IsNullOrEmpty(connectionParameters[passwordKey]))
                {
                    if (!(connectionParameters.ContainsKey(windowsAuth) && bool.TryParse(connectionParameters[windowsAuth], out var windowsAuthVal) && windowsAuthVal))
                        throw new InvalidOperationException($"Password is not specified for {dataBaseName} connection");
                }
            }
        }

        

        /// <summary>
        /// Always saves the definition to the user's tenant storage. It then swaps the entry with
        /// the same Id in the session's project list for this instance, or appends it if none
        /// exists.
        /// </summary>
        private void AddProjectIfNeed(Guid sessionId, ProjectDefinition project, String tenantId)
        {
            var session = _serviceProvider.GetSession(sessionId);
            _serviceProvider.LoginService.GetStorage(session.User, tenantId).SaveDocument(project, session.User);

            var projects = _serviceProvider.GetProjectsForUser(sessionId);
            var toOld = projects.FirstOrDefault(p => p.Id == project.Id);
            if (toOld != null)
                projects.Remove(toOld);
            projects.Add(project);
        }

        /// <summary>
        /// Rebuilds the search index for one project. Existing entries for the project and tenant
        /// are deleted first. Each stored document is then loaded without its child documents,
        /// converted to index objects by its document builder, and all entries are saved in one
        /// call at the end. A document that fails to load or index is logged and skipped, so one
        /// bad document does not stop the rebuild.
        /// </summary>
        public void FillIndex(Guid sessionId, ProjectDefinition project, IDocumentStorage storage)
        {
            var descriptors = storage.GetDocuments();
            var loginService = _serviceProvider.LoginService;
            loginService.DeleteFromIndex(sessionId, project.ProjectId, project.TenantId);
            var indexObjects = new List<IndexObject>();
            var context = new StorageContext(storage) { LoadChildDocument = false };
            foreach (var desc in descriptors)
            {
                try
                {
                    IIdentifiable doc;
                    // The storage is cast to DirectDocumentStorage to reach TryLoadDocumentInner
                    // with the context that turns off child loading.
                    if ((storage as DirectDocumentStorage).TryLoadDocumentInner(desc.Id, desc.Name, out doc, context))
                    {
                        if (doc != null)
                            indexObjects.AddRange(DocumentHandler.GetDocumentBuilder(doc).GetIndex((DocumentBase)doc, project.ProjectId, project.Name));
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn($"Load '{desc.Name}'({desc.Id}) document failed", ex);
                }
            }

            loginService.SaveIndexForDocument(sessionId, indexObjects, project.TenantId);
        }
    }
}
