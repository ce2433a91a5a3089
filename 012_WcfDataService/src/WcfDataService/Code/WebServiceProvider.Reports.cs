/*
 * Produces report and view exports for a session and hands them back as temporary files. A report
 * comes either from the caller or from a ReportSchedule document. GetReportViews loads the
 * report's views and rewrites its filters. Then either the PDF path (PrintReport, GetReport) or
 * the spreadsheet path (ExtractToFormattedExcel, ExportToExcel) builds the bytes, logs an export
 * event and stores them through SaveTempFileData, which returns a Guid. ExtractToFormattedExcel
 * can also mail the file. Session and user lookups over LoginService and the ASP.NET cache, plus a
 * logging helper that separates errors from debug output, support these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.Entities.GIT;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataService.Code.ReportGenerator;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
    /// <summary>
    /// WebServiceProvider is used to working with Project and InsightServer dataBaseFunctionalities through web services
    /// </summary>
    public partial class WebServiceProvider : IServiceProvider, IDisposable, IProgramType
    {
        #region Public methods
        /// <summary>
        /// Provides max culturable value for locale and thereby returns it.
        /// </summary>
        /// <returns></returns>
        private string GetViewerLocale(User user, ParametersDictionary parameters, Guid sessionId)
        {
            // Starting empty means that any failure below falls through to the "en-us" default.
            string viewerlocale = string.Empty;
            // The project's localization tables are consulted only when the user has a default
            // project; Guid.Empty means none, and the lookup is skipped.
            if (user.DefaultForPC.ProjectId != Guid.Empty)
            {
                // Any exception from loading the project holder or resolving the locale is
                // swallowed, so a broken default project yields the fallback locale instead of an
                // error.
                try
                {
                    viewerlocale =
                        GetProjectHolder(new ComponentToken(sessionId, user.DefaultForPC.ProjectId)).
                            LocalizationTables.GetUserLocale(parameters.Locales);
                }
                catch (Exception)
                {
                }
            }
            // Covers both the case with no default project and a lookup that returned null or
            // empty.
            if (string.IsNullOrEmpty(viewerlocale))
            {
                viewerlocale = "en-us";
            }
            return viewerlocale;
        }

        #endregion

        #region Project definition

        internal ProjectDefinition GetProjectDefinition(ComponentToken token, Guid projectId)
        {
            // Delegates to the session-id overload and turns a null result into an exception, so
            // callers never receive null; the message carries the missing project id.
            ProjectDefinition projectDefinition = this.GetProjectDefinition(token.SessionId, projectId);
            if (projectDefinition != null)
            {
                return projectDefinition;
            }
            throw new Exception(String.Format("Project with id {0} is not found.", projectId));
        }
        #endregion

        internal long LoadModelChangeTime(Guid sessionId)
        {
            // The last-change time of the session's service cache is returned as ticks, so it can
            // be passed around and compared as a plain long.
            return LoginService.GetServiceCache(sessionId).LastChangedTime.Ticks;
        }

        public Session GetSession(Guid sessionId)
        {
            return LoginService.GetSession(sessionId, false);
        }

        /// <summary>
        /// Returns latest session for user with id provided.
        /// </summary>
        /// <exception cref="UnknownSessionException">If no sessions is found - throws UnknownSessionException</exception>
        /// <param name="userId"></param>
        /// <param name="locale"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public Session GetSessionByTenant(string userId, string locale, string tenantId)
        {
            // Both locals are captured by the lambda below, so a second call to action starts from
            // whatever the first call left in them.
            Session loginSession = null;
            DateTime lastSessionLoginTime = DateTime.MinValue;
            var action =
                new Action(
                    () =>
                    {
                        // Scans every entry in the ASP.NET runtime cache; entries that are not
                        // Session objects become null through the as cast and are skipped.
                        foreach (DictionaryEntry entry in System.Web.HttpRuntime.Cache)
                        {
                            var session = entry.Value as Session;
                            // A match needs the same user id, tenant and locale, a Designer
                            // application type, and a LoginTime later than lastSessionLoginTime,
                            // which is DateTime.MinValue until a match is recorded.
                            if (session != null &&
                                session.User.ID == userId &&
                                session.ApplicationType == EApplicationType.Designer &&
                                session.User.UserCultureInfo.Locale == locale &&
                                lastSessionLoginTime < session.LoginTime &&
                                session.User.TenantId == tenantId
                                )
                            {
                                loginSession = session;
                                lastSessionLoginTime = session.LoginTime;
                                // Leaves the scan on the first match in cache enumeration order;
                                // the remaining cache entries are not examined.
                                return;
                            }
                        }
                    });
            action();
            // When nothing matched and load balancing is enabled, the tenant's sessions are
            // restored through LoginService and the same scan runs a second time.
            if (loginSession == null && LoginService.LoadBalancingEnabled)
            {
                LoginService.RestoreAllSessions(tenantId);
                action();
            }
            // If neither scan found a session, the user id is logged and the caller gets
            // UnknownSessionException with a generic expiry message.
            if (loginSession == null)
            {
                Logger.Error(String.Format("Session not found. UserId= {0}", userId));
                throw new UnknownSessionException(String.Format("Session expired."));
            }
            return loginSession;
        }

        private void SendReportByEmail(ComponentToken token, DownloadFileDescription downloadFileDescription, List<string> emails)
        {
            // Mail settings come from the session's EMailNotificationsSettings objects; First()
            // throws InvalidOperationException when there are none, before anything is sent.
            ReportEMailNotificationManager reportEMailNotificationManager = new ReportEMailNotificationManager(this.LoginService.GetAllObjects(token.SessionId, new[] { typeof(EMailNotificationsSettings) }).OfType<EMailNotificationsSettings>().First());
            string subject = downloadFileDescription.FileName;
            // Placeholder {2} is the newline and is used twice. For a file named Sales, the body
            // reads Report: 'Sales', then Date: with the current time in default format, then See
            // attach..., each on its own line.
            string body = String.Format("Report: '{0}'{2}Date: {1}{2}See attach...",
                                        subject,
                                        ValueFormatAssistant.FormatValueByDefault(DateTime.Now),
                                        Environment.NewLine);

            MemoryStream reportStream = new MemoryStream(downloadFileDescription.Data);
            // The attachment name joins the name and the extension; for example, FileName Sales
            // with FileExt xlsx gives Sales.xlsx.
            string fileName = String.Format("{0}.{1}", downloadFileDescription.FileName, downloadFileDescription.FileExt);
            Attachment attachment = new Attachment(reportStream, fileName);
            List<Attachment> attachments = new List<Attachment> { attachment };
            // Every address in the list receives the same single attachment, built from the
            // generated bytes.
            reportEMailNotificationManager.SendReport(
                subject,
                body,
                emails,
                attachments);
        }

        internal Guid ExtractToFormattedExcel(ComponentToken token, ViewComponent viewComponent, GridPrintSettings gridPrintSettings, Guid reportId, Report report, bool sendByEmail, List<string> emails)
        {
            // Set only when the report is loaded from a schedule; with a caller-supplied report it
            // stays null.
            string reportName = null;
            // A null report means reportId names a ReportSchedule document; that schedule's report
            // and print settings replace the arguments.
            if (report == null)
            {
                var reportSchedule = this.GetProjectHolder(token).Work.LoadDocument<ReportSchedule>(reportId);
                report = reportSchedule.Report;
                gridPrintSettings = reportSchedule.GridPrintSettings;
                // When access-control filtering is on and specific values are present, the
                // report's filters are replaced by one group filter built from those values.
                if (report != null && report.ReportFilter.DataFiltering == DataFiltering.On && report.ReportFilter.FilterValueSource == FilterValueSource.AccessControl && report.ReportFilter.FilterSpecificValues.Count > 0)
                {
                    report.Filters = new List<GroupFilter>() { report.ReportFilter.GetFilter(report.ReportFilter.FilterSpecificValues) };
                }
                var session = this.GetSession(token.SessionId);
                var reportProvider = new ReportProvider(reportSchedule, token, session);
                reportName = reportProvider.GetReportName();
            }
            var sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);
            var project = GetProjectHolder(token);
            bool isReport = viewComponent == null;
            // Example: with a report passed in and viewComponent null, fileName is null, and
            // ExportToExcel later replaces it with the first grid's title, Empty or Export.
            var fileName = isReport ? reportName : viewComponent.Name;
            IList<ViewComponent> components = new List<ViewComponent>();
            if (!isReport)
            {
                // A clone is exported, so setting ParentId to the token's project does not alter
                // the caller's view component.
                ViewComponent component = viewComponent.DeepClone();
                component.ParentId = token.ProjectId;
                components.Add(component);
            }
            else
            {
                // In the report case every view of the report is loaded, then default filters are
                // applied to each one, with no user properties and the token's project as parent
                // id.
                components = this.GetReportViews(sessionDocuments, project, report);
                foreach (var viewComp in components)
                {
                    PdfHelpers.FiltrationHelper.ApplyDefaultFilters(sessionDocuments, report, null, viewComp, token.ProjectId);
                }
            }
            var session1 = GetSession(token.SessionId);
            // Grid data for the selected components is built from the report and the print
            // settings; the ReportFiltersData below has no user properties and an empty Guid.
            var gridComponentsData = WcfDataService.Code.ReportGenerator.AdvancedReportHelper.GetGridComponentsData(session1, components, report, gridPrintSettings, project);
            var reportFiltersData = new ReportFiltersData(project,
                                                          sessionDocuments,
                                                          null,
                                                          gridComponentsData,
                                                          Guid.Empty);
            var downloadFileDescription = this.ExportToExcel(reportFiltersData, gridPrintSettings, fileName);
            // Mail is sent only when it is requested and at least one address is present; an
            // exception while sending propagates, and then the temp file is not saved.
            if (sendByEmail && emails != null && emails.Count > 0)
            {
                this.SendReportByEmail(token, downloadFileDescription, emails);
            }
            // The generated file is stored whether or not it was mailed, and its temp-file id is
            // returned.
            return this.SaveTempFileData(token.SessionId, downloadFileDescription);
        }

        internal DownloadFileDescription ExportToExcel(ReportFiltersData reportFiltersData, GridPrintSettings gridPrintSettings, string fileName = null)
        {
            GridComponentData.BaseExcelGenerator excelGenerator;
            string excelExt;
            // Picks the generator and extension from the export format: FormattedExcel gives xlsx,
            // Excel gives xml, UnformattedCsv gives csv and UnformattedTsv gives tsv. FlatExport
            // is passed to each generator.
            switch (gridPrintSettings.ExportFormat)
            {
                case EExportFormat.FormattedExcel:
                    excelGenerator = new GridComponentData.FormattedExcelGenerator(reportFiltersData, gridPrintSettings.FlatExport);
                    excelExt = "xlsx";
                    break;
                case EExportFormat.Excel:
                    excelGenerator = new GridComponentData.ExcelGenerator(reportFiltersData, gridPrintSettings.FlatExport);
                    excelExt = "xml";
                    break;
                case EExportFormat.UnformattedCsv:
                    excelGenerator = new GridComponentData.CSVGenerator(reportFiltersData, gridPrintSettings.FlatExport);
                    excelExt = "csv";
                    break;
                case EExportFormat.UnformattedTsv:
                    excelGenerator = new GridComponentData.TsvGenerator(reportFiltersData, gridPrintSettings.FlatExport);
                    excelExt = "tsv";
                    break;
                default:
                    // Any other format fails here, before the file name is worked out or data is
                    // generated; the format name is used as the exception's parameter name.
                    throw new ArgumentOutOfRangeException(gridPrintSettings.ExportFormat.ToString(),
                        "Unexpected export format.");
            }
            // Fallback when no file name is given: the title of the first grid's appearance, Empty
            // when there are no grids, and Export when that title is itself empty.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = reportFiltersData.GridComponentsData.Count > 0 ? PdfHelpers.TextDataProvider.GetTitleText(reportFiltersData.GridComponentsData[0].Component.ComponentAppearance) : "Empty";
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Export";
                }
            }
            // Generation runs before the log entry, so an exception here leaves no Export record.
            var data = excelGenerator.Generate();
            var SessionLogRecord = reportFiltersData.SessionDocuments.Session;
            // Logs an Export event for the session's user, with the project id and the final file
            // name.
            this.LoginService.AddInsightLog(SessionLogRecord.Id, SessionLogRecord.TenantId, new InsightLogRecord(SessionLogRecord.User, InsightLogRecord.EventType.Export, reportFiltersData.Project.Project.ProjectId.ToString(), fileName, new ParametersDictionary(SessionLogRecord.ApplicationType), true), false);
            // The content type is application/excel for every format; only FileExt tells xlsx,
            // xml, csv and tsv apart.
            return new DownloadFileDescription
            {
                Data = data,
                ContentType = "application/excel",
                FileExt = excelExt,
                FileName = fileName
            };
        }

        internal Guid ExportToExcel(ComponentToken token, BaseComponent baseComponent, List<GroupFilter> filters, Guid[] parentIds)
        {
            try
            {
                // Only Component instances can be exported; any other BaseComponent type raises an
                // exception that is logged and rethrown below.
                Component component = baseComponent as Component;
                if (component == null)
                {
                    throw new Exception(String.Format("Unexpected component type: '{0}'", baseComponent.GetType().Name));
                }
                Log(String.Format("Preparing export to excel... Token: {0}.", token), null, ELogMessageType.Debug);
                var sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);
                var project = this.GetProjectHolder(token);
                sessionDocuments.UpdateTheme(project);
                var componentAppearance = component.ComponentAppearance;
                // Kept so the original print settings can still be copied after the appearance is
                // swapped.
                var originalAppearance = componentAppearance;
                // Charts and gauges are exported as a grid: a grid appearance is obtained or
                // created for the component, and it receives the base properties of the original
                // print settings.
                if (componentAppearance is ChartAppearance ||
                    componentAppearance is GaugeAppearance)
                {
                    componentAppearance = WcfDataService.Code.ReportGenerator.AdvancedReportHelper.GetOrCreateGridAppearance(project, component);
                    ComponentsHelper.CopyBaseProperties(originalAppearance.GridPrintSettings, componentAppearance.GridPrintSettings);
                }

                // The caller's filters and parent ids are passed along with the affected driver
                // groups from the chosen appearance's print settings.
                var gridComponentData = new GridComponentData.GridComponentData(component,
                    componentAppearance,
                    filters,
                    componentAppearance.GridPrintSettings.AffectedDriverGroups,
                                                              parentIds,
                                                              null);
                var gridComponentsData = new List<GridComponentData.GridComponentData> { gridComponentData };
                var reportFiltersData = new ReportFiltersData(project,
                                                              sessionDocuments,
                                                              null,
                                                              gridComponentsData,
                                                              Guid.Empty);
                // The export format and flat mode come from the print settings of the possibly
                // swapped appearance; no file name is passed, so the title fallback in
                // ExportToExcel applies.
                return this.SaveTempFileData(token.SessionId, this.ExportToExcel(reportFiltersData, componentAppearance.GridPrintSettings));
            }
            catch (Exception exception)
            {
                // Every failure, including the type check above, is logged as an error and
                // rethrown with its stack trace preserved.
                Log("Could not make export to excel.", exception, ELogMessageType.Error);
                throw;
            }
        }

        internal Guid PrintReport(ComponentToken token, Report report, LoginDataMap userProperties, ViewComponent viewComponent, Guid bookmarkId, List<string> urlParameters, Guid reportId)
        {
            try
            {
                // A null report is replaced by a clone of the one stored in the ReportSchedule
                // named by reportId, with the same access-control filter replacement as in
                // ExtractToFormattedExcel.
                if (report == null)
                {
                    var reportSchedule = this.GetProjectHolder(token).Work.LoadDocument<ReportSchedule>(reportId);
                    report = reportSchedule.Report.DeepClone();
                    if (report != null && report.ReportFilter.DataFiltering == DataFiltering.On && report.ReportFilter.FilterValueSource == FilterValueSource.AccessControl && report.ReportFilter.FilterSpecificValues.Count > 0)
                    {
                        report.Filters = new List<GroupFilter>() { report.ReportFilter.GetFilter(report.ReportFilter.FilterSpecificValues) };
                    }
                }
                this.CheckSession(token.SessionId);
                Log(String.Format("Preparing report... Token: {0}.", token), null, ELogMessageType.Debug);
                // GetReportViews removes and re-adds entries in report.Filters, so generation
                // works on a clone and a caller-supplied report stays unchanged.
                report = report.DeepClone();
                // The report id is passed as Guid.Empty, so the report data is built without one,
                // even when the report came from a schedule.
                var data = this.GetReport(token, report, userProperties, viewComponent, bookmarkId, urlParameters, Guid.Empty);
                // Always stored as "Report.pdf" with content type application/pdf, whatever the
                // report is called. If generation fails, nothing is stored.
                return this.SaveTempFileData(token.SessionId, data, "application/pdf", "Report", "pdf", "Report");
            }
            catch (Exception exception)
            {
                Log("Could not prepare report.", exception, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Wraps raw bytes and their metadata in a DownloadFileDescription and stores it through
        /// the overload below.
        /// </summary>
        internal Guid SaveTempFileData(Guid sessionId, byte[] data, string contentType, string fileName, string extension, string type)
        {
            var downloadFileDescription = new DownloadFileDescription
                                              {
                                                  Data = data,
                                                  ContentType = contentType,
                                                  FileName = fileName,
                                                  FileExt = extension,
                                              };
            return this.SaveTempFileData(sessionId, downloadFileDescription);
        }

        internal Guid SaveTempFileData(Guid sessionId, DownloadFileDescription fileDescription)
        {
            // Storage goes through LoadBalancerProvider, and the Guid it returns is what the
            // export methods above pass back to their callers.
            return LoadBalancerProvider.SaveTempFileData(sessionId, fileDescription);
        }

        /// <summary>
        /// Builds the same description as SaveTempFileData and stores it the same way, by calling
        /// SaveTempFileData.
        /// </summary>
        internal Guid CacheTempFileData(Guid sessionId, byte[] data, string contentType, string fileName, string extension, string type)
        {
            var downloadFileDescription = new DownloadFileDescription
                                              {
                                                  Data = data,
                                                  ContentType = contentType,
                                                  FileName = fileName,
                                                  FileExt = extension,
                                              };
            return this.SaveTempFileData(sessionId, downloadFileDescription);
        }

        internal byte[] GetReport(ComponentToken token, Report report, LoginDataMap userProperties, ViewComponent viewComponent, Guid bookmarkId, List<string> urlParameters, Guid reportId)
        {
            var sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);
            var project = GetProjectHolder(token);
            sessionDocuments.UpdateTheme(project);

            bool isReport = viewComponent == null;
            IList<ViewComponent> components = new List<ViewComponent>();
            // The single-view case works on a clone parented to the token's project; otherwise
            // every view of the report is loaded, and GetReportViews rewrites report.Filters.
            if (!isReport)
            {
                ViewComponent component = viewComponent.DeepClone();
                component.ParentId = token.ProjectId;
                components.Add(component);
            }
            else
            {
                components = this.GetReportViews(sessionDocuments, project, report);
            }

            // The log entry tells report exports from view exports. For a report the name joins
            // the view names with spaces; for example, views Sales and Costs give Sales Costs.
            var eventType = isReport ? InsightLogRecord.EventType.ExportReport : InsightLogRecord.EventType.ExportView;
            var logRecordName =
                isReport
                    ? String.Join(" ", components.Select(v => v.Name))
                    : viewComponent.Name;
            var session = sessionDocuments.Session;
            // The export is logged before generation, so a failed PDF still leaves a log record.
            this.LoginService.AddInsightLog(token.SessionId, session.TenantId,
                new InsightLogRecord(session.User, eventType, token.ProjectId.ToString(), logRecordName,
                    new ParametersDictionary(session.ApplicationType), true), false);
            // This ReportFiltersData carries the user properties, bookmark and report id; IsReport
            // tells the generator which case it is rendering.
            PdfGenerator pdfGenerator = new PdfGenerator(new ReportFiltersData(project, sessionDocuments, userProperties, bookmarkId, reportId), report, components, urlParameters, this)
            {
                IsReport = isReport
            };

            // Starts as an empty array, but Generate either returns its bytes or throws, so this
            // empty value is not returned after a failure.
            byte[] bytes = new byte[0];
            try
            {
                // Generation errors are logged and then passed on to the caller.
                bytes = pdfGenerator.Generate();
            }
            catch (Exception r)
            {
                Logger.Error(r);
                throw;
            }
            return bytes;
        }


        public void ProcessCacheReport(ComponentToken token, Report report, ViewComponent viewComponent, Session session, LoginDataMap userProperties)
        {
            // Documents come from the session object passed in, not from a lookup by the token's
            // session id.
            var sessionDocuments = this.LoginService.GetSessionDocuments(session);

            IList<ViewComponent> components = new List<ViewComponent>();
            // In the view case a clone parented to the token's project is processed and logged as
            // ExportView.
            if (viewComponent != null)
            {
                ViewComponent component = viewComponent.DeepClone();
                component.ParentId = token.ProjectId;
                components.Add(component);
                this.LoginService.AddInsightLog(token.SessionId, session.TenantId, new InsightLogRecord(session.User, InsightLogRecord.EventType.ExportView,
                    token.ProjectId.ToString(), component.Name, new ParametersDictionary(session.ApplicationType), true), false);
            }
            else
            {
                // In the report case the views are loaded, default filters are applied with the
                // user properties and each view's own ParentId, and the export is logged as
                // ExportReport with the joined view names.
                components = this.GetReportViews(sessionDocuments, GetProjectHolder(token), report);
                foreach (var viewComp in components)
                {
                    PdfHelpers.FiltrationHelper.ApplyDefaultFilters(sessionDocuments, report, userProperties, viewComp, viewComp.ParentId);
                }
                this.LoginService.AddInsightLog(token.SessionId, session.TenantId, new InsightLogRecord(session.User, InsightLogRecord.EventType.ExportReport,
                    token.ProjectId.ToString(), String.Join(" ", components.Select(v => v.Name)), new ParametersDictionary(session.ApplicationType), true), false);
            }

            // Processing runs after logging, with the same documents, report, components and user
            // properties.
            CacheReportProcessor cacheReportProcessor = new CacheReportProcessor(sessionDocuments, report, components, userProperties);
            cacheReportProcessor.Process();
        }

        internal IList<ViewComponent> GetReportViews(SessionDocuments sessionDocuments, ProjectStorageHolder project, Report report)
        {
            List<ViewComponent> viewComponents = new List<ViewComponent>();
            // The driver groups merge the project's work storage with the session's groups, and
            // they decide which filters count as local.
            IDriverGroup[] driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, sessionDocuments.DriverGroups);
            // Local filters are taken out of report.Filters here and re-added per view below, so
            // the report object is modified in place.
            List<GroupFilter> localFilters = report.Filters.Where(filter => FilterGroupHelper.IsLocalFilterGroup(filter.GroupName, driverGroups)).ToList();
            foreach (var localFilter in localFilters)
            {
                report.Filters.Remove(localFilter);
            }

            foreach (var view in report.Views)
            {
                try
                {
                    // A view without its own project id falls back to the current project's id,
                    // which also becomes the clone's ParentId.
                    Guid projectId = view.ProjectId != Guid.Empty ? view.ProjectId : project.Project.ProjectId;
                    var component = LoadView(new ComponentToken(sessionDocuments.Session.Id, projectId), view.ViewId, view.ViewName, true, true);
                    ViewComponent viewComponent = component.DeepClone();
                    viewComponent.ParentId = projectId;
                    viewComponents.Add(viewComponent);
                    // Each local filter is cloned and its group name replaced by the group for
                    // this view's component id. With two loaded views and one local filter,
                    // report.Filters gains two view-specific copies.
                    foreach (var localFilter in localFilters)
                    {
                        var groupFilter = localFilter.DeepClone();
                        groupFilter.GroupName = FilterGroupHelper.GetFilterGroup(groupFilter.GroupName, component.Id, driverGroups).GroupValue;
                        report.Filters.Add(groupFilter);
                    }
                }
                catch (Exception exception)
                {
                    // A view that fails to load is logged and skipped, so the result can hold
                    // fewer views than report.Views, or none.
                    Log(String.Format("Could not get view component. Id: '{0}', Name: '{1}'.", view.ViewId, view.ViewName), exception, ELogMessageType.Error);
                }
            }
            return viewComponents;
        }

        internal List<ReportSubscription> GetUserReportSubscriptions(ComponentToken token)
        {
            try
            {
                var session = this.GetSession(token.SessionId);
                // Only subscriptions whose type is neither Embedded nor User are returned; errors
                // are logged and rethrown.
                return DocumentDataProvider.GetReports(GetProjectHolder(token), session.User).
                    Where(subscription => subscription.ReportType != ReportType.Embedded && subscription.ReportType !=ReportType.User).ToList();
            }
            catch (Exception exception)
            {
                Log("Could not get user report subscription.", exception, ELogMessageType.Error);
                throw;
            }
        }

        internal void SaveUserReportSubscription(ComponentToken token, Guid reportId, List<string> emails)
        {
            try
            {
                this.CheckSession(token);
                var project = this.GetProjectHolder(token);
                ReportSchedule reportSchedule;
                // When reportId names no ReportSchedule, nothing is saved and no error is raised.
                if (project.Work.TryLoadDocument(reportId, out reportSchedule))
                {
                    // The emails are written through a provider on the project's data connection,
                    // then also set on the loaded schedule object.
                    UserReportSubscriptionProvider emailSubscriptionProvider = new UserReportSubscriptionProvider(RepositoryDocumentHelper.GetDataConnection(project.Work, null));
                    emailSubscriptionProvider.SaveSubscription(reportId, emails);
                    reportSchedule.UsersEmailSubscription = emails;
                }
            }
            catch (Exception exception)
            {
                Log("Could not save user report subscription.", exception, ELogMessageType.Error);
                throw;
            }
        }

        internal User GetCurrentUser(ComponentToken token, bool removeConnections = false)
        {
            // Forwards to the session-id overload with the same removeConnections flag.
            return this.GetCurrentUser(token.SessionId, removeConnections);
        }

        internal User GetCurrentUser(Guid sessionId, bool removeConnections = false)
        {
            try
            {
                var session = this.LoginService.GetSession(sessionId, false);
                // Recomputed on every call: the flag is true when the license is not verified or
                // has expired, and it is written onto the session's own user object.
                session.User.IsLicenseExpired = !this.LoginService.IsLicenseVerified(session.User) || this.LoginService.IsLicenseExpired(session.User);
                // With removeConnections set, the result of RemoveConnections is returned instead
                // of the session's user.
                return removeConnections ? session.User.RemoveConnections() : session.User;
            }
            catch (Exception exception)
            {
                Log("Could not get user.", exception, ELogMessageType.Error);
                throw;
            }
        }

        #region Base methods

        #region Temp objects

        private static void LogTempObject(string s, object o, bool logTempObject)
        {
            // Writes the debug message, with o formatted into s, only when logTempObject is set.
            if (logTempObject)
            {
                Logger.DebugFormat(s, o);
            }
        }
        #endregion

        #region Logs

        internal static void Log(string message, Exception exception, ELogMessageType logMessageType)
        {
            // Error and Fatal both go to Logger.Error together with the exception; every other
            // type logs only the message at debug level, and the exception is dropped.
            if (logMessageType == ELogMessageType.Error || logMessageType == ELogMessageType.Fatal)
            {
                Logger.Error(message, exception);
            }
            else
            {
                Logger.Debug(message);
            }
        }
        #endregion

        #endregion
    }
}
