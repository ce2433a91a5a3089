/*
 * Runs database schema upgrades for a project and serves related settings, logs and scheduler
 * queries. StartUpdate stores a progress record in the operation result cache, marks the project
 * Queued and runs Update on a thread-pool worker. Update checks the stored application version,
 * then upgrades the repository database and then the data database where their versions differ. It
 * then clears caches, rebuilds the project index and registers scheduled plans, reports and alerts
 * with the scheduler. The internal Update overload follows the same path with an administrator
 * user and a storage supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Logs;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.LicenseManagement;
using IxbeDor.Insight.DataDefs.Notifications;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataService;
using IxbeDor.Insight.DataService.Code;
using IxbeDor.Insight.DataService.Code.InsightService;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage.ExternalData;
using Catfood.Shapefile;
using log4net;
using WcfDataService.Code.Projects;
using IDocumentStorage = IxbeDor.Insight.DataDefs.IDocumentStorage;
using InsightObject = IxbeDor.Insight.DataDefs.AuthenticationCore.InsightObject;
using ProjectDefinition = IxbeDor.Insight.DataDefs.AuthenticationCore.ProjectDefinition;
using User = IxbeDor.Insight.DataDefs.AuthenticationCore.User;
using DataDbSource = IxbeDor.Insight.DataDefs.DocumentModels.DataSource;

namespace WcfDataService.Code
{
    public partial class WebServiceProvider: IServiceProvider
    {
        /// <summary>
        /// Start update all DB
        /// </summary>
        /// <param name="token"></param>
        /// <returns>Update operation id</returns>
        public Guid StartUpdate(ComponentToken token)
        {
            // This id is both the return value and the key of the cache entry, so the caller can
            // poll the cache with it while the worker runs.
            Guid progressId = Guid.NewGuid();

            // The holder is read here only for its MetaConnection, which is needed to mark the
            // project Queued.
            var projectHolder = DocumentProvider.GetHolder(token);

            // Each time the worker reports, the callback writes a copy made by
            // CloneUtils.DeepClone into the cache under progressId, so readers get a snapshot
            // rather than the instance the worker is changing.
            var progress = new ProcessingResult(
                result =>
                {
                    GetOperationResultCache(token).Update(progressId, CloneUtils.DeepClone(result));
                }, progressId);

            // The entry is added before the work item is queued, so a poll made right after
            // StartUpdate returns already finds the id.
            GetOperationResultCache(token).Add(progressId, CloneUtils.DeepClone(progress));
           
            // The Queued status is written on the calling thread; Update later overwrites it with
            // Updating when the worker actually starts.
            ProgressPropertyHelper.BeginUpdateProgress(token, DocumentProvider, projectHolder.Project.MetaConnection, progress.GetId(), EProjectUpdatingStatus.Queued);
            // raiseException keeps its default of false, so a failure on the pool thread is
            // recorded only as the progress error message and is never thrown on that thread.
            ThreadPool.QueueUserWorkItem(_ => Update(token, progress));

            return progressId;
        }

        /// <summary>
        /// Update all DB
        /// </summary>
        /// <param name="token"></param>
        /// <param name="progress"></param>
        /// <param name="raiseException"></param>
        /// <returns>Success</returns>
        public void Update(ComponentToken token, IProcessingCallBack progress = null, bool raiseException = false)
        {
            // The project is read outside the try block because the finally block needs
            // project.MetaConnection; a failure here propagates without any progress being ended.
            ProjectDefinition project = DocumentProvider.GetProject(token);

            // A null callback is replaced with a no-op one so every later progress call can skip
            // null checks.
            if (progress == null)
            {
                progress = new EmptyProcessingCallBack();
            }

            // This flag is set only at the end of the successful path. Scheduling runs after the
            // finally block, so it happens only when the update succeeded and at least one
            // database changed.
            var needScheduleRepositoryPlans = false;
            try
            {
                progress.Reset();
                ProgressPropertyHelper.BeginUpdateProgress(token, DocumentProvider, project.MetaConnection, progress.GetId(), EProjectUpdatingStatus.Updating);

                User user = GetCurrentUser(token, false);
                bool updated = false;
                var insightStorage = LoginService.GetStorage(token.SessionId);

                // This throws when the stored version cannot be upgraded; the catch below turns
                // that into the progress error message.
                CheckInsightVersion(insightStorage);

                // The repository database is upgraded only when CompareVersions reports a
                // mismatch. Because the result is written as call || updated, the call is always
                // evaluated and is never short-circuited by an earlier true.
                if (!DBVersion.CompareVersions(project.MetaConnection))
                {
                    updated = DBVersionUpdater.SimpleUpdateRepositoryBase(
                        token.ProjectId, project.MetaConnection,
                        new UpdaterContext(user, insightStorage),  
                        () => GetProjectHolder(token).Work.ClearVersion(), 
                        progress) || updated; 
                }

                // The repository cache is dropped after an upgrade so that the reads below are not
                // served from entries cached before the schema change.
                if (updated)
                {
                    var repository = DocumentProvider.GetRepository(token);
                    if (repository != null) repository.ClearCache();
                }

                // This repository is fetched after the cache clear; it is passed to the
                // data-database updater and to FillIndex.
                var repo = DocumentProvider.GetRepository(token);
              
                ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);

                // An undefined data connection skips the second upgrade entirely, so a project
                // without a data database updates only its repository.
                if (!dataConnection.IsUndefined && !DBVersion.CompareVersions(dataConnection))
                {
                    // Progress is reset again so the second upgrade reports from its own start
                    // instead of continuing the first one's count.
                    progress.Reset();
                    updated = DBVersionUpdater.SimpleUpdateDeployBase(
                        token.ProjectId, dataConnection,
                        new UpdaterContext(user, insightStorage, repo), 
                        GetProjectHolder(token).ClearVersions, 
                        progress) || updated;
                }

                // The index is rebuilt once if either database was upgraded, and not at all when
                // both were already current.
                if (updated)
                {
                    ProjectProvider.FillIndex(token.SessionId, project, repo);
                }
                needScheduleRepositoryPlans = updated;
                progress.SetComplete(true);
            }
            catch (Exception exception)
            {
                // Only one inner level is included: an exception with message "A" and an inner
                // exception "B" gives "A ---> B", and any deeper inner exceptions are dropped.
                string message = exception.Message + (exception.InnerException != null ? string.Format(" ---> {0}", exception.InnerException.Message) : string.Empty);
                progress.SetErrorMessage(message);
                // A bare throw keeps the original stack trace; the finally block still runs first,
                // and scheduling is skipped because the flag stayed false.
                if (raiseException) throw;
            }
            finally
            {
                // The update progress is ended on both success and failure, so the project is not
                // left in the Updating state.
                ProgressPropertyHelper.EndUpdateProgress(token, DocumentProvider, project.MetaConnection, progress.GetId());
            }
            if (needScheduleRepositoryPlans)
            {
                SchedulePlans(token, project);
            }
        }

        /// <summary>
        /// Sends up to three register commands: one for scheduled execution plans, and, only for
        /// projects listed in the distribution options, one for enabled report schedules and one
        /// for alert documents. Each command is sent only when its list is not empty. Any exception
        /// is logged as a warning and swallowed, so a finished update is not reported as failed.
        /// </summary>
        private void SchedulePlans(ComponentToken token, ProjectDefinition project)
        {
            // Builds one command carrying the project id and name plus an id/name pair for each
            // item, and sends it through the scheduler provider.
            void SendRegisterPlanCommand(IEnumerable<IIdentifiable> plans)
            {
                var command = new RegisterPlanCommand
                {
                    ProjectId = project.ProjectId,
                    ProjectName = project.Name
                };
                command.PlanId.AddRange(plans.Select(plan => new Pair<Guid, string>(plan.Id, plan.Name)));
                SchedulerProvider.SendCommand(token, command);
            }

            try
            {
                var projectStorageHolder = GetProjectHolder(token);
                var allExecutionPlans = projectStorageHolder.Work.GetAllDocuments<ExecutionPlan>();
                var scheduledExecutionPlans = allExecutionPlans.Where(plan => plan.Scheduled);
                if (scheduledExecutionPlans.Any())
                {
                    SendRegisterPlanCommand(scheduledExecutionPlans);
                }

                // Distribution options come from the session's global storage, not from the
                // project storage used for the plans above.
                var distributionSettingsStorage = LoginService.GetStorage(token.SessionId);
                var distributionOptions = distributionSettingsStorage.LoadOrCreateDocument<DistributionOptions>();
                if (distributionOptions != null)
                {
                    if (distributionOptions.ReportsDistributionProjects.Contains(project.ProjectId))
                    {
                        // Report schedules are filtered by IsReportEnabled before sending, while
                        // all alert documents are sent without a filter.
                        var scheduledReports = projectStorageHolder.Work.GetAllDocuments<ReportSchedule>().Where(IsReportEnabled);
                        if (scheduledReports.Any())
                        {
                            SendRegisterPlanCommand(scheduledReports);
                        }
                    }

                    if (distributionOptions.AlertsDistributionProjects.Contains(project.ProjectId))
                    {
                        var alertDocuments = projectStorageHolder.Work.GetAllDocuments<BaseAlertDocument>().AsEnumerable();
                        if (alertDocuments.Any())
                        {
                            SendRegisterPlanCommand(alertDocuments);
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                Logger.Warn("Can`t schedule execution plans after update project", exception);
            }
        }

        /// <summary>
        /// The version checker's verdict on the storage decides whether an upgrade may proceed; a
        /// refusal is raised as an exception that carries the full check result.
        /// </summary>
        private void CheckInsightVersion(IDocumentStorage storage)
        {
            InsightVersionCheckResult result = InsightVersionChecker.CheckVersion(storage);
            if (!result.IsUpdatePossible(true))
            {
                throw new InsightVersionCheckException(result);
            }
        }


        /// <summary>
        /// Unlike the public Update, this overload does not reset progress, uses a new
        /// AdministratorUser and a caller-supplied storage, skips the stored version check and
        /// never rethrows. Failures appear only in the progress error message.
        /// </summary>
        internal void Update(Guid sessionId, ProjectDefinition projectDefinition, IDocumentStorage insightStorage, IProcessingCallBack progress)
        {
            if (progress == null)
            {
                progress = new EmptyProcessingCallBack();
            }

            var token = new ComponentToken(sessionId, projectDefinition.ProjectId);

            // holder is captured by the lambda below, which replaces it with a fresh holder before
            // clearing the cached version. The later repo, ClearVersions and scheduling calls
            // therefore use the replaced holder whenever that callback ran.
            var holder = GetProjectHolder(token);
            var needScheduleRepositoryPlans = false;
            try
            {
                ProgressPropertyHelper.BeginUpdateProgress(token, DocumentProvider, projectDefinition.MetaConnection, progress.GetId(), EProjectUpdatingStatus.Updating);

                User user = new AdministratorUser();
                bool updated = false;

                if (!DBVersion.CompareVersions(projectDefinition.MetaConnection))
                {
                    updated = DBVersionUpdater.SimpleUpdateRepositoryBase(token.ProjectId, projectDefinition.MetaConnection,
                            new UpdaterContext(user, insightStorage), 
                            () =>
                            {
                                holder = GetProjectHolder(token);
                                holder.Work.ClearVersion();
                            }, 
                            progress) || updated;
                }
                // repo is taken from holder after any replacement, so the cache clear and the
                // data-database update use the current holder's storage.
                var repo = holder.Work;
                
                if (updated && repo != null)
                    repo.ClearCache();

                ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);

                if (!dataConnection.IsUndefined && !DBVersion.CompareVersions(dataConnection))
                {
                    updated = DBVersionUpdater.SimpleUpdateDeployBase(token.ProjectId, dataConnection, 
                        new UpdaterContext(user, insightStorage, repo), holder.ClearVersions, 
                        progress) || updated;
                }

                if (updated)
                {
                    ProjectProvider.FillIndex(sessionId, projectDefinition, repo);
                }
                needScheduleRepositoryPlans = updated;
                progress.SetComplete(true);
            }
            catch (Exception exception)
            {
                string message = exception.Message + (exception.InnerException != null ? string.Format(" ---> {0}", exception.InnerException.Message) : string.Empty);
                progress.SetErrorMessage(message);
            }
            finally
            {
                ProgressPropertyHelper.EndUpdateProgress(token, DocumentProvider, projectDefinition.MetaConnection, progress.GetId());
            }
            if (needScheduleRepositoryPlans)
            {
                // Plans are scheduled for holder.Project rather than the projectDefinition
                // argument, which is the holder's own view of the project.
                SchedulePlans(token, holder.Project);
            }
        }

        /// <summary>
        /// Check database versions
        /// </summary>
        /// <param name="token"></param>
        /// <returns>Error information</returns>
        public DbVersionExceptionFault CheckDbVersion(ComponentToken token)
        {
            ProjectDefinition definition = GetProjectDefinition(token, token.ProjectId);

            // The stored version result is computed before the try block and attached to every
            // fault that is returned.
            var result = InsightVersionChecker.CheckVersion(GetProjectHolder(token).Work);

            // The type is set before each check so a IxbeDorDBException can be tagged with the
            // database that failed.
            EDBType type = EDBType.Project;
            // type is updated before each check, so a database exception is reported against the
            // database that was being checked at the time.
            try
            {
                type = EDBType.Project;
                DBVersion.Check(definition.MetaConnection, type);

                type = EDBType.Deployment;
                var connection = DocumentProvider.GetDataConnection(token);
                DirectDataAccessService service = new DirectDataAccessService();
                // An empty or null result from TestConnection is treated as success. When the
                // connection test fails, the data database version is not checked and the method
                // returns null.
                string testConnResult = service.TestConnection(connection, true);
                if (string.IsNullOrEmpty(testConnResult))
                    DBVersion.Check(connection, type);
            }
            catch (IxbeDorDBException exception)
            {
                // The database exception is wrapped in a DbVersionException tagged with the
                // current type, giving the same fault shape as the branch below.
                return new DbVersionExceptionFault(new DbVersionException(type, exception), result);
            }
            catch (DbVersionException exception)
            {
                return new DbVersionExceptionFault(exception, result);
            }
            catch (Exception exception)
            {
                // Any other exception is logged and swallowed, so the caller receives the same
                // null as when both checks pass.
                Logger.Error(exception);
            }
            return null;
        }

        #region [====  Scheduler management  ===]

        /// <summary>
        /// Get all projects for user (for calculate way to project file - optimized for Scheduler)
        /// </summary>
        public ProjectDefinition[] GetAllProjectForScheduler(ComponentToken token, string tenantId = null)
        {
            // A null or empty tenantId returns every project of the user. Otherwise matching
            // ignores case, so "ABC" selects projects with tenant "abc".
            return GetProjectsForUser(token).Where(p => string.IsNullOrEmpty(tenantId) || string.Equals(p.TenantId, tenantId, StringComparison.InvariantCultureIgnoreCase)).ToArray();
        }

        public DistributionOptions GetDistributionOptions(ComponentToken token)
        {
            // The settings storage is resolved from the current user rather than from the session
            // id.
            var user = GetCurrentUser(token, false);
            var storage = LoginService.GetStorage(user);
            return storage.LoadOrCreateDocument<DistributionOptions>();
        }
        #endregion

        #region [====  Operations  ===]

        /// <summary>
        /// Get access to direct data access service (choose architecture for access to data )
        /// </summary>
        /// <param name="token"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public IDataAccessService GetDataAccessService(ComponentToken token, ConnectionInformation connection)
        {
            // With no project, direct access is returned without reading any configuration.
            if (token.ProjectId == Guid.Empty)
                return new DirectDataAccessService();

            IDocumentStorage storage = DocumentProvider.GetRepository(token);
            SolutionConfiguration config = storage.LoadOrCreateDocument<SolutionConfiguration>();

            // Scheduler settings are read before the data source check, but their host and port
            // are used only for the studio service.
            var schedulerSettings = GlobalServiceProvider.GetService<ISchedulerConfigurationProvider>().GetSchedulerSettings(token, storage);

            if (config.DataSource == null)
                throw new InvalidOperationException("Data DB Connection is not specified in the SolutionConfiguration");
            
            // A data source referencing a DataDbSource document is reached through the studio
            // service at the scheduler's host and port; any other document type uses direct
            // access.
            if (config.DataSource.Document is DataDbSource)
                return new StudioDataAccessService(schedulerSettings.Host, schedulerSettings.Port);

            return new DirectDataAccessService();
        }


        #endregion

        #region [====  Settings handling  ===]

        /// <summary>
        /// Clear data Load log
        /// </summary>
        public void ClearDataLoadLog(ComponentToken token, Guid planId, bool isExclude = false)
        {
            Session session = GetSession(token.SessionId);
            var storage = LoginService.GetStorage(token.SessionId);
            // An empty planId passes null instead of a one-item sequence.
            Single<Guid> planIds = planId != Guid.Empty ? Sequence.Single(planId) : null;
            session.RemoveRunningDataLoads(storage, token.ProjectId, planIds, isExclude);
        }

        #endregion

        /// <summary>
        /// Send test mail massage 
        /// </summary>
        public void SendTestEMail(ComponentToken token, EMailNotificationsSettings document, string eMailAddress, string tenantId)
        {
            try
            {
                // The stored password replaces the submitted one only when the server address,
                // port and user all equal the stored values. If any of them differs, the submitted
                // password is used as is.
                var oldDoc = LoginService.GetStorage(token.SessionId, tenantId).LoadOrCreateDocument<EMailNotificationsSettings>();
                if (document.MailServerAddress == oldDoc.MailServerAddress && document.MailServerPort == oldDoc.MailServerPort && document.User == oldDoc.User)
                    document.RawPassword = oldDoc.RawPassword;

                Log("Sending test email...", null, ELogMessageType.Debug);
                EMailDeliveryTool.SendTestMailMessage(document, eMailAddress);
            }
            catch (Exception exception)
            {
                Log("Send test email failed.", exception, ELogMessageType.Error);
                // The failure is logged and then rethrown to the caller unchanged.
                throw;
            }
        }

        #region IProjectService implementation

        /// <summary>
        /// Get document full paths
        /// </summary>
        /// <param name="token"></param>
        /// <param name="documentItems"></param>
        /// <returns></returns>
        public List<FullPathItem> GetDocumentFolders(ComponentToken token, List<DocumentItem> documentItems)
        {
            // Only the call's effect is used here; its return value is dropped.
            GetSession(token.SessionId);
            // GetFolders returns null for documents not found, and OfType removes those nulls, so
            // the result can be shorter than the input.
            return documentItems.Select(item => GetFolders(token, item)).OfType<FullPathItem>().ToList();
        }

        #endregion
        #region [===  Settings  ===]

        /// <summary>
        /// Convert zip logs file to stream
        /// </summary>
        /// <returns></returns>
        internal Guid LoadLogs(Guid sessionId, string tenantId)
        {
            // Collects every .log file in each directory that holds a tenant log file, not only
            // the files returned. Directories are deduplicated ignoring case, and directories that
            // no longer exist are skipped.
            string[] files =
                MultiTenancyLogAppender.GetAllLogFiles(tenantId)
                    .Select(f => Path.GetDirectoryName(f))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Where(directory => Directory.Exists(directory))
                    .SelectMany(directory => Directory.GetFiles(directory, "*.log"), (directory, file) => file)
                    .ToArray();

            // Finding no files only logs a warning; ZipFiles then returns an empty archive, so a
            // download is still produced.
            if (!files.Any())
            {
                Logger.Warn($"Log files for tenant '{tenantId}' not found");
            }

            byte[] data = ZipFiles(files);

            // The name has no extension; the download adds FileExt ("zip"). Example: tenant "t1"
            // at 14:05 on 3 March 2024 gives "InsightLogs_t1_03.03.2024 14-05"; a null tenant
            // drops the "_t1" part.
            string fileName = string.Format("InsightLogs{0}_{1}", tenantId != null ? "_" + tenantId : "", DateTime.Now.ToString("MM.dd.yyyy HH-mm"));

            // The zipped bytes are stored as temporary session data, and the returned id
            // identifies that download.
            return SaveTempFileData(sessionId, new DownloadFileDescription
            {
                Data = data,
                ContentType = "application/zip",
                FileExt = "zip",
                FileName = fileName
            });
        }

        private byte[] ZipFiles(string[] filePaths)
        {
            // With no files, an empty archive is built in memory. leaveOpen is true so the stream
            // is still readable after the archive is disposed and has written its structure.
            if (filePaths.Length == 0)
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (new System.IO.Compression.ZipArchive(memoryStream, System.IO.Compression.ZipArchiveMode.Create, true))
                    {
                    }
                    return memoryStream.ToArray();
                }
            }

            // The temp folder and the zip file both sit beside the first log file under separate
            // random 32-hex-digit names, so the zip is not created inside the folder being zipped.
            string directory = Path.GetDirectoryName(filePaths[0]);
            string tempFolder = Path.Combine(directory, Guid.NewGuid().ToString("N"));
            string zipPath = Path.ChangeExtension(Path.Combine(directory, Guid.NewGuid().ToString("N")), ".zip");
            try
            {
                Directory.CreateDirectory(tempFolder);
                //Copy: can't ZIP log files directly because they are locked and cannot be read
                foreach (string path in filePaths)
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            // Copies are keyed by file name only. A second log with the same name
                            // from another directory fails in File.Copy, which does not overwrite,
                            // and that failure is logged and skipped.
                            string destinationPath = Path.Combine(tempFolder, Path.GetFileName(path));
                            File.Copy(path, destinationPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WarnFormat("Can't copy logs. {0}", ex);
                    }
                }
                // The archive is built from the copies, so files that failed to copy are simply
                // missing from it.
                System.IO.Compression.ZipFile.CreateFromDirectory(tempFolder, zipPath);

                return File.ReadAllBytes(zipPath);
            }
            catch (Exception ex)
            {
                Logger.WarnFormat("Could not zip logs. {0}", ex);
                throw new Exception("Could not zip logs. {0}", ex);
            }
            finally
            {
                // Both deletes share one try block, so if deleting the folder throws, the zip file
                // is left in place.
                try
                {
                    Directory.Delete(tempFolder, true);
                    File.Delete(zipPath);
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("Could not delete temp folder. {0}", ex);
                }
            }
        }

        /// <summary>
        /// isGlobal is true when the item's project is one of the session's project definitions;
        /// descriptors then come from that project, and otherwise from the token's project.
        /// </summary>
        private FullPathItem GetFolders(ComponentToken token, DocumentItem documentItem)
        {
            bool isGlobal = LoginService.GetAllObjects<ProjectDefinition>(token.SessionId).Find(definition => definition.ProjectId == documentItem.ProjectId) != null;
            ComponentToken copyToken = new ComponentToken { SessionId = token.SessionId, ProjectId = isGlobal ? documentItem.ProjectId : token.ProjectId };
            DocumentDescriptor[] descriptors = LoadAllDescriptors(copyToken, documentItem.Category, "Folder");

            // A document absent from the loaded descriptors yields null, which GetDocumentFolders
            // filters out.
            if (!descriptors.Any(item => item.Id == documentItem.Id))
                return null;

            List<string> fullPath = new List<string>();
            bool stop = true;
            Guid id = documentItem.Id;
            // This walks the ParentId chain upward, collecting names until a parent is missing or
            // a name repeats. The repeat check ends cycles, but it also stops at an ancestor that
            // shares a name. Example: Q1 under Reports under Root gives [Q1, Reports, Root], which
            // is reversed to [Root, Reports, Q1], with the document itself last.
            while (stop)
            {
                DocumentDescriptor item = descriptors.FirstOrDefault(descr => descr.Id == id);
                if ((item != null) && !fullPath.Contains(item.Name))
                {
                    id = item.ParentId;
                    fullPath.Add(item.Name);
                }
                else
                    stop = false;
            }

            fullPath.Reverse();
            return new FullPathItem { Folders = fullPath, DocumentId = documentItem.Id };
        }

        /// <summary>
        /// Save global settings
        /// </summary>
        public void SaveStudioSettings(ComponentToken token, StudioSettings settings, DashboardSettings globalSettings)
        {
            // Save global settings
            LoginService.SaveObject(token.SessionId, globalSettings);

            // Save local settings
            SolutionConfiguration globalConfig = (SolutionConfiguration)DocumentProvider.LoadOrCreateDocument(token, "SolutionConfigDocument");

            // Only these four members of the stored configuration are replaced; the rest of the
            // document is saved as loaded.
            globalConfig.DataSource = (DocumentReference<DataSource>)settings.DataDbSource;
            globalConfig.Scheduler = settings.SchedulerConfiguration;
            globalConfig.Engine = settings.StateEngineServiceSettings;
            globalConfig.Configuration = settings.ConfigurationSettings;

            DocumentProvider.SaveDocument(token, globalConfig);

            //localization cache update
            GetProjectHolder(token).LocalizationTables.Update(settings.ConfigurationSettings.LocalizationSettings, false);

            // need Update ProjectSettings
            Session session = GetSession(token.SessionId);
            // Project settings are saved last, through the repository rather than the
            // configuration document.
            ProjectSettingsProvider.SaveProjectSettings(DocumentProvider.GetRepository(token), session, settings.ProjectSettings);
        }

        /// <summary>
        /// Load global settings
        /// </summary>
        public StudioSettings LoadStudioSettings(ComponentToken token)
        {
            // The session lookup's result is not used.
            GetSession(token.SessionId);

            var holder = GetProjectHolder(token);
            SolutionConfiguration globalConfig = holder.Work.LoadOrCreateDocument<SolutionConfiguration>();

            var projectSettings = ProjectSettingsProvider.GetProjectSettings(holder.Work);
            // CanExportToSourceFolder is overwritten on every load from the server setting,
            // whatever value was saved.
            projectSettings.CanExportToSourceFolder = SettingsManager.UseSourceFolder();
            return new StudioSettings
            {
                ConfigurationSettings = globalConfig.Configuration,
                SchedulerConfiguration = globalConfig.Scheduler,
                StateEngineServiceSettings = globalConfig.Engine,
                DataDbSource = globalConfig.DataSource,
                ProjectSettings = projectSettings
            };
        }
        #endregion

        /// <summary>
        /// The license is queried on every access; nothing is cached.
        /// </summary>
        public bool IsCloud => LoginService.LicenseProvider.MainLicense.HasActionPermission(ActionCategory.Cloud);
        #region [===  Global object management  ===]

        /// <summary>
        /// Calendar, distribution and project changes are checked in that order, and projects are
        /// always treated as changed, not removed.
        /// </summary>
        public void CheckGlobalObjectChanges(Guid sessionId, InsightObject[] objects, string tenantId)
        {
            CheckForCustomCalendar(objects);
            CheckForDistribution(sessionId, objects, tenantId);
            CheckForProject(sessionId, objects, tenantId: tenantId);
        }

        /// <summary>
        /// Throws on a null sequence and ignores objects that are not project definitions. For each
        /// project, false updates the index name and the cached definition, and true removes the
        /// project from the index.
        /// </summary>
        public void CheckForProject(Guid sessionId, IEnumerable<InsightObject> objects, bool wasRemoved = false, string tenantId = null)
        {
            if (objects == null)
                throw new ArgumentNullException("objects");

            foreach (var projectDefinition in objects.OfType<ProjectDefinition>().ToList())
            {
                if (!wasRemoved)
                {
                    LoginService.UpdateIndexProjectName(sessionId, projectDefinition.ProjectId, projectDefinition.Name, tenantId);
                    LoginService.UpdateCachedProjectDefinitions(projectDefinition, tenantId);
                }
                else
                    LoginService.DeleteFromIndex(sessionId, projectDefinition.ProjectId, tenantId);
            }
        }

        #endregion

    }
}
