/*
 * Implements the service operations for global objects (users, connections, SQL functions, project
 * definitions), user admission, log cleanup, test e-mail, storage files, KPI metrics, global plans
 * and node optimization analysis. Every public method first calls _serviceProvider.CheckStatus
 * with the application types allowed to call it (for writes, also the tenant and the affected
 * object categories). It then delegates to LoginService, DocumentProvider, SchedulerProvider,
 * AnalyzerProvider or a new DataService. Saving users hashes any plain password before persisting,
 * then pushes password and login changes to schedulers and file processors. Deleting one object by
 * id reports blocking references as a DocumentReference instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.DataAnalysis;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.Document;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code;
using WcfDataService.Code.Nodes;

namespace WcfDataService
{
    using Ixbedor.Insight.DocumentServiceClient;

    public partial class HtmlDataService : IHtmlDataService
    {
        #region global functionality support

        public void SaveGlobalObjects(Guid sessionId, List<InsightObject> objects, string tenantId = null)
        {
            var token = new ComponentToken(sessionId);
            // Write access is checked per object category, so a mixed list is rejected if any one
            // category is not writable by the caller.
            _serviceProvider.CheckStatus(token, tenantId, objects.Select(DocumentHandler.GetCategory),
                EOpeartionType.Write, EApplicationType.WebSite, EApplicationType.Admin, EApplicationType.DataProcessingClient, EApplicationType.ConfigAdminDesktop);

            // Each tuple holds the user, the plain password from the request, and the previously
            // stored password hash and login. The scheduler and file processor updates below
            // receive these tuples.
            var changedUsers = new List<Tuple<InsightUser, string, string, string>>();
            foreach (InsightUser user in objects.OfType<InsightUser>())
            {
                // The plain text is kept before hashing, because the hash replaces it on the
                // object and later consumers need the original value.
                var oldPassword = user.Password;
                if (!string.IsNullOrEmpty(oldPassword))
                {
                    // UserType is set before hashing because it is an input to GetHash together
                    // with the user id. The resulting hash therefore depends on it.
                    user.UserType = (int)EUserType.Standard;
                    user.Password = CryptoManager.GetHash(oldPassword, user.Id, user.UserType);
                }

                // A null result means the user is new. Because hashing already happened, the
                // comparisons below are hash against hash.
                var savedUser = this._serviceProvider.LoginService.GetObject(sessionId, typeof(InsightUser).Name, user.Id,
                           tenantId) as InsightUser;
                if (savedUser != null)
                {
                    //the user is being edited: check if password was been changed
                    if (!string.IsNullOrEmpty(user.Password) || savedUser.Password != user.Password)
                    {
                        // This log line fires whenever the incoming user carries a non-empty
                        // password or differs from the stored one.
                        Logger.InfoFormat("Password for the user '{0}' has been canged.", user.Login);
                    }
                    if (savedUser.Login != user.Login)
                    {
                        Logger.InfoFormat("Login for the user '{0}' has been canged.", user.Login);
                    }
                    // Only edited users with a different password hash or login are queued for
                    // propagation. New users are never added here.
                    if (savedUser.Password != user.Password || savedUser.Login != user.Login) //the password or the login has been changed
                    {
                        changedUsers.Add(new Tuple<InsightUser, string, string, string>(user, oldPassword, savedUser.Password, savedUser.Login));
                    }
                }

                // && binds tighter than ||, so the timestamp is set for new users, or when the
                // change frequency changed to something other than None. Example: an existing user
                // going from Monthly to None keeps the old LastChangeTime.
                if (savedUser == null || savedUser.PasswordChangeFrequency != user.PasswordChangeFrequency && user.PasswordChangeFrequency != EPasswordChangeFrequency.None)
                {
                    // DateTime.Now records local server time.
                    user.LastChangeTime = DateTime.Now;
                }
            }

            foreach (var connection in objects.OfType<Connection>())
            {
                // Connections without a Connections list are skipped. Each present entry has its
                // connection string restored before the save.
                if(connection.Connections!= null)
                    connection.Connections.ForEach(information => information.Connection.RestoreConnectionString());
            }

            // Persisting comes first, so the change check and the password propagation below see
            // the saved state. If the save throws, none of the later steps run.
            this._serviceProvider.LoginService.SaveObjects(sessionId, objects, tenantId);

            this._serviceProvider.CheckGlobalObjectChanges(sessionId, objects.ToArray(), tenantId);

            this._serviceProvider.SchedulerProvider.ChangePassword(sessionId, changedUsers); //change user schedulers
            this._serviceProvider.ChangeFileProcessorPassword(sessionId, changedUsers);

            // The SQL function cache is refreshed only when the batch contained at least one
            // SQLFunctionDocument.
            if (objects.OfType<SQLFunctionDocument>().Any())
            {
                this._serviceProvider.LoginService.RefreshSqlFunctionCache(sessionId, tenantId);
            }
        }

        public List<NamedUserInfo> GetAllNamedUsers(Guid sessionId, string tenantId = null)
        {
            // Admin-only listing. The tenantId is passed through unresolved.
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);
            return _serviceProvider.LoginService.GetAllNamedUsers(sessionId, tenantId);
        }

        public void AddUsersToRejected(Guid sessionId, List<string> ids)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);
            _serviceProvider.LoginService.AddUsersToRejected(sessionId, ids);
        }

        public void AddUsersToAdmitted(Guid sessionId, List<string> ids)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);
            _serviceProvider.LoginService.AddUsersToAdmitted(sessionId, ids);
        }

        /// <summary>
        /// Returns EApplicationType.Unknown when no session is found for the id, rather than
        /// throwing.
        /// </summary>
        private EApplicationType GetAppType(Guid sessionId)
        {
            EApplicationType appType = EApplicationType.Unknown;
            var session = _serviceProvider.GetSession(sessionId);
            if (session != null)
            {
                appType = session.ApplicationType;
            }

            return appType;
        }

        public DocumentReference DeleteGlobalObjectById(Guid sessionId, string objectType, Guid id, string tenantId = null)
        {
            var token = new ComponentToken(sessionId);
            // Authorization uses the caller-supplied tenantId. The effective tenant is resolved
            // only afterwards.
            _serviceProvider.CheckStatus(token, tenantId, objectType, EOpeartionType.Write,
                EApplicationType.WebSite, EApplicationType.Admin, EApplicationType.ConfigAdminDesktop, EApplicationType.DataProcessingClient);
            
            tenantId = GetTenantId(sessionId, tenantId);

            // In multi-tenant mode, ExternalProgram documents are deleted through the tenant admin
            // provider as the current user. That result never carries references.
            if (this._serviceProvider.LoginService.IsMultiTenantMode && objectType == "ExternalProgram")
            {
                var user = this._serviceProvider.GetCurrentUser(token, false);
                this._serviceProvider.LoginService.TenantAdminProvider.DeleteDocument(token, id, user);
                return new DocumentReference() { CurrentDocumentId = id };
            }
            
            
            var globalObject = _serviceProvider.LoginService.GetObject(sessionId, objectType, id, tenantId);
            // project is non-null only for ProjectDefinition deletions. It drives both the plan
            // cleanup and the CheckForProject call after the delete.
            var project = objectType == typeof(ProjectDefinition).Name ? globalObject : null;
            try
            {
                var projDef = project as ProjectDefinition;
                if (projDef != null)
                {
                    // Failures from the project's metadata database (IxbeDorDBException, or a
                    // version mismatch from DBVersion.Check) are swallowed. The definition is
                    // still deleted, only without removing its Staging scheduler plans.
                    try
                    {
                        var projectDocument = this._serviceProvider.GetProjectDefinition(token, projDef.ProjectId);
                        // The metadata database version is checked before touching scheduler
                        // plans. A mismatch skips straight past DeleteProjectPlans.
                        DBVersion.Check(projectDocument.MetaConnection, EDBType.IxbeDorData);
                        this._serviceProvider.SchedulerProvider.DeleteProjectPlans(sessionId, projDef, SchedulerPlanType.Staging);
                    }
                    catch (IxbeDorDBException)
                    {
                    }
                    catch (DbVersionException)
                    {
                    }
                }

                // Throws DocumentConstraintException or a DocumentDeletingFault when other
                // documents still reference the object. Both are turned into a result below.
                _serviceProvider.LoginService.DeleteObjectById(sessionId, objectType, id, tenantId);

                if (project != null)
                {
                    // Runs only after a successful delete, so a blocked delete never reaches
                    // CheckForProject.
                    _serviceProvider.CheckForProject(sessionId, new[] {project}, true, tenantId);
                }
            }
            catch (DocumentConstraintException exc)
            {
                // The referencing items are copied into a list on the returned reference, and
                // CurrentDocumentId is set to the id that could not be deleted.
                var items = exc.ReferenceItems;
                var reference = new DocumentReference
                {
                    CurrentDocumentId = id,
                    References = items.ToList()
                };
                return reference;
            }
            catch (FaultException<DocumentDeletingFault> fdf)
            {
                // A fault coming back over WCF is handled the same way as the local constraint
                // exception, using the references carried in its detail.
                var items = fdf.Detail.References;
                var reference = new DocumentReference
                {
                    CurrentDocumentId = id,
                    References = items.ToList()
                };
                return reference;
            }
            // null signals a successful delete with no blocking references. The ExternalProgram
            // branch above returns a reference with no References set.
            return null;
        }

        public void DeleteGlobalObjects(Guid sessionId, List<InsightObject> objects, string tenantId = null)
        {
            var token = new ComponentToken(sessionId);
            // As in SaveGlobalObjects, every object's category must be writable by the caller.
            _serviceProvider.CheckStatus(token, tenantId, objects.Select(DocumentHandler.GetCategory), 
                EOpeartionType.Write, EApplicationType.WebSite, EApplicationType.Admin, EApplicationType.ConfigAdminDesktop, EApplicationType.DataProcessingClient);
            foreach (var insightObject in objects)
            {
                // The tenant is resolved again for each object. Deletion stops at the first object
                // that throws, and earlier deletions are not rolled back.
                _serviceProvider.LoginService.DeleteObject(sessionId, insightObject, GetTenantId(sessionId, tenantId));
            }
        }

        public void RemoveInsightLog(Guid sessionId, DateTime olderThan, string tenantId = null)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId), EApplicationType.Admin);
            // Admin-only. Log entries older than olderThan are removed for the given tenant.
            _serviceProvider.LoginService.RemoveInsightLog(sessionId, olderThan, tenantId);
        }
        
        public void SendTestEMail(ComponentToken token, EMailNotificationsSettings emailSettings, string eMailAddress, string tenantId = null)
        {
            // Admin-only. The settings come from the caller, so they can be tested before they are
            // saved.
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);
            this._serviceProvider.SendTestEMail(token, emailSettings, eMailAddress, tenantId);
        }

        #endregion

        public GuideSection[] GetGuideData(ComponentToken token, List<string> categories)
        {
            // Restricted to the website client.
            _serviceProvider.CheckStatus(token, EApplicationType.WebSite);
            return _serviceProvider.DocumentProvider.GetGuideData(token, categories);
        }

        public IEnumerable<ItemInfo> GetDirectoryItems(ComponentToken token, string directory, bool includeFiles, string[] ext, EStorageContainerType container)
        {
            // CheckStatus returns the caller's application type, which CheckFileRight then uses to
            // decide access to the container.
            var appType = _serviceProvider.CheckStatus(token, EApplicationType.WebSite, EApplicationType.Admin, EApplicationType.ConfigAdminDesktop);

            // The listing and DeleteUploadedFile both pass true as the last CheckFileRight
            // argument, while UploadFile passes false.
            _serviceProvider.CheckFileRight(token, container, appType, true);
           
            return _serviceProvider.DocumentProvider.GetDirectoryItems(token, directory, includeFiles, ext, container);
        }

        public string UploadFile(ComponentToken token, byte[] uploadData, string fileName, bool appendData, EStorageContainerType container, bool expectEncriptedConnection=false)
        {
            // DataProcessingClient may upload, but it is not in the allowed list for listing or
            // deleting files.
            var appType = _serviceProvider.CheckStatus(token, EApplicationType.WebSite, EApplicationType.Admin, EApplicationType.ConfigAdminDesktop, EApplicationType.DataProcessingClient);

            _serviceProvider.CheckFileRight(token, container, appType, false); 
            
           
            
            // The stored file name returned here may differ from fileName. It is what goes into
            // the connection string.
            var sfileName = _serviceProvider.UploadFile(token, uploadData, fileName, appendData, container);
            // Without the flag the caller just gets the stored name. With it, the caller gets an
            // encrypted Excel OLE DB connection string instead.
            if (!expectEncriptedConnection)
                return sfileName;
            var connectionParameters = new Dictionary<string, string>();
            connectionParameters.Add("File", sfileName);
            var arguments = new List<string>();
            // The provider fills arguments while building a format template with the "File"
            // parameter. String.Format then substitutes those arguments into the template.
            var connectionString = ConnectionManager.GetProvider(new ConnectionInformation("Excel","oledb","")).ConstructConnectionString(connectionParameters, arguments);
            var strConnection = String.Format( connectionString,arguments.ToArray());
            return CryptoManager.Crypt(strConnection);
        }

        public bool IsFileExist(ComponentToken token, string fileName, EStorageContainerType container)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.WebSite, EApplicationType.Admin, EApplicationType.ConfigAdminDesktop, EApplicationType.DataProcessingClient);
            // Checks existence in the given container for any of the four allowed client types.
            return _serviceProvider.IsFileExist(token, fileName, container);
        }

        public void DeleteUploadedFile(ComponentToken token, string fileName, EStorageContainerType container)
        {
            var appType = _serviceProvider.CheckStatus(token, EApplicationType.WebSite, EApplicationType.Admin, EApplicationType.ConfigAdminDesktop);

            _serviceProvider.CheckFileRight(token, container, appType, true);
            // The file is removed only after the same right check used for listing.
            _serviceProvider.DeleteUploadedFile(token, fileName, container);
        }

        public MetricData GetMetricData(ComponentToken token, Guid metricId, string metricName, DateTimeInterval interval, long maxCount)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.WebSite);

            // The metric is identified by both id and name, and the values are restricted to the
            // given interval.
            var identifier = new Identifier(metricId, metricName);
            var filter = new DateFilter(interval);

            var provider = _serviceProvider.DocumentProvider;

            // Columns and values are loaded in two separate provider calls. maxCount is cast to
            // int, which is exact only up to int.MaxValue.
            return new MetricData
            {
                Columns = provider.LoadKpiColumns(token, identifier), 
                Values = provider.LoadKpiValues(token, identifier, filter, (int)maxCount)
            };
        }

        public List<GlobalPlanProjectDimension> GetGlobalPlanProjectDimensions(ComponentToken token, Guid manifestId, Guid[] filterdObjects)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);
            try
            {
                // Exceptions are logged and rethrown with throw;, so the caller sees the original
                // exception and stack trace.
                return GlobalPlanServiceHelper.GlobalPlanProjectDimensions(_serviceProvider, token, manifestId, filterdObjects);
            }
            catch (Exception ex)
            {
                WebServiceProvider.Log("Could not get global plan project dimensions.", ex, ELogMessageType.Error);
                throw;
            }
        }

        public List<ProjectDocumentReference> GetGlobalPlanProjectDocuments(ComponentToken token, Guid manifestId, Guid[] filterdObjects)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);
            try
            {
                // Same log-and-rethrow pattern as GetGlobalPlanProjectDimensions.
                return GlobalPlanServiceHelper.GlobalPlanProjectDocuments(_serviceProvider, token, manifestId, filterdObjects);
            }
            catch (Exception ex)
            {
                WebServiceProvider.Log("Could not get global plan project documents.", ex, ELogMessageType.Error);
                throw;
            }
        }

        public OptimizationAnalysisInfo StartManifestAnalisys(ComponentToken token, string[] dimensions, DateTimeRange dateTimeRange, Guid[] filterObjects, bool ignoreAnalyzed)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);
            
            try
            {
                var session = this._serviceProvider.GetSession(token.SessionId);
                var project = this._serviceProvider.GetProject(token.ProjectId, token.SessionId);
                var log = this._serviceProvider.DataProcessingService.Log;
                // The project id from the token scopes which recorded dimensions and object plans
                // count as already analyzed.
                var configId = token.ProjectId;

                // With ignoreAnalyzed, the single stored NodeOptimizationPlan is loaded, and
                // SingleOrDefault throws if more than one exists. Otherwise an empty plan is used,
                // so nothing is excluded.
                var config = ignoreAnalyzed ? _serviceProvider.LoginService.GetAllObjects<NodeOptimizationPlan>(token.SessionId, true).SingleOrDefault(): null;

                if (config == null)
                { 
                    config = new NodeOptimizationPlan();
                }
            
                // These queries are lazy. They are evaluated only when StartAnalysis receives the
                // materialized lists.
                var analyzedDimensions = from dimension in config.Dimensions 
                    where (dimension.ProjectId == configId) 
                    select dimension.DimensionId;

                // Object plans of this project are resolved against the loaded project. Entries
                // that do not resolve (no value) are dropped before their ids are passed on.
                var analyzedObjects = from plan in config.ObjectPlans where (plan.DocumentReference.ProjectId == configId) select project.ResolveObject(ObjectId.Create(plan.DocumentReference));
                // Only dimensions not yet analyzed are sent. Example: requested A, B, C with A
                // recorded for this project gives B and C.
                var unanalyzedDimensions = dimensions.Except(analyzedDimensions);

                // The query timeout comes from the data processing settings instance.
                var analyzerConfig = new AnalyzerConfig(DataProcessingSettings.OptimizationAnalyzerQueryTimeout(DataProcessingSettings.Instance));
                return AnalyzerProvider.Instance.StartAnalysis(analyzerConfig, session.User.Name, project, unanalyzedDimensions.ToList(), filterObjects, analyzedObjects.Where(a=>a.HasValue).Select(a=>a.Value.Id).ToList(), dateTimeRange, log);
            }
            catch (Exception ex)
            {
                WebServiceProvider.Log("Could not analyze nodes.", ex, ELogMessageType.Error);
                throw;
            }
        }

        public OptimizationAnalysisInfo StopManifestAnalysis(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);

            // AnalyzerProvider.Instance holds the analysis state for the process, so stopping is
            // not tied to the project in the token.
            return AnalyzerProvider.Instance.StopAnalysis();
        }

        public OptimizationAnalysisInfo GetManifestAnalysisStatus(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.Admin);

            // Returns the status of the same AnalyzerProvider.Instance that StartManifestAnalisys
            // started.
            return AnalyzerProvider.Instance.GetAnalysisStatus();
        }

        public PreviewTemplateDS PreviewTemplateFile(ComponentToken token, ParsingTemplateDS templateDs)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.WebSite);

            // A new DataService is created for each call, and the preview work is delegated to it.
            var provider = new DataService();
            return provider.PreviewTemplateFile(token, templateDs);
        }
       

        public List<string> GetSheetNames(ComponentToken token, EStorageContainerType container, string filename)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.WebSite);
            var dataService = new DataService();
            // Sheet names are read from the Staging container whatever container value is passed
            // in. The result is copied into a list.
            return dataService.GetSheetNames(token, EStorageContainerType.Staging, filename).ToList();
        }

        public DataSource GetStagingDataSource(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.WebSite);
            // A data access manager is built for the token, and the staging data source is taken
            // from it.
            var dataAccess = CreateDataAccessManager(token);
            return dataAccess.GetStagingDataSource();
        }
    }
}
