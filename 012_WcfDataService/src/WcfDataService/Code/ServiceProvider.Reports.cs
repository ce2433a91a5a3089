/*
 * Produces report and view output for the partial ServiceProvider class: PDF printing,
 * Excel/XML/CSV/TSV exports, e-mailing of exports, report caching and temporary file storage, plus
 * helpers for session lookup, viewer locale, report subscriptions and logging. Export entry points
 * build a list of GridComponentData, wrap it in ReportFiltersData and pass it to
 * ExportToExcel(ReportFiltersData, ...). That method picks a generator, logs the export, writes a
 * copy to disk and returns a DownloadFileDescription, which SaveTempFileData stores and identifies
 * by a Guid. PDF printing goes from PrintReport to GetReport to PdfGenerator. GetReportViews loads
 * every view of a report and rewrites report.Filters as it goes, so the Report it is given is
 * changed by the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.WebSockets;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
using System.Xml.Linq;
using Ixbedor.Insight.Node.Client;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataService.Code.ReportGenerator;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Analyzer;
using IxbeDor.Insight.Storage;
using DocumentFormat.OpenXml.Drawing.Charts;
using WcfDataService.Code.GridComponentData;
using Newtonsoft.Json;
using WcfDataService.Code.InsightService;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Entities.GIT;
using IxbeDor.Insight.ApplicationResources;
using log4net;
using System.Web.Hosting;

using IxbeDor.Insight.DataService.Code;


namespace WcfDataService.Code
{
    public partial class ServiceProvider : IServiceProvider, IDisposable, IProgramType
    {
        /// <summary>
        /// Looks up the locale through the localization tables of the user's default project and
        /// returns "en-us" when that yields nothing.
        /// </summary>
        private string GetViewerLocale(User user, ParametersDictionary parameters, Guid sessionId)
        {
            string userLocale = string.Empty;
            // Guid.Empty means the user has no default project, so the project lookup is skipped
            // and the fallback applies.
            if (user.DefaultForPC.ProjectId != Guid.Empty)
            {
                // Any failure while loading the project or its tables is swallowed, which leaves
                // userLocale empty and leads to the fallback below.
                try
                {
                    userLocale = GetProjectHolder(new ComponentToken(sessionId, user.DefaultForPC.ProjectId)).
                        LocalizationTables.GetUserLocale(parameters.Locales);
                }
                catch (Exception)
                {
                }
            }
            if (string.IsNullOrEmpty(userLocale))
            {
                userLocale = "en-us";  //чтобы английский стоял во вьюере при входе по несуществующей локали
            }
            return userLocale;
        }


        /// <summary>
        /// Returns the user's ProjectDefinition with the given id; a project missing from
        /// user.Projects raises a plain Exception instead of returning null.
        /// </summary>
        internal ProjectDefinition GetProjectConnection(User user, Guid projectId)
        {
            var definition = user.Projects.FirstOrDefault(p => p.ProjectId == projectId);
            if (definition != null)
            {
                return definition;
            }
            throw new Exception($"Project with id {projectId} is not found.");
        }

        public Session GetSession(Guid sessionId)
        {
            return LoginService.GetSession(sessionId, false);
        }

        /// <summary>
        /// Finds the newest MobileApp session for this user whose locale matches exactly, by
        /// scanning HttpRuntime.Cache for Session values. If none is found, it calls
        /// SessionHelper.RestoreAllSessions and scans once more, and throws ApplicationException if
        /// that also fails.
        /// </summary>
        public Session GetSession(string userId, string locale)
        {
            Session finalSession = null;
            // Starting from DateTime.MinValue lets any real login time win the first comparison.
            // The strict < keeps the first-seen session when two have the same LoginTime.
            DateTime lastSessionTime = DateTime.MinValue;
            foreach (DictionaryEntry el in HttpRuntime.Cache)
            {
                Session cachedSession = el.Value as Session;
                if (cachedSession != null && cachedSession.User.ID == userId &&
                    cachedSession.ApplicationType == EApplicationType.MobileApp && cachedSession.User.UserCultureInfo.Locale == locale && lastSessionTime < cachedSession.LoginTime)
                {
                    finalSession = cachedSession;
                    lastSessionTime = cachedSession.LoginTime;
                }
            }

            if (finalSession == null)
            {
                // The second pass runs only when the first found nothing, so lastSessionTime is
                // still MinValue here and the match rule is identical.
                IxbeDor.Insight.InsightDataBaseManager.Authentication.SessionHelper.RestoreAllSessions();
                foreach (DictionaryEntry el in HttpRuntime.Cache)
                {
                    Session cachedSession = el.Value as Session;
                    if (cachedSession != null && cachedSession.User.ID == userId &&
                        cachedSession.ApplicationType == EApplicationType.MobileApp && cachedSession.User.UserCultureInfo.Locale == locale && lastSessionTime < cachedSession.LoginTime)
                    {
                        finalSession = cachedSession;
                        lastSessionTime = cachedSession.LoginTime;
                    }
                }
            }

            if (finalSession == null)
            {
                throw new ApplicationException($"Cannot find session for user. UserId = {userId}.");
            }

            return finalSession;
        }

        /// <summary>
        /// Uses the first EMailNotificationsSettings object returned for the session; First()
        /// throws InvalidOperationException when none exists. The subject is the bare file name and
        /// the attachment is named FileName + "." + FileExt, so "Sales" and "xlsx" give
        /// "Sales.xlsx".
        /// </summary>
        private void SendReportByEmail(ComponentToken token, DownloadFileDescription downloadFileDescription, List<string> emails)
        {
            ReportEMailNotificationManager manager = new ReportEMailNotificationManager(
                this.LoginService.GetAllObjects(
                    token.SessionId,
                    typeof(EMailNotificationsSettings))
                .OfType<EMailNotificationsSettings>().First());
            string subject = downloadFileDescription.FileName;
            string body = $"Report: '{subject}'{Environment.NewLine}Date: {ValueFormatAssistant.FormatValueByDefault(DateTime.Now)}{Environment.NewLine}See attach...";
            // The attachment reads the export bytes through this MemoryStream.
            MemoryStream stream = new MemoryStream(downloadFileDescription.Data);
            string fileName = downloadFileDescription.FileName + "." + downloadFileDescription.FileExt;
            Attachment attach = new Attachment(stream, fileName);
            List<Attachment> attachments = new List<Attachment>{attach};
            manager.SendReport(subject, body, emails, attachments);
        }

        /// <summary>
        /// Exports to a spreadsheet file and returns the Guid of the stored temp file, optionally
        /// e-mailing it. With a null report, the ReportSchedule for reportId supplies the report
        /// and also replaces the passed gridPrintSettings. A null viewComponent exports every view
        /// of the report; otherwise only that view is exported and the file is named after it.
        /// </summary>
        internal Guid ExtractToFormattedExcel(ComponentToken token, ViewComponent viewComponent,
            GridPrintSettings gridPrintSettings, Guid reportId, Report report, bool sendByEmail, List<string> emails)
        {
            string fileName = null;
            if (report == null)
            {
                ReportSchedule reportSchedule = this.GetProjectHolder(token).Work.LoadDocument<ReportSchedule>(reportId);
                report = reportSchedule.Report;
                gridPrintSettings = reportSchedule.GridPrintSettings;
                // A report filtered on static specific values gets report.Filters replaced by a
                // single GroupFilter built from those values; any filters it had are dropped.
                if (report != null && (report.ReportFilter.DataFiltering == DataFiltering.SpecificValues
                                       && report.ReportFilter.FilterValueSource == FilterValueSource.StaticValues
                                       && report.ReportFilter.FilterSpecificValues.Count > 0))
                {
                    report.Filters = new List<GroupFilter>()
                    {
                        report.ReportFilter.GetFilter(report.ReportFilter.FilterSpecificValues)
                    };
                }

                Session session = this.GetSession(token.SessionId);
                ReportProvider provider = new ReportProvider(reportSchedule, token, session);
                // fileName is set only on this branch. For a caller-supplied report with no view
                // it stays null, and ExportToExcel then derives a title.
                fileName = provider.GetReportName();
            }

            SessionDocuments sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);
            ProjectStorageHolder project = this.GetProjectHolder(token);

            // True means the whole report is exported rather than one view.
            bool reportType = viewComponent == null;

            string genFileName = viewComponent == null ? fileName : viewComponent.Name;

            IList<ViewComponent> viewComponents = new List<ViewComponent>();
            if (!reportType)
            {
                // The view is deep-cloned so that setting ParentId to the token's project does not
                // change the caller's object.
                var viewClone = CloneUtils.DeepClone<ViewComponent>(viewComponent);
                viewClone.ParentId = token.ProjectId;
                viewComponents.Add(viewClone);
            }
            else
            {
                viewComponents = this.GetReportViews(sessionDocuments, project, report);
                foreach (ViewComponent viewData in viewComponents)
                {
                    // Default filters are applied with no user properties and always against the
                    // token's project, not each view's own ParentId.
                    PdfHelpers.FiltrationHelper.ApplyDefaultFilters(sessionDocuments, report, null, viewData, token.ProjectId);
                }
            }

            IList<GridComponentData.GridComponentData> componentsData = ReportGenerator.AdvancedReportHelper.GetGridComponentsData(
                this.GetSession(token.SessionId),
                viewComponents,
                report, gridPrintSettings, project);

            ReportFiltersData filtersData = new ReportFiltersData(project, sessionDocuments, null, componentsData, Guid.Empty);

            DownloadFileDescription file = this.ExportToExcel(filtersData, gridPrintSettings, genFileName);

            // The e-mail goes out only when it was requested and at least one address is given;
            // the file is stored either way.
            if (sendByEmail && emails != null && emails.Count > 0)
            {
                this.SendReportByEmail(token, file, emails);
            }

            return this.SaveTempFileData(file);
        }

        /// <summary>
        /// Picks a generator for gridPrintSettings.ExportFormat and passes FlatExport to each one.
        /// An unknown format throws ArgumentOutOfRangeException. ContentType is "application/excel"
        /// for every format, including csv and tsv.
        /// </summary>
        internal DownloadFileDescription ExportToExcel(ReportFiltersData reportFiltersData, GridPrintSettings gridPrintSettings, string fileName = null)
        {
            BaseExcelGenerator generator;
            string fileExtension;
            switch (gridPrintSettings.ExportFormat)
            {
                case EExportFormat.Excel:
                    generator = new FormattedExcelGenerator(reportFiltersData, gridPrintSettings.FlatExport);
                    fileExtension = "xlsx";
                    break;
                case EExportFormat.XmlExcel:
                    generator = new GridComponentData.ExcelGenerator(reportFiltersData, gridPrintSettings.FlatExport);
                    fileExtension = "xml";
                    break;
                case EExportFormat.UnformattedCsv:
                    generator = new CSVGenerator(reportFiltersData, gridPrintSettings.FlatExport);
                    fileExtension = "csv";
                    break;
                case EExportFormat.UnformattedTsv:
                    generator = new TsvGenerator(reportFiltersData, gridPrintSettings.FlatExport);
                    fileExtension = "tsv";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(gridPrintSettings.ExportFormat.ToString(), "Unexpected export format.");
            }
            // Name fallback order: the given name, then the title of the first component's
            // appearance, then "Export" when that title is empty. With no components the name is
            // "Empty", which is not empty and so is kept.
            string pdfDataFileName = fileName;
            if (string.IsNullOrEmpty(fileName))
            {
                pdfDataFileName = reportFiltersData.GridComponentsData.Count > 0
                    ? PdfHelpers.TextDataProvider.GetTitleText(reportFiltersData.GridComponentsData[0].Component.ComponentAppearance)
                    : "Empty";
                if (string.IsNullOrEmpty(pdfDataFileName))
                {
                    pdfDataFileName = "Export";
                }
            }

            // The log record is written only after generation succeeds, so a failing generator
            // leaves no ExportToExcel entry.
            byte[] data = generator.Generate();
            Session session = reportFiltersData.SessionDocuments.Session;
            LoginService.AddInsightLog(session.Id, session.TenantId,
                new InsightLogRecord(session.User, InsightLogRecord.EventType.ExportToExcel,
                    reportFiltersData.Project.Project.ProjectId.ToString(), pdfDataFileName, true), false);

            // SaveDataToDisk logs and swallows its own errors, so a failed disk copy does not stop
            // the download.
            SaveDataToDisk(data, fileExtension, "Report");

            DownloadFileDescription downloadFile = new DownloadFileDescription
                {Data = data, ContentType = "application/excel", FileExt = fileExtension, FileName = pdfDataFileName};
            return downloadFile;
        }

        /// <summary>
        /// Exports a single component and returns the temp file Guid. Only Component instances are
        /// accepted. Any exception is logged and rethrown.
        /// </summary>
        internal Guid ExportToExcel(ComponentToken token, BaseComponent baseComponent,
             List<GroupFilter> filters, Guid[] parentIds)
        {
            try
            {
                Component component = baseComponent as Component;
                if (component == null)
                {
                    throw new Exception($"Unexpected component type: '{baseComponent.GetType().Name}'");
                }
                Log($"Preparing export to excel... Token: {token}.", null, ELogMessageType.Debug);
                SessionDocuments sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);
                ProjectStorageHolder project = this.GetProjectHolder(token);

                var appearance = component.ComponentAppearance;
                var originalAppearance = appearance;
                // Chart components are exported through a grid appearance. The chart's base print
                // settings are copied onto that grid's settings so the chosen export options carry
                // over.
                if (appearance is ChartAppearance)
                {
                    appearance = ReportGenerator.AdvancedReportHelper.GetOrCreateGridAppearance(project, component);
                    ComponentsHelper.CopyBaseProperties(originalAppearance.GridPrintSettings, appearance.GridPrintSettings);
                }

                GridComponentData.GridComponentData data =
                    new GridComponentData.GridComponentData(component, appearance, filters,
                        appearance.GridPrintSettings.AffectedDriverGroups, parentIds, null);
                List<GridComponentData.GridComponentData> componentsData =
                    new List<GridComponentData.GridComponentData> {data};

                ReportFiltersData filtersData = new ReportFiltersData(project, sessionDocuments, null, componentsData, Guid.Empty);
                return this.SaveTempFileData(ExportToExcel(filtersData, appearance.GridPrintSettings));
            }
            catch (Exception exc)
            {
                Log("Couldn't make export to excel.", exc, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Creates the pdf version of a report or of a single view and saves it as a temporary file.
        /// </summary>
        /// <param name="report">Printing report</param>
        /// <param name="viewComponent">Printing component</param>
        internal Guid PrintReport(ComponentToken token, Report report, LoginDataMap userProperties,
            ViewComponent viewComponent, Guid bookmarkId, List<string> urlParameters, Guid reportId)
        {
            try
            {
                // The loaded report is deep-cloned before the static-filter replacement, so the
                // cached schedule document is not modified.
                if (report == null)
                {
                    report = CloneUtils.DeepClone<Report>(this.GetProjectHolder(token).Work.LoadDocument<ReportSchedule>(reportId).Report);
                    if (report != null && (report.ReportFilter.DataFiltering == DataFiltering.SpecificValues
                        && report.ReportFilter.FilterValueSource == FilterValueSource.StaticValues
                        && report.ReportFilter.FilterSpecificValues.Count > 0))
                    {
                        report.Filters = new List<GroupFilter>()
                        {
                            report.ReportFilter.GetFilter(report.ReportFilter.FilterSpecificValues)
                        };
                    }
                }

                CheckSession(token.SessionId);
                Log($"Preparing report... Token: {token}.", null, ELogMessageType.Debug);
                // Cloned again, for caller-supplied reports as well, because GetReportViews
                // removes and adds entries in report.Filters.
                report = CloneUtils.DeepClone<Report>(report);
                byte[] reportData = GetReport(token, report, userProperties, viewComponent, bookmarkId, urlParameters, Guid.Empty);
                // The PDF is always stored as "Report.pdf", and a disk copy goes under the
                // "Report" folder.
                return SaveTempFileData(reportData, "application/pdf", "Report", "pdf", "Report");
            }
            catch (Exception exc)
            {
                Log("Couldn't prepare report.", exc, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Writes the disk copy first, then stores the description as a temp file.
        /// </summary>
        internal Guid SaveTempFileData(byte[] data, string contentType, string fileName, string extension, string type)
        {
            SaveDataToDisk(data, extension, type);
            DownloadFileDescription downloadFile = new DownloadFileDescription
                { Data = data, ContentType = contentType, FileName = fileName, FileExt = extension };
            return SaveTempFileData(downloadFile);
        }

        /// <summary>
        /// Without load balancing, the file goes into the local cache and the value from
        /// SetCachedValue is cast to Guid; with it, LoadBalancerProvider stores the file and issues
        /// the Guid.
        /// </summary>
        internal Guid SaveTempFileData(DownloadFileDescription fileDescription)
        {
            return !LoadBalancingEnabled ?
                (Guid)SetCachedValue(fileDescription, true) :
                LoadBalancerProvider.SaveTempFileData(fileDescription);
        }

        /// <summary>
        /// Same as the five-argument SaveTempFileData except that no disk copy is written.
        /// </summary>
        internal Guid CacheTempFileData(byte[] data, string contentType, string fileName, string extension, string type)
        {
            DownloadFileDescription fileDescription = new DownloadFileDescription
                { Data = data, ContentType = contentType, FileName = fileName, FileExt = extension };
            return SaveTempFileData(fileDescription);
        }

        /// <summary>
        /// Builds the view list, then logs the print event and returns the PDF bytes from
        /// PdfGenerator. Unlike the Excel path, no default filters are applied here.
        /// userProperties, bookmarkId and reportId reach the generator through ReportFiltersData.
        /// </summary>
        internal byte[] GetReport(ComponentToken token, Report report, LoginDataMap userProperties, ViewComponent viewComponent,
            Guid bookmarkId, List<string> urlParameters, Guid reportId)
        {
            SessionDocuments sessionDocuments = this.LoginService.GetSessionDocuments(token.SessionId);
            ProjectStorageHolder project = this.GetProjectHolder(token);
            bool isReport = viewComponent == null;
            IList<ViewComponent> viewComponents = new List<ViewComponent>();
            if (!isReport)
            {
                var viewClone = CloneUtils.DeepClone<ViewComponent>(viewComponent);
                viewClone.ParentId = token.ProjectId;
                viewComponents.Add(viewClone);
            }
            else
            {
                viewComponents = this.GetReportViews(sessionDocuments, project, report);
            }

            // For a whole report the log name joins the view names with spaces, so views "Sales"
            // and "Costs" log as "Sales Costs".
            string logMessage = isReport ? InsightLogRecord.EventType.PrintReport : InsightLogRecord.EventType.PrintView;
            string logName = isReport ?
                string.Join(" ", viewComponents.Select(v => v.Name)) :
                viewComponent.Name;

            this.LoginService.AddInsightLog(token.SessionId, sessionDocuments.Session.TenantId,
                new InsightLogRecord(
                    sessionDocuments.Session.User, logMessage, token.ProjectId.ToString(), logName, true), false);

            PdfGenerator generator = new PdfGenerator(
                new ReportFiltersData(project, sessionDocuments, userProperties, bookmarkId, reportId),
                report, viewComponents, urlParameters, this) { IsReport = isReport };
            // If PDF generation throws, the error is logged and passed on to the caller.
            var file = new byte[0];
            try
            {
                file = generator.Generate();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }

            return file;
        }

        /// <summary>
        /// Prepares a report or a single view for CacheReportProcessor, using the session passed in
        /// rather than looking one up. A single view is cloned and logged as PrintView. For a
        /// report, default filters are applied with the user properties and each view's own
        /// ParentId, and the event is logged as PrintReport.
        /// </summary>
        public void ProcessCacheReport(ComponentToken token, Report report, ViewComponent viewComponent, Session session, LoginDataMap userProperties)
        {
            SessionDocuments sessionDocuments = this.LoginService.GetSessionDocuments(session);
            IList<ViewComponent> viewComponents = new List<ViewComponent>();
            if (viewComponent != null)
            {
                var viewClone = CloneUtils.DeepClone<ViewComponent>(viewComponent);
                viewClone.ParentId = token.ProjectId;
                viewComponents.Add(viewClone);
                this.LoginService.AddInsightLog(token.SessionId, session.TenantId,
                    new InsightLogRecord(session.User,
                        InsightLogRecord.EventType.PrintView,
                            token.ProjectId.ToString(), viewClone.Name, true), false);
            }
            else
            {
                viewComponents = this.GetReportViews(sessionDocuments, this.GetProjectHolder(token), report);
                foreach (ViewComponent viewData in viewComponents)
                {
                    PdfHelpers.FiltrationHelper.ApplyDefaultFilters(sessionDocuments, report, userProperties, viewData, viewData.ParentId);
                }

                this.LoginService.AddInsightLog(token.SessionId, session.TenantId,
                    new InsightLogRecord(session.User,
                        InsightLogRecord.EventType.PrintReport, token.ProjectId.ToString(), string.Join(" ", viewComponents.Select(v => v.Name)), true), false);
            }

            // Process runs synchronously, after the print event has been logged.
            CacheReportProcessor processor = new CacheReportProcessor(sessionDocuments, report, viewComponents, userProperties);
            processor.Process();
        }

        /// <summary>
        /// Loads and clones every view listed in the report. Views that fail to load are logged and
        /// skipped, so the result can be shorter than report.Views or empty.
        /// </summary>
        internal IList<ViewComponent> GetReportViews(SessionDocuments sessionDocuments, ProjectStorageHolder project,
            Report report)
        {
            List<ViewComponent> views = new List<ViewComponent>();
            // Driver groups of the project and the session are merged so local filter groups can
            // be recognized from both sources.
            IDriverGroup[] driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, sessionDocuments.DriverGroups);
            // ToList takes a snapshot, so removing entries from report.Filters below does not
            // disturb this enumeration.
            var localFilterGroups = report.Filters.Where(filter => FilterGroupHelper.IsLocalFilterGroup(filter.GroupName, driverGroups)).ToList();

            foreach (var localFilterGroup in localFilterGroups)
            {
                // Local groups are taken out here and re-added per view below. With 2 local groups
                // and 3 loaded views, the 2 entries become 6; if no view loads they disappear.
                report.Filters.Remove(localFilterGroup);
            }

            foreach (ReportView viewId in report.Views)
            {
                try
                {
                    // An empty ProjectId on a ReportView means the view belongs to the current
                    // project.
                    Guid projectId = viewId.ProjectId != Guid.Empty ? viewId.ProjectId : project.Project.ProjectId;
                    ViewComponent view = LoadView(new ComponentToken(sessionDocuments.Session.Id, projectId),
                    viewId.ViewId, viewId.ViewName, true, true);
                    var viewClone = CloneUtils.DeepClone<ViewComponent>(view);
                    viewClone.ParentId = projectId;
                    views.Add(viewClone);

                    foreach (var localFilterGroup in localFilterGroups)
                    {
                        var filterGroup = CloneUtils.DeepClone<GroupFilter>(localFilterGroup);
                        // Each clone's GroupName is mapped to the group value for this view, so
                        // every view gets its own copy of the local filter.
                        filterGroup.GroupName = FilterGroupHelper.GetFilterGroup(filterGroup.GroupName, view.Id, driverGroups).GroupValue;
                        report.Filters.Add(filterGroup);
                    }
                }
                catch (Exception e)
                {
                    Log($"Couldn't get view component. Id: '{viewId.ViewId}', Name: '{viewId.ViewName}'.", e, ELogMessageType.Error);
                }
            }

            return views;
        }

        /// <summary>
        /// Saves under the file root in a subfolder named after type, as
        /// "&lt;type&gt;_(&lt;timestamp&gt;).&lt;extension&gt;" with a MM.dd.yyyy HH-mm-ss
        /// timestamp. Two saves of the same type and extension within one second therefore produce
        /// the same path. Errors are logged and not rethrown.
        /// </summary>
        internal void SaveDataToDisk(byte[] data, string extension, string type)
        {
            try
            {
                string dirSaveDataToDisk = Path.Combine(SettingsManager.GetFileRootDirectory(), type);
                if (!Directory.Exists(dirSaveDataToDisk))
                {
                    Directory.CreateDirectory(dirSaveDataToDisk);
                }

                FileDataProvider.SaveFile(string.Format("{0}\\{3}_({1}).{2}",
                    dirSaveDataToDisk, DateTime.Now.ToString("MM.dd.yyyy HH-mm-ss"), extension, type), data);
            }
            catch (Exception ex)
            {
                Log("Couldn't save file.", ex, ELogMessageType.Error);
            }
        }

        /// <summary>
        /// Returns the user's report subscriptions, excluding the two report types shared by the
        /// server from snapshots. Errors are logged and rethrown.
        /// </summary>
        internal List<ReportSubscription> GetUserReportSubscriptions(ComponentToken token)
        {
            try
            {
                Session session = GetSession(token.SessionId);
                return DocumentDataProvider.GetReports(GetProjectHolder(token), session.User).
                    Where(subscription => subscription.ReportType != ReportType.SnapshotSharedByServer && subscription.ReportType != ReportType.ReportCreatedFromSnapshotSharedByServer).ToList();
                
            }
            catch (Exception ex)
            {
                Log("Couldn't get user report subscription.", ex, ELogMessageType.Error);
                throw;
            }
        }
        
        /// <summary>
        /// Acts only when the ReportSchedule for reportId loads. An unknown id saves nothing and
        /// raises no error. Otherwise the e-mail list is stored through a provider on the project's
        /// data connection and also set on the loaded schedule.
        /// </summary>
        internal void SaveUserReportSubscription(ComponentToken token, Guid reportId, List<string> emails)
        {
            try
            {
                CheckSession(token);
                ProjectStorageHolder project = GetProjectHolder(token);
                ReportSchedule report;
                if (project.Work.TryLoadDocument(reportId, out report))
                {
                    UserReportSubscriptionProvider provider = new UserReportSubscriptionProvider(project.Work.GetDataConnection());
                    provider.SaveSubscription(reportId, emails);
                    report.UsersEmailSubscription = emails;
                }
            }
            catch (Exception ex)
            {
                Log("Couldn't save user report subscription.", ex, ELogMessageType.Error);
                throw;
            }
        }
        
        /// <summary>
        /// Marks the user's license as expired when the main license is unverified or expired.
        /// CheckStatus runs for every application type except Viewer. With removeConnections the
        /// result of RemoveConnections is returned instead of the session's user. Errors are logged
        /// and rethrown.
        /// </summary>
        internal User GetCurrentUser(ComponentToken token, bool removeConnections = false)
        {
            try
            {
                Session session = LoginService.GetSession(token.SessionId, false);
                session.User.IsLicenseExpired = !LoginService.LicenseProvider.MainLicense.Verified || LoginService.LicenseProvider.MainLicense.Expired;
                if(session.ApplicationType != EApplicationType.Viewer)
                    this.CheckStatus(session.ApplicationType);
                return removeConnections ? session.User.RemoveConnections() : session.User;
            }
            catch (Exception ex)
            {
                Log("Couldn't get user.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Writes a debug entry, formatting s with o, only when logTempObject is true.
        /// </summary>
        private static void LogTempObject(string s, object o, bool logTempObject)
        {
            if (logTempObject)
                Logger.DebugFormat(s, o);
        }

        /// <summary>
        /// Error and Fatal messages go to Logger.Error together with the exception. Every other
        /// type is logged as Debug with the message only, so any exception passed with it is not
        /// recorded.
        /// </summary>
        internal static void Log(string message, Exception exception, ELogMessageType logMessageType)
        {
            if (logMessageType == ELogMessageType.Error || logMessageType == ELogMessageType.Fatal)
            {
                Logger.Error(message, exception);
            }
            else
            {
                Logger.Debug(message);
            }
        }
   }
}
