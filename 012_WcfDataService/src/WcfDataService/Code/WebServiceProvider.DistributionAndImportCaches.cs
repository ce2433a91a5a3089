/*
 * Keeps scheduler plans and alert distribution in step with a tenant's distribution options,
 * checks user rights for selecting or uploading files, reads and writes dashboard settings, and
 * supplies import caches with throttled progress updates. UpdatePlansAndDistribution walks the
 * tenant's scheduler projects, re-registers scheduled execution plans and then passes the stored
 * DistributionOptions to CheckForDistribution. CheckForDistribution refreshes the alert
 * distributor, schedules reports and alerts for listed projects and deletes plans for projects no
 * longer listed. A project is scheduled or cleaned up in CheckForDistribution only when
 * CheckProjectVersion finds its database at the expected version. Import caches are in-memory
 * fields unless load balancing is enabled, in which case a database-backed cache is built per
 * call, and UpdateProgress writes into whichever cache GetImportCache returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
using System.Web.Security;

using Ixbedor.Insight.DocumentServiceClient;

using log4net;
using Catfood.Shapefile;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DataService.Code;
using IxbeDor.Insight.DataService.Code.InsightService;
using IxbeDor.Insight.DataService.Code.ReportGenerator;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage;

using WcfDataService.Code.AlertsDistribution;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code
{
    public partial class WebServiceProvider : IServiceProvider, IDisposable, IProgramType
    {
        /// <summary>
        /// Only the first DistributionOptions among the objects is used; with none present nothing
        /// happens. Three passes follow: schedule enabled reports for each project in
        /// ReportsDistributionProjects, schedule all alert documents for each project in
        /// AlertsDistributionProjects, then for every scheduler project delete report-source or
        /// alert plans when the project is missing from the matching list. Example: a project
        /// listed only for alerts gets its alert plans scheduled and its ScheduleSourcePlan plans
        /// deleted.
        /// </summary>
        public void CheckForDistribution(Guid sessionId, InsightObject[] objects, string tenantId)
        {
            var distro = objects.FirstOrDefault(o => o is DistributionOptions) as DistributionOptions;
            if (distro != null)
            {
                // The alert distributor for this tenant and session picks up the new options
                // before any plans are scheduled.
                AlertDistributor.GetInstance(tenantId, sessionId).Refresh(distro);
            }
            if (distro != null)
            {
                foreach (var projectId in distro.ReportsDistributionProjects)
                {
                    var token = new ComponentToken(sessionId, projectId);
                    // Projects that can't be loaded or whose database version doesn't match are
                    // skipped without an error reaching the caller.
                    if (CheckProjectVersion(token))
                    {
                        var allReports = DocumentProvider.GetRepository(token).GetAllDocuments<ReportSchedule>();
						// Plans are scheduled only when at least one report counts as enabled; the
						// same filter runs again to build the list handed to the scheduler.
						if (allReports.Any(IsReportEnabled))
						{
							_schedulerProvider.ScheduleExecutionPlan(token, allReports.Where(IsReportEnabled).ToList<IIdentifiable>());
						}
                    }
                }
                foreach (var projectId in distro.AlertsDistributionProjects)
                {
                    var token = new ComponentToken(sessionId, projectId);
                    if (CheckProjectVersion(token))
                    {
                        var allAlerts = DocumentProvider.GetRepository(token).GetAllDocuments<BaseAlertDocument>();
                        // Unlike reports, every alert document is scheduled, with no enabled
                        // filter.
                        if (allAlerts.Length > 0)
                        {
                            _schedulerProvider.ScheduleExecutionPlan(token, allAlerts.ToList<IIdentifiable>());
                        }
                    }
                }
                // Guid.Empty as project id gives a token with no project for listing the tenant's
                // scheduler projects. Removal runs only for projects that pass the version check,
                // so projects at another version keep their plans.
                foreach (var project in GetAllProjectForScheduler(new ComponentToken(sessionId, Guid.Empty), tenantId))
                {
                    var token = new ComponentToken(sessionId, project.ProjectId);

                    if (CheckProjectVersion(token))
                    {
                        if (!distro.ReportsDistributionProjects.Contains(project.ProjectId))
                        {
                            _schedulerProvider.DeleteProjectPlans(sessionId, project, SchedulerPlanType.ScheduleSourcePlan);
                        }
                        if (!distro.AlertsDistributionProjects.Contains(project.ProjectId))
                        {
                            _schedulerProvider.DeleteProjectPlans(sessionId, project, SchedulerPlanType.AlertsDistributionPlan);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A report counts as enabled when its flag is set, or regardless of the flag when it is a
        /// process summary, chart export or ordered report. Example: a ChartExport schedule with
        /// Enabled false still returns true and is scheduled.
        /// </summary>
        private static bool IsReportEnabled(ReportSchedule r)
        {
            return r.Enabled || r.ReportType == ReportType.ProcessSummary
                || r.ReportType == ReportType.ChartExport || r.ReportType == ReportType.OrderedReport;
        }

        /// <summary>
        /// Returns true only when the project loads and its meta database reports the same version
        /// as the one expected for project databases. Any exception is logged and turned into
        /// false, so callers skip the project instead of failing.
        /// </summary>
        private bool CheckProjectVersion(ComponentToken token)
        {
            try
            {
                var project = DocumentProvider.GetProject(token);
                return project != null && DBVersion.GetVersionByType(EDBType.ProjectDB) ==
                       DBVersion.GetCurrentVersion(project.MetaConnection);
            }
            catch (Exception e)
            {
                Log("Can't check project version", e, ELogMessageType.Error);
                return false;
            }
        }

        /// <summary>
        /// For each project the database version is checked first; IxbeDorDBException or
        /// DbVersionException is logged at debug level and the loop moves to the next project, so
        /// one bad project doesn't stop the rest. Inactive tenants lose all plans of every kind;
        /// active tenants with a valid licence get their scheduled plans re-registered and
        /// distribution rechecked.
        /// </summary>
        public void UpdatePlansAndDistribution(ComponentToken token, Tenant tenant)
        {
            foreach (var project in GetAllProjectForScheduler(token, tenant.TenantId))
            {
                try
                {
                    var sessionId = token.SessionId;
                    var session = GetSession(sessionId);
                    // Throws DbVersionException when the version differs, which the catch below
                    // turns into a skip of this project.
                    DBVersion.Check(GetProjectDefinition(token, project.ProjectId).MetaConnection, EDBType.ProjectDB);

                    if (!tenant.IsActive)
                    {
                        SchedulerProvider.DeleteProjectPlans(sessionId, project, SchedulerPlanType.All);
                    }
                    else
                    {
                        // A licence failure is only logged at debug level; the project then keeps
                        // whatever plans it had, since neither scheduling nor deletion runs for
                        // it.
                        var licenseIsOk = false;

                        try
                        {
#pragma warning disable 618
                            LoginService.LicenseProvider.CheckLicence(tenant.TenantId);
#pragma warning restore 618
                            licenseIsOk = true;
                        }
                        catch (Exception e)
                        {
                            Log(e.Message, e, ELogMessageType.Debug);
                        }

                        if (licenseIsOk)
                        {
							// Only plans marked Scheduled whose scheduling type isn't Off are
							// passed to the scheduler.
							var scheduledExecutionPlans = GetProjectHolder(new ComponentToken(sessionId, project.Id)).Work
                                .GetAllDocuments<ExecutionPlan>()
                                .Where(plan => plan.Scheduled && plan.Scheduling.SheduleType != SchedulingType.Off)
                                .ToList<ExecutionPlan>();
                            SchedulerProvider.ScheduleExecutionPlan(
                                new ComponentToken(sessionId, project.ProjectId),
                                scheduledExecutionPlans.OfType<IIdentifiable>().ToList());
                            
                            // The tenant's DistributionOptions is loaded or created from storage
                            // and fed through CheckForDistribution as if it were a changed object.
                            // This sits inside the project loop, so the full distribution check
                            // repeats once per project with a valid licence.
                            var distributionOptions = LoginService.GetStorage(session.User, tenant.TenantId).LoadOrCreateDocument<DistributionOptions>();
                            CheckForDistribution(sessionId, new InsightObject[] { distributionOptions }, tenant.TenantId);
                        }
                    }
                }
                catch (IxbeDorDBException e)
                {
                    Log(e.Message, e, ELogMessageType.Debug);
                }
                catch (DbVersionException e)
                {
                    Log(e.Message, e, ELogMessageType.Debug);
                }
            }
        }
		/// <summary>
		/// Builds file path settings from the project and its tenant folder, loads the shapefile
		/// through them and returns the metadata field names of its first shape, or an empty list
		/// when the file holds no shapes.
		/// </summary>
		public List<string> GetShapefileMetaFields(ComponentToken token, string fileName)
		{
			var projectHolder = DocumentProvider.GetHolder(token);
			var provider = GlobalServiceProvider.GetService<ITenantFolderProvider>();
			var settings = FilePathSettings.Create(
					projectHolder.Project,
					provider.GetFolderForTenant(projectHolder.Project.TenantId));
 
			var shapefile = ShapefileHelper.LoadShapefile(fileName, settings);

			return shapefile.Count > 0 ?
				shapefile.First().GetMetadataNames().ToList() :
				new List<string>(0);
		}

        /// <summary>
        /// Clears data reader cache for custom calendar
        /// </summary>
        /// <param name="objects">Changed project's objects</param>
        private void CheckForCustomCalendar(IEnumerable<InsightObject> objects)
        {
            // A null collection is rejected before anything is read or cleared.
            if (objects == null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            var calendars = objects.OfType<CalendarObject>().ToList();

            // Clear ReadersCache for reloading with new properties
            if (DataProcessingSettings.IsReadersCacheEnabled(DataProcessingSettings.Instance) && calendars.Any())
            {
                if (DataProcessingService.Log.IsVerboseEnabled())
                {
                    DataProcessingService.Log.Print("Clear cache for calendars: {0}.", string.Join(", ", calendars.Select(item => $"{item.Name} ({item.Id})")));
                }

                // Removes every cached reader whose parameters, either ReaderParameters or
                // ProcessReaderParameters, reference one of the changed calendars by id or name.
                // Entries with other parameter types, or with no custom calendar, stay cached.
                ReadersCache.Clear<object>(parameters =>
                {
                    CustomCalendar calendarInReader = null;

                    var readerParameters = parameters as ReaderParameters;
                    if (readerParameters != null)
                    {
                        calendarInReader = readerParameters.CustomCalendar;
                    }
                    else
                    {
                        var processReaderParameters = parameters as ProcessReaderParameters;
                        if (processReaderParameters != null)
                        {
                            calendarInReader = processReaderParameters.CustomCalendar;
                        }
                    }

                    return calendarInReader != null && calendars.ContainsIdOrName(calendarInReader.ObjectId.Id, calendarInReader.ObjectId.Name);
                });
            }
        }

        /// <summary>
        /// Generates a report and distributes it.
        /// </summary>
        /// <param name="token">Component token.</param>
        /// <param name="reportId">Id of the generating report.</param>
        /// <param name="projectId">Project id of the generating report.</param>
        /// <param name="instanceId">Scheduled execution instance id.</param>
        /// <param name="dimensionFilterValue">Dimension value saved in report job.</param>
        public void GenerateAndDistributeReport(ComponentToken token, Guid reportId, Guid projectId,
            string instanceId, DimensionFilterValue dimensionFilterValue, string tenantId)
        {
            // A new distributor is built for each call with a token switched to the report's
            // project while keeping the caller's session.
            new ReportDistributor(this, new ComponentToken(token.SessionId, projectId), tenantId)
                .GenerateAndDistribute(reportId, projectId, instanceId, dimensionFilterValue);
        }

        /// <summary>
        /// Gets report dimension values.
        /// </summary>
        /// <param name="token">Component token.</param>
        /// <param name="reportId">Id of the generating report.</param>
        /// <param name="projectId">Project id of the generating report.</param>
        /// <returns>Returns list of report dimension values.</returns>
        public List<DimensionFilterValue> GetReportDimensionValues(ComponentToken token, Guid reportId, Guid projectId, string tenantId)
        {
            return new ReportDistributor(this, new ComponentToken(token.SessionId, projectId), tenantId)
                .GetDimensionValues(reportId, projectId);
        }

        /// <summary>
        /// Sends notifications according to all alerts that was scheduled to execution at this time
        /// </summary>
        public void ProcessAlerts(ComponentToken token, Guid projectId)
        {
            // No tenant id is passed here, unlike ProcessAlert, so the distributor instance is
            // obtained with a null tenant.
            AlertDistributor.GetInstance(null, token.SessionId).ProcessAlerts(projectId);
        }
        public void ProcessAlert(ComponentToken token, Guid alertId, Guid projectId, string tenantId)
        {
            AlertDistributor.GetInstance(tenantId, token.SessionId).ProcessAlert(alertId, projectId);
        }

        /// <summary>
        /// Returns one string per requested name, in the same order as the names. Four names read
        /// from the DashboardSettings document, which is reloaded for each name;
        /// TenantAdminPasswordExpiration is read from stored properties, defaults to "0" when
        /// unset, and is served only to a tenant admin. Any other name, or that one for a
        /// non-admin, throws and no partial list is returned.
        /// </summary>
        public List<string> GetSettings(Guid sessionId, List<string> names, string tenantId = null)
        {
            var session = GetSession(sessionId);
            var storage = LoginService.GetStorage(sessionId, tenantId);

            var result = new List<string>();
            foreach (var name in names)
            {
                if (name == "HighAvailabilityEnabled")
                {
                    var dashboardSettings = storage.LoadOrCreateDocument<DashboardSettings>();
                    result.Add(dashboardSettings.HighAvailabilityEnabled.ToString());
                }
                else if (name == "InsightLocale")
                {
                    var dashboardSettings = storage.LoadOrCreateDocument<DashboardSettings>();
                    result.Add(dashboardSettings.InsightLocale);
                }
                else if (name == "AllowFullPath")
                {
                    var dashboardSettings = storage.LoadOrCreateDocument<DashboardSettings>();
                    result.Add(dashboardSettings.AllowFullPath.ToString());
                }
                else if (name == "UseDefaultProjectToAuthenticate")
                {
                    var dashboardSettings = storage.LoadOrCreateDocument<DashboardSettings>();
                    result.Add(dashboardSettings.UseDefaultProjectToAuthenticate.ToString());
                }
                else if (name == "TenantAdminPasswordExpiration" && session.User.IsTenantAdmin)
                {
                    result.Add(PropertyManager.GetProperty("TenantAdminPasswordExpiration", storage.ConnectionInformation) ?? "0");
                }
                else
                {
                    throw new Exception($"Settings with name '{name}' not supported");
                }
            }
            return result;
        }

        /// <summary>
        /// Applies every pair to one DashboardSettings document and saves it once at the end, so an
        /// unknown key or a value bool.Parse rejects throws before the save and none of the
        /// document changes are stored. The password expiration value goes through PropertyManager
        /// as soon as its key is reached, not with the document. InsightLocale needs no admin
        /// check.
        /// </summary>
        public void SaveSettings(Guid sessionId, string tenantId, Dictionary<string, string> namesValues)
        {
            // The tenant-admin role is required only in multi-tenant mode; otherwise the check
            // passes for any user.
            void checkTenantAdmin(Session s, string name)
            {
                if (_instance.LoginService.IsMultiTenantMode && !s.User.IsTenantAdmin)
                {
                    throw new Exception($"Only tenants admin can save '{name}' settings");
                }
            }
            
            var session = GetSession(sessionId);
            var storage = LoginService.GetStorage(sessionId, tenantId);
            var dashboardSettings = storage.LoadOrCreateDocument<DashboardSettings>();

            foreach (var p in namesValues)
            {
                if (p.Key == "HighAvailabilityEnabled")
                {
                    checkTenantAdmin(session, p.Key);
                    dashboardSettings.HighAvailabilityEnabled = bool.Parse(p.Value);
                }
                else if (p.Key == "InsightLocale")
                {
                    dashboardSettings.InsightLocale = p.Value;
                }
                else if (p.Key == "AllowFullPath")
                {
                    checkTenantAdmin(session, p.Key);
                    dashboardSettings.AllowFullPath = bool.Parse(p.Value);
                }
                else if (p.Key == "UseDefaultProjectToAuthenticate")
                {
                    checkTenantAdmin(session, p.Key);
                    dashboardSettings.UseDefaultProjectToAuthenticate = bool.Parse(p.Value);
                }
                else if (p.Key == "TenantAdminPasswordExpiration" && session.User.IsTenantAdmin)
                {
                    checkTenantAdmin(session, p.Key);
                    PropertyManager.SetProperty("TenantAdminPasswordExpiration", p.Value, storage.ConnectionInformation);
                    // Changing the expiration also records the current local time as the last
                    // admin password change.
                    PropertyManager.SetDateTimeProperty("AdminPasswordLastChangeTime", DateTime.Now, storage.ConnectionInformation);
                }
                else
                {
                    throw new Exception($"Settings with name '{p.Key}' not supported");
                }
            }
            storage.SaveDocument(dashboardSettings, session.User);
        }

        /// <summary>
        /// For each filter, loads the parameter document by its dimension id; missing documents or
        /// ones that aren't a Parameter are skipped. A dimension id that isn't a valid GUID string
        /// makes the Guid constructor throw and stops the remaining filters.
        /// </summary>
        public void SaveParameters(ComponentToken token, List<DimensionFilterValues> parameterFilters)
        {
            parameterFilters.ForEach(parameter =>
            {
                var parameterDim = DocumentProvider.LoadDocument(token, new Guid(parameter.DimensionId), string.Empty) as Parameter;
                if (parameterDim != null)
                {
                    // Only the first value counts; when its id is present it is parsed into the
                    // parameter's value type as the new default. The document is saved even when
                    // no value was given, leaving the default unchanged.
                    var value = parameter.Values.FirstOrDefault();
                    if (!string.IsNullOrEmpty(value?.Id))
                        parameterDim.DefaultValue = ValueParser.Parse(value.Id, parameterDim.ValueType);
                    DocumentProvider.SaveDocument(token, parameterDim, true);
                }
            });
        }

        /// <summary>
        /// Runs a chain of checks and throws on the first failure, so all must pass. Every type
        /// except geo database project files needs the general select or upload right; most types
        /// then need the full project right; finally the switch adds a rule per storage type.
        /// Example: a ServerFile upload needs the upload right, the full right on the current
        /// project and the right checked in the ServerFile case.
        /// </summary>
        public void CheckFileRight(ComponentToken token, EStorageContainerType storageType, EApplicationType type, bool canSelectFile)
        {
            var user = GetCurrentUser(token);
            // Used only to word the error messages.
            var right = canSelectFile ? "select" : "upload";

            if (storageType != EStorageContainerType.GeoDatabaseProjectFile)
            {
                // The right id checked depends on canSelectFile: one id for selecting, another for
                // uploading.
                CheckAndThrow(user, canSelectFile ? "7c64a448-c3f6-4801-b3cf-46ce0fe092fc" : "59533d44-ff7d-4974-9b09-ca5becaccf98", $"The user has no rights to {right} the file");
            }

            // Every type except schema, dashboard and geo database project files requires
            // the full (not read-only) right on the current project. Having no right at all also fails.
            if (storageType != EStorageContainerType.ProjectSchemaFile && storageType != EStorageContainerType.ProjectDashFile && storageType != EStorageContainerType.GeoDatabaseProjectFile)
            {
                // CheckRight(false) is the full, not read-only, check on the right keyed by the
                // current project id.
                var right1 = user.GetRight(token.ProjectId.ToString());
                if (!right1.CheckRight(false))
                {
                    throw new Exception($"The user has no rights to {right} the file");
                }
            }

            // Geo database project files are checked against a right keyed by the project id with
            // default arguments instead.
            if (storageType == EStorageContainerType.GeoDatabaseProjectFile)
            {
                CheckAndThrow(user, token.ProjectId.ToString(), $"The user has no rights to {right} the file");
            }

            switch (storageType)
            {
                case EStorageContainerType.ProjectSchemaFile:
                    // Schema files may come only from the two administration application types;
                    // dashboard files below only from the administration SDK.
                    if (type != EApplicationType.Admin && type != EApplicationType.AdministrationSdk)
                    {
                        throw new Exception($"The user has no rights to {right} the file from this type of application");
                    }
                    break;
                case EStorageContainerType.ProjectDashFile:
                    if (type != EApplicationType.AdministrationSdk)
                    {
                        throw new Exception($"The user has no rights to {right} the file from this type of application");
                    }
                    break;
                case EStorageContainerType.ServerFile:
                    CheckAndThrow(user, "21011ce5-d43e-40a5-bb36-5a03f90dfe07", $"The user has no rights to {right} the file");
                    break;
                case EStorageContainerType.ProcessFile:
                    CheckAndThrow(user, "Process", $"The user has no rights to {right} this file type");
                    break;
                case EStorageContainerType.GISDocument:
                    CheckAndThrow(user, "GeoDatabaseDocument", $"The user has no rights to {right} this file type");
                    break;
                case EStorageContainerType.GeoDatabaseProjectFile:
                    // Geo database project files are allowed only from the two view application
                    // types, and also need the right checked here.
                    if (type != EApplicationType.ViewAdministration && type != EApplicationType.View)
                    {
                        throw new Exception($"The user has no rights to {right} the file from this type of application");
                    }
                    CheckAndThrow(user, "0c8B0ada-6a6d-412e-984d-8781129b6e14", $"The user has no rights to {right} the file from Viewer");
                    break;
                case EStorageContainerType.BaseViewReports:
                    // Either of the two rights is enough.
                    if (!user.GetRight("DataSource").CheckRight() && !user.GetRight("RecordDocument").CheckRight())
                    {
                        throw new Exception($"The user has no rights to {right} the file");
                    }
                    break;
                case EStorageContainerType.ParsingTemplates:
                    CheckAndThrow(user, "ParsingTemplateDS", $"The user has no rights to {right} the file");
                    break;
                case EStorageContainerType.ServerConfigurationFiles:
                    CheckAndThrow(user, "ServerDS", $"The user has no rights to {right} the file");
                    break;
                case EStorageContainerType.ManualJobFVSFiles:
                    CheckAndThrow(user, "ManualJob", $"The user has no rights to {right} the file");
                    break;
                // Any storage type not listed above is rejected, even after all earlier checks
                // passed.
                default:
                    throw new ArgumentOutOfRangeException(nameof(storageType));
            }
        }

        /// <summary>
        /// Throws with the given message when the user's right for that key fails its check with
        /// default arguments.
        /// </summary>
        void CheckAndThrow(User user, string right, string message)
        {
            if (!user.GetRight(right).CheckRight())
            {
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Without load balancing one in-memory cache held by this provider is returned for every
        /// caller; with it, a new database-backed cache is built on each call from the connection
        /// chosen for the token.
        /// </summary>
        public ICache<ProjectImportResult> GetImportCache(ComponentToken token, bool projectExists = true)
        {
            if (!LoadBalancingEnabled)
            {
                return _projectImportCache;
            }
            return this.GetDatabaseCache<ProjectImportResult>(token, projectExists);
        }

        /// <summary>
        /// Chooses the cache connection: when the project doesn't exist yet, the connection for the
        /// session's tenant; otherwise the session connection for a token with no project, or the
        /// project's meta connection. Both kinds of cache use CacheTimeout.
        /// </summary>
        private DbCache<TResult> GetDatabaseCache<TResult>(ComponentToken token, bool projectExists = true) where TResult : class
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            if (!projectExists)
            {
                var session = GetSession(token.SessionId);
                return new DbCache<TResult>(LoginService.GetConnectionFromSession(token.SessionId, session.TenantId), CacheTimeout);
            }

            return new DbCache<TResult>(token.ProjectId == Guid.Empty ? LoginService.GetConnection(token.SessionId) : GetProjectDefinition(token, token.ProjectId).MetaConnection, CacheTimeout);
        }

        public ICache<MultiTenantImportResultState> GetMultiTenantImportCache()
        {
            if (!LoadBalancingEnabled)
            {
                return _multiTenantImportCache;
            }
            // Uses the tenant admin connection, so no token is needed.
            return new DbCache<MultiTenantImportResultState>(LoginService.TenantAdminConnection, CacheTimeout);
        }

        public ICache<AdminImportResult> GetAdminImportCache(ComponentToken token)
        {
            if (!LoadBalancingEnabled)
            {
                return _adminImportCache;
            }
            // Admin imports always use the session's tenant connection, as if the project didn't
            // exist.
            return this.GetDatabaseCache<AdminImportResult>(token, false);
        }

        /// <summary>
        /// Does nothing unless needUpdateProgress is set and a result is given. Fields change under
        /// a lock on the result: failure is sticky, since later calls can't clear it; completion is
        /// overwritten on each call; title, maximum, value and version result change only when the
        /// title is non-empty, maximum is positive, value is non-negative or a version result is
        /// given. Example: value -1 with maximum 0 only updates the flags and appends messages.
        /// </summary>
        public void UpdateProgress(ProjectImportResult importResult, string title, int value, bool needUpdateProgress,
                                   int maximum = 0, bool isCompleted = false, bool isFailed = false, 
                                   InsightVersionCheckResult insightVersionCheckResult = null, params string[] messages)
        {
            if (needUpdateProgress && importResult != null)
            {
                lock (importResult)
                {
                    importResult.IsFailed |= isFailed;
                    importResult.IsCompleted = isCompleted;

                    if (!string.IsNullOrEmpty(title))
                    {
                        importResult.ProgressTitle = title;
                    }

                    if (maximum > 0)
                    {
                        importResult.ProgressMaximum = maximum;
                    }

                    if (value >= 0)
                    {
                        importResult.ProgressValue = value;
                    }

                    importResult.Messages.AddRange(messages.ToList());

                    if (insightVersionCheckResult != null)
                    {
                        importResult.InsightVersionCheckResult = insightVersionCheckResult;
                    }
                }

                // Publishing happens outside the lock and may be skipped by throttling.
                UpdateProgress(importResult);
            }
        }

        /// <summary>
        /// Writes the result into the import cache only when it is completed or failed, or when
        /// more than UpdateProgreesMinimumInterval has passed since this provider's last write;
        /// otherwise the change stays only in the object. Completed or failed results always pass
        /// this check, so final states reach the cache.
        /// </summary>
        public void UpdateProgress(ProjectImportResult importResult)
        {
            if (importResult != null &&
                (importResult.IsCompleted || importResult.IsFailed || DateTime.Now - _lastUpdateProgesssTime > UpdateProgreesMinimumInterval))
            {
                Logger.Info("Import progress: " + importResult);
                _lastUpdateProgesssTime = DateTime.Now;
                // The cache is chosen from the result's own token, with the default assumption
                // that the project exists.
                GetImportCache(importResult.Token).Update(importResult.Id, importResult);
            }
        }

        public bool IsAllowFullPath(ComponentToken token)
        {
            return IsAllowFullPath(token.SessionId);
        }

        /// <summary>
        /// Reads AllowFullPath from DashboardSettings loaded or created in storage opened for the
        /// session with an empty tenant string rather than a tenant id supplied by the caller.
        /// </summary>
        public bool IsAllowFullPath(Guid sessionId)
        {
            var tenant = string.Empty;
            var storage = LoginService.GetStorage(sessionId, tenant);
            var dashboardSettings = storage.LoadOrCreateDocument<DashboardSettings>();

            return dashboardSettings.AllowFullPath;
        }
    }
}
