/*
 * Serves service-side operations for a session and project: testing database connections, starting
 * data loads, running process simulations, checking database versions, loading and saving studio
 * settings, and resolving document folder paths. Most public entry points first resolve the
 * caller's session from the token's SessionId and then the project's storage through the project
 * holder or DocumentProvider before calling engines, storage or LoginService. Saving global
 * objects can start a background rebuild of the master node's global plan from every node object,
 * run under a temporary session and skipped under a cloud license. Callers needing a
 * single-threaded apartment go through StaThreadExecutor, which must be assigned before those
 * calls.
 */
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
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DataDefs.LicenseManagement;
using IxbeDor.Insight.DataDefs.Notifications;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using Ixbedor.Insight.Node;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using Ixbedor.Insight.Node.Client;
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
using log4net;
using Task = System.Threading.Tasks.Task;
using ConfigurationSettings = IxbeDor.Insight.DataDefs.DocumentModels.ConfigurationSettings;

namespace WcfDataService.Code
{
    partial class ServiceProvider : IServiceProvider, IDisposable, IProgramType
    {


        /// <summary>
        /// Both ExecuteInStaApartment overloads forward to this executor, so it must be assigned
        /// before either is called; only this class can set it.
        /// </summary>
        public IStaThreadExecutor StaThreadExecutor { get; private set; }


        /// <summary>
        /// Both paths are resolved to absolute form first, so relative segments such as ".." are
        /// collapsed before the prefix test. For example, base "C:\app" and path "C:\app\x.txt"
        /// gives true, while "C:\apple\x.txt" gives false because the base is compared as
        /// "C:\app\".
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // A null or empty base means the current working directory.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // Without the trailing separator, a sibling folder whose name merely starts with the
            // base name would pass the prefix test.
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            // The comparison ignores case, so "C:\APP\x" counts as inside "C:\app". The base
            // folder itself, without a trailing separator, returns false.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }


        internal string TestConnection(ConnectionInformation connection)
        {
            // An empty string means success; any other value is a message for the caller to show.
            return TC(connection);
        }

        /// <summary>
        /// Failures are caught in two layers. If the connection won't open, the error is logged and
        /// its message returned. Version and application errors from the manifest check become
        /// returned messages. Any other error is logged and rethrown.
        /// </summary>
        private string TC(ConnectionInformation connection)
        {
            try
            {
                Logger.InfoFormat("Testing connection... {0}", connection);
                try
                {
                    // The using block disposes the connection even when Open throws.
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

                // Runs only after the connection opened and closed, so a version mismatch is
                // reported separately from a connectivity failure.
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
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        internal void ExecuteAction(ComponentToken token, MenuItem executableItem, List<GroupFilter> filters)
        {
            try
            {
                // The session is resolved before logging so that DataLoad receives it.
                var session = GetSession(token.SessionId);

                Log("Execute action...", null, ELogMessageType.Debug);
                ProjectStorageHolder project = GetProjectHolder(token);

                // Only DataLoad is handled; any other ExecuteAction value returns without doing
                // anything.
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
        /// Returns early with an info log if the plan is undefined or not in the project, or if the
        /// item's group has no filter or that group has no values for the item's dimension.
        /// Otherwise a missing batch file sends the load to the scheduler, and an existing one is
        /// started as an external process.
        /// </summary>
        private void DataLoad(ComponentToken token, Session session, ProjectStorageHolder project, MenuItem executableItem, List<GroupFilter> filters)
        {
            if (executableItem.ExecutionPlan == null || String.IsNullOrEmpty(executableItem.ExecutionPlan.Name))
            {
                Log("Execution plan was not defined.", null, ELogMessageType.Info);
                return;
            }
            // The plan is looked up by its name, with an empty id.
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

            // A group with no time filter loads over the unbounded interval.
            DateTimeInterval timeFilter = ReaderParametersBuilder.GetTimeFilter(groupFilter) ?? DateTimeInterval.Infinity();

            // The "DataLoadFile" app setting overrides the file name, which falls back to
            // "data_load.bat". Either name is resolved against the assembly folder.
            string dataLoadFileName = ConfigurationManager.AppSettings["DataLoadFile"];
            if (String.IsNullOrEmpty(dataLoadFileName))
            {
                dataLoadFileName = "data_load.bat";
            }
            string path = System.IO.Path.Combine(FileDataProvider.GetCurrentAssemblyPath(), dataLoadFileName);
            if (!File.Exists(path))
            {
                Log(String.Format("File '{0}' doesn't exists.", path), null, ELogMessageType.Info);
                DataLoadParameter dataLoadParameter = new DataLoadParameter();
                dataLoadParameter.DocumentIds = new[] { executableItem.ExecutionPlan.Id };
                dataLoadParameter.DocumentNames = new[] { executableItem.ExecutionPlan.Name };
                dataLoadParameter.From = timeFilter.From;
                dataLoadParameter.To = timeFilter.To;
                // Only the first selected value of the dimension filter is passed, even when
                // several are selected.
                dataLoadParameter.Filters.Add(new IxbeDor.Insight.DataDefs.DataLoad.DataLoadFilter(executableItem.Dimension, dimensionFilterValues.Values[0].Id));
                SchedulerProvider.Instance.StartDataLoad(token, dataLoadParameter);
                return;
            }
            else
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                processStartInfo.FileName = path;
                ConnectionInformation metaConnection = project.Work.GetDataConnection();
                // Seven quoted arguments in fixed order: encrypted connection string, database
                // type, provider, plan name, first dimension value id, and the from and to times.
                // Quotes are stripped so a value cannot end its own quoted argument; for example,
                // a plan name of a"b is passed as "ab". The dates use a fixed pattern with no
                // quotes.
                processStartInfo.Arguments = String.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\" \"{6}\"",
                    SanitizeArgument(CryptoManager.Crypt(metaConnection.ConnectionString)), SanitizeArgument(metaConnection.DatabaseTypeName), SanitizeArgument(metaConnection.ProviderName),
                    SanitizeArgument(executableItem.ExecutionPlan.Name), SanitizeArgument(dimensionFilterValues.Values[0].Id), timeFilter.From.ToString("yyyy-MM-dd HH:mm:ss"), timeFilter.To.ToString("yyyy-MM-dd HH:mm:ss"));
                // The working directory matches the batch file's folder, so relative paths inside
                // the script resolve there.
                processStartInfo.WorkingDirectory = FileDataProvider.GetCurrentAssemblyPath();
                processStartInfo.CreateNoWindow = true;
                Process dataLoad = new Process();
                dataLoad.StartInfo = processStartInfo;
                Log(String.Format("Execute file: '{0}'.", processStartInfo.FileName), null, ELogMessageType.Info);
                // Start returns at once; the method does not wait for the process or read its exit
                // code.
                dataLoad.Start();
            }
        }

        /// <summary>
        /// Removes every double quote. Null stays null, and String.Format renders it as an empty
        /// string, so the argument becomes "".
        /// </summary>
        private static string SanitizeArgument(string value)
        {
            return value == null ? null : value.Replace("\"", string.Empty);
        }

        /// <summary>
        /// Runs the simulation over the session's documents and the token's project; errors are
        /// logged and rethrown.
        /// </summary>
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

        /// <summary>
        /// Takes the same inputs as SimulateProcess but asks the engine for simulation data instead
        /// of running a simulation. It also logs the same debug and error text.
        /// </summary>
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


        /// <summary>
        /// Maps three execute-object kinds, with DataTable becoming DataSourceTable. Every other
        /// value gives null, so callers must handle no mapping.
        /// </summary>
        private static ObjectType? ConverObjectType(EExecuteObject objectType)
        {
            switch (objectType)
            {
                case EExecuteObject.MetricPool:
                    return ObjectType.MetricPool;
                case EExecuteObject.Metric:
                    return ObjectType.Metric;
                case EExecuteObject.DataTable:
                    return ObjectType.DataSourceTable;

                default:
                    return null;
            }
        }


        public void ExecuteInStaApartment(Action method, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The cancellation token is passed through unchanged; the default token means no
            // cancellation.
            this.StaThreadExecutor.Execute(method, cancellationToken);
        }

        public T ExecuteInStaApartment<T>(Func<T> method, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.StaThreadExecutor.Execute(method, cancellationToken);
        }


        /// <summary>
        /// Keeps descriptors for which the user's right on that project, document and owner passes
        /// CheckRight with true. The dashboard variant passes false. The Where is lazy, so rights
        /// are checked as the result is enumerated.
        /// </summary>
        private IEnumerable<DocumentDescriptor> GetFilteredStudioDocuments(Session session, Guid projectId, IEnumerable<DocumentDescriptor> allDescriptors)
        {
            return allDescriptors.Where(item => AccessRightsHelper.CheckRight(session.User.GetRight(projectId, item.Id, item.OwnerId), true));
        }

        private IEnumerable<DocumentDescriptor> GetFilteredDashboardDocuments(Session session, Guid projectId, IEnumerable<DocumentDescriptor> allDescriptors)
        {
            return allDescriptors.Where(descriptor => AccessRightsHelper.CheckRight(session.User.GetRight(projectId, descriptor.Id, descriptor.OwnerId), false));
        }

        /// <summary>
        /// Checks the metadata database, then the data database. Returns a fault only for a
        /// DbVersionException; null means either both passed or some other exception was swallowed.
        /// A metadata failure skips the data check. Session and project lookups sit outside the
        /// try, so their errors propagate.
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
            // The name and id parameters play no part; the result is every project of the token's
            // current user.
            List<ProjectDefinition> projects = GetCurrentUser(token).Projects;
            return projects.ToArray();
        }

        /// <summary>
        /// A token with no project gets direct access. Otherwise the project's
        /// SolutionConfiguration is loaded or created. If its data-source reference resolves to a
        /// DataSource, access goes through the scheduler's host and port.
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
            // The key check makes clearing a project with no recorded data loads a no-op rather
            // than a KeyNotFoundException.
            if (session.RunningDataLoads.ContainsKey(token.ProjectId))
            {
                session.RunningDataLoads[token.ProjectId].Clear();
            }
        }

        /// <summary>
        /// Failures are logged and rethrown so the caller sees why the test mail failed.
        /// </summary>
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
            // Fire-and-forget: the master-node update runs on a pool thread with default
            // arguments, and this method returns immediately.
            Task.Factory.StartNew(() => UpdateMasterNode());
        }

        private void ManageNodesAfterDBUpdate(ComponentToken token)
        {
        }

        public List<FullPathItem> GetDocumentFolders(ComponentToken token, List<DocumentItem> documentItems)
        {
            // The session lookup runs before any folder is resolved; its result is discarded.
            GetSession(token.SessionId);
            return documentItems.Select(item => GetFolders(token, item)).ToList();
        }

        /// <summary>
        /// Builds a root-first name path by walking ParentId links from the document upward. The
        /// list includes the document's own name and ends when no descriptor matches the next id. A
        /// name already in the path also ends it, so a cycle cannot loop forever, but neither can
        /// two folders with the same name. For example, Report under Sales under Root collects
        /// [Report, Sales, Root], which is reversed to [Root, Sales, Report].
        /// </summary>
        private FullPathItem GetFolders(ComponentToken token, DocumentItem documentItem)
        {
            ComponentToken tempToken = new ComponentToken
            {
                SessionId = token.SessionId,
                ProjectId = documentItem.ProjectId != Guid.Empty ? documentItem.ProjectId : token.ProjectId
            };
            // Only descriptors of the document's category and folders are loaded, so the parents
            // must belong to one of these.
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

        public void CheckForGlobalPlan(Guid sessionId, IEnumerable<InsightObject> objects, bool isRemoved = false)
        {
            // The cheap type-name test runs first; the manifest check, which loads every
            // MapAggregation for the session, runs only if some object is a node object type.
            if (objects.Select(o => o.GetType().Name).Any(NodeObject.NodeObjectTypes.Contains) && AnyActiveManifestObject(sessionId, objects))
            {
                // Removed objects are passed on so the plan can account for nodes that no longer
                // exist; for saves, null is passed.
                var removedObjects = isRemoved ? objects : null;
                Task.Factory.StartNew(() => UpdateMasterNode(removedObjects));
            }
        }

        /// <summary>
        /// Uses the first active MapAggregation. Returns true if an object is that manifest or one
        /// of its children, or is exactly NodeObject; subclasses fail the typeof test. With no
        /// active manifest the result is false.
        /// </summary>
        private bool AnyActiveManifestObject(Guid sessionId, IEnumerable<InsightObject> objects)
        {
            List<MapAggregation> manifests = LoginService.GetAllObjects<MapAggregation>(sessionId);
            var activeManifest = manifests.FirstOrDefault(m => m.IsActive);
            if (activeManifest == null)
            {
                return false;
            }

            return objects.Any(obj => obj.ParentId == activeManifest.Id || obj.Id == activeManifest.Id || obj.GetType() == typeof(NodeObject));
        }

        /// <summary>
        /// Runs on a background task, so every exception is logged rather than thrown; nothing
        /// awaits the task to observe it.
        /// </summary>
        private void UpdateMasterNode(IEnumerable<InsightObject> removedObjects = null, bool force = false, Guid projectId = default(Guid))
        {
            try
            {
                var info = GetGlobalPlanAndNodeLinks(removedObjects);
                // && binds tighter than ||, so the project test applies only when a projectId was
                // given. For example, under the default Guid the update proceeds whenever a plan
                // exists with at least one node link.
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

        private Tuple<GlobalPlan, NodeLinkCollection> GetGlobalPlanAndNodeLinks(IEnumerable<InsightObject> removedObjects = null)
        {
            // With a cloud license there is no global plan, and UpdateMasterNode then returns
            // without updating.
            if (IsCloud)
            {
                return null;
            }

            GlobalPlanInfo globalPlanInfo;
            // Node objects are read under a temporary session that is disposed before the plan
            // conversion runs.
            using (var sessionContainer = new AutoSession(this, EApplicationType.Other))
            {
                List<InsightObject> nodeObjects = LoginService.GetAllObjects(sessionContainer.SessionId, NodeObject.NodeObjectTypes);
                // The braces call Add on each existing collection with the filtered sequence,
                // rather than replacing the collections. Removed objects are narrowed to
                // NodeObject, and an empty sequence stands in for null.
                globalPlanInfo = new GlobalPlanInfo
                {
                    Nodes = { nodeObjects.OfType<NodeObject>() },
                    RemovedNodes = { (removedObjects ?? Enumerable.Empty<InsightObject>()).OfType<NodeObject>() },
                    ObjectPlans = { nodeObjects.OfType<NodeObjectPlan>() },
                    OptimizationPlan = nodeObjects.OfType<NodeOptimizationPlan>().FirstOrDefault(),
                    MapAggregation = { nodeObjects.OfType<MapAggregation>() },
                };
            }

            // The project resolver is disposed as soon as the conversion returns.
            using (var projectResolver = ServiceProjectResolver.Create(this))
                return GlobalPlanConverter.CreatePlanAndNodeLinksFromPlanDocument(globalPlanInfo, projectResolver);
        }

        /// <summary>
        /// True if any plan on any server has a SourceId from the given project; plans without a
        /// SourceId never match.
        /// </summary>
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
        /// Persists settings in order: global settings through LoginService, then the
        /// SolutionConfiguration with data source, scheduler and engine replaced, then
        /// ConfigurationSettings. Last, the project's localization tables are refreshed in memory
        /// from the saved localization settings.
        /// </summary>
        public void SaveStudioSettings(ComponentToken token, StudioSettings settings, DashboardSettings globalSettings)
        {
            LoginService.SaveObject(token.SessionId, globalSettings);
            SolutionConfiguration config = (SolutionConfiguration)this.DocumentProvider.LoadOrCreateDocument(token, "SolutionConfigDocument");
            // The explicit cast converts the settings' data-source value to a DataSource
            // reference; it throws if that conversion doesn't support the runtime value.
            config.DataSource = (DocumentReference<DataSource>)settings.DataDbSource;
            config.Scheduler = settings.SchedulerConfiguration;
            config.Engine = settings.StateEngineServiceSettings;
            this.DocumentProvider.SaveDocument(token, config);
            this.DocumentProvider.SaveDocument(token, settings.ConfigurationSettings);
            var storageHolder = GetProjectHolder(token);
            storageHolder.LocalizationTables.Update(settings.ConfigurationSettings.LocalizationSettings, false);
        }

        public StudioSettings LoadStudioSettings(ComponentToken token)
        {
            // The session lookup runs before any project storage is touched.
            GetSession(token.SessionId);
            ProjectStorageHolder holder = GetProjectHolder(token);
            // Load-or-create means a project without saved settings still gets documents; these
            // hold the same fields SaveStudioSettings writes.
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
            // Read from the main license on each access, so a license change takes effect without
            // restarting.
            get { return LoginService.LicenseProvider.MainLicense.HasActionPermission(ActionCategory.Cloud); }
        }

        public void CheckGlobalObjectChanges(Guid sessionId, InsightObject[] objects)
        {
            // The global-plan check runs before the distribution check; removal is false, so the
            // objects count as saved rather than removed.
            CheckForGlobalPlan(sessionId, objects);
            CheckForDistribution(sessionId, objects);
        }

    }
}
