/*
 * Runs scheduled report distribution on a background timer, through one process-wide instance.
 * RunThread creates the instance and starts a thread that opens an automatic session, reads the
 * distribution and e-mail notification settings, and passes them to Refresh. Refresh rebuilds the
 * timer whenever at least one project is configured for distribution. Each tick builds a window
 * one interval long that ends now, loads the report schedules of each configured project, and
 * expands advanced schedules into one report per shared-field value. ScheduleReport then decides
 * whether each report falls into the window, and it can defer a weekend hit until a later weekday
 * tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Helpers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.Common;

namespace WcfDataService.Code.ReportGenerator {
    public class ReportDistributor {
        /// <summary>
        /// Set once by RunThread; while it is non-null, further RunThread calls are refused.
        /// </summary>
        private static ReportDistributor _instance;
        /// <summary>
        /// IDs of reports whose scheduled time fell on a weekend with GenerateOnNext. Each ID is
        /// removed and its report generated on the next tick that is not on a weekend and reaches
        /// ScheduleReport for that report. The list lives in memory only.
        /// </summary>
        private readonly List<string> _schedulesToGeneration = new List<string>();
        /// <summary>
        /// Replaced by Refresh whenever new notification settings arrive. Every report created
        /// afterwards receives the current instance.
        /// </summary>
        private ReportEMailNotificationManager _reportEmailNotificationManager;
        private readonly ServiceProvider _serviceProvider;
        /// <summary>
        /// Disposed and recreated by Refresh, so a changed interval takes effect on the next
        /// Refresh.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Created on the worker thread in Ininitalize. Its SessionId and User are used for
        /// settings, project loading and data queries, so nothing here works before it exists.
        /// </summary>
        private AutoSession _autoSession;
        /// <summary>
        /// Kept across Refresh calls when a null replacement is passed. ReportsDistributionInterval
        /// is in milliseconds and is used both as the timer period and as the window length.
        /// </summary>
        private DistributionOptions _distributionOptions;

        /// <summary>
        /// Null until RunThread has been called.
        /// </summary>
        public static ReportDistributor Instance {
            get { return _instance; }
        }

        /// <summary>
        /// Private, so the only way to obtain an instance is RunThread, which keeps the
        /// single-instance rule in one place.
        /// </summary>
        private ReportDistributor(ServiceProvider serviceProvider) {
            if (serviceProvider == null) {
                throw new ArgumentNullException();
            }

            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Returns false and logs when an instance already exists. Otherwise it stores the instance
        /// before starting the worker thread, so Instance is available to callers immediately, even
        /// while initialization is still running on the new thread.
        /// </summary>
        internal static bool RunThread(ServiceProvider serviceProvider) {
            if (_instance != null) {
                ReportDistributionLogger.Error("Main thread has been started already.");

                return false;
            }

            _instance = new ReportDistributor(serviceProvider);
            var thread = new Thread(_instance.Start);
            thread.Start();

            return true;
        }

        /// <summary>
        /// Entry point of the thread started by RunThread. Once initialization finishes, the thread
        /// ends, and further work happens on timer callbacks.
        /// </summary>
        private void Start() {
            ReportDistributionLogger.Debug("Main thread started.");

            Ininitalize();
        }

        private void Ininitalize() {
            // The session must exist before InitCommonSettings, because the settings query uses
            // its SessionId.
            _autoSession = new AutoSession(_serviceProvider, EApplicationType.ReportDistribution, typeof(ReportDistributor).FullName);

            InitCommonSettings();
        }

        private void InitCommonSettings()
        {
            try
            {
                // Both settings types are requested in one call and then separated with OfType.
                // First throws if either type is missing from the result. The catch below then
                // logs the error and leaves the timer unstarted.
                var commonSettings = _serviceProvider.LoginService.GetAllObjects(_autoSession.SessionId, new[] { typeof(EMailNotificationsSettings), typeof(DistributionOptions) });
                Refresh(commonSettings.OfType<DistributionOptions>().First(), commonSettings.OfType<EMailNotificationsSettings>().First());

            }
            catch (Exception ex)
            {
                ReportDistributionLogger.Error(ex, "Couldn't strart distribution thread.");
            }
        }

        /// <summary>
        /// Also callable from outside through Instance when settings change. A null argument keeps
        /// the previously stored value instead of clearing it. The old timer is always disposed
        /// before a new one may start, so two timers never run from this method.
        /// </summary>
        public void Refresh(DistributionOptions distributionOptions, EMailNotificationsSettings emailNotificationsSettings)
        {
            _distributionOptions = distributionOptions ?? _distributionOptions;
            _reportEmailNotificationManager = emailNotificationsSettings != null ? new ReportEMailNotificationManager(emailNotificationsSettings) : _reportEmailNotificationManager;

            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            // An empty project list disables distribution entirely: the timer was already disposed
            // above and is not recreated.
            if (_distributionOptions.ReportsDistributionProjects.Count > 0)
            {
                // The interval is logged in seconds. For example, 300000 ms is reported as 300.
                ReportDistributionLogger.Debug("Starting distribution thread with interval {0} seconds.", _distributionOptions.ReportsDistributionInterval / 1000);
                StartTimerOnce();
            }
            else
            {
                ReportDistributionLogger.Debug("Report distribution is disabled.");
            }
        }

        /// <summary>
        /// callback from the timer will be called with specified interval
        /// </summary>
        private void StartTimerOnce()
        {
            // Refresh clears _timer before calling this method, so this guard only prevents a
            // second timer if the method is reached while one still exists.
            if (_timer != null)
            {
                return;
            }
            // A due time of 0 makes the first tick fire immediately. Later ticks follow every
            // ReportsDistributionInterval milliseconds on thread-pool threads.
            _timer = new Timer(TimerCallback, null, 0, _distributionOptions.ReportsDistributionInterval);
        }

        /// <summary>
        /// Runs report distribution on each timer tick
        /// </summary>
        private void TimerCallback(object state)
        {
            ReportDistributionLogger.Debug("Distribution thread started.");

            // Every exception is caught and logged here, so one failed run does not escape the
            // timer callback and the next tick still runs.
            try {
                DistributeReports();
            }
            catch (Exception ex) {
                ReportDistributionLogger.Error(ex, "Report distribution failed, error = '{0}'.");
            }
        }

        /// <summary>
        /// Distribute reports for all user projects
        /// </summary>
        private void DistributeReports()
        {
            // The window is the last interval up to now. For example, with an interval of 60000 ms
            // and the current time 10:05:00, the window runs from 10:04:00 to 10:05:00.
            // ScheduleReport treats From as inclusive and To as exclusive, so consecutive ticks do
            // not both claim the same start time.
            var from = new DateTime(DateTime.Now.Ticks - TimeSpan.FromMilliseconds(_distributionOptions.ReportsDistributionInterval).Ticks);
            var to = DateTime.Now;
            var dateTimeInterval = new DateTimeInterval(from, to);
            // Only projects visible to the automatic session's user are considered, and of those
            // only the ones listed in the distribution options.
            foreach (var project in _autoSession.User.Projects)
            {
                if (_distributionOptions.ReportsDistributionProjects.Contains(project.ProjectId))
                {
                    try
                    {
                        // Each project is wrapped on its own, so a failure in one project is
                        // logged and the remaining projects are still processed.
                        DistributeProjectReports(project, dateTimeInterval);
                    }
                    catch (Exception ex)
                    {
                        ReportDistributionLogger.Error(ex, "Distribution report failed for project '{0}'.", project.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Distribute reports for the specified user project
        /// </summary>
        private void DistributeProjectReports(ProjectDefinition projectDefinition, DateTimeInterval dateTimeInterval) {
            ReportDistributionLogger.Debug("Getting report scheldules for project '{0}'.", projectDefinition.Name);

            ReportSchedule[] reportSchedules;
            try {
                // Uses the static ServiceProvider.Instance rather than the injected
                // _serviceProvider field.
                var projectHolder = ServiceProvider.Instance.GetProjectHolder(new ComponentToken(_autoSession.SessionId, projectDefinition.ProjectId));
                reportSchedules = DocumentsHelper.Reports(projectHolder.Work).ToArray();
            }
            catch (Exception exception) {
                // If the schedules cannot be loaded, the whole project is skipped for this tick.
                ReportDistributionLogger.Error("Can`t load ReportSchedule documents", exception);
                return;
            }
                        

            ReportDistributionLogger.Debug("Got '{0}' reports, names: {1}.", reportSchedules.Length, string.Join(", ",reportSchedules.Select(el => string.Format("'{0}'",el.Name))));
            foreach (var reportSchedule in reportSchedules)
            {
                try
                {
                    // Each schedule runs in its own try block, so one broken report does not stop
                    // the others. Failures here are logged at Debug level, not Error.
                    ProcessReport(reportSchedule, projectDefinition, dateTimeInterval);
                }
                catch (Exception ex)
                {
                    ReportDistributionLogger.Debug(ex, string.Format("Processing report '{0}' failed.", reportSchedule.Name));
                }
            }
        }

        /// <summary>
        /// Adapt and run the specified report of the specified type
        /// </summary>
        private void ProcessReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, DateTimeInterval dateTimeInterval)
        {
            ReportDistributionLogger.Debug("Processing report '{0}', it is of {1} type.", reportSchedule.Name, reportSchedule.ReportType);
            // A schedule whose report has no views produces nothing for any report type.
            if (reportSchedule.Report.Views.Count == 0)
            {
                ReportDistributionLogger.Debug("Report '{0}' has no views, skipped.", reportSchedule.Name);
                return;
            }
            switch (reportSchedule.ReportType)
            {
                case ReportType.AdvancedReport:
                case ReportType.AdvancedGridExport:
                case ReportType.AdvancedCache:
                    // Advanced types expand into one report per shared-field value found in the
                    // request record. The record IDs come from the schedule's AdvancedDistribution
                    // settings.
                    IList<AbstractReport> advancedReports = GetAdnvancedReports(reportSchedule, projectDefinition, reportSchedule.AdvancedDistribution.RequestRecordId, reportSchedule.AdvancedDistribution.RecipientsRecordId);
                    foreach (var advancedReport in advancedReports){
                        ScheduleReport(advancedReport, dateTimeInterval);
                    }
                    break;
                case ReportType.BasicReport:
                    var basicReport = CreateBasicReport(reportSchedule, projectDefinition);
                    ScheduleReport(basicReport, dateTimeInterval);
                    return;
                case ReportType.GridExport:
                    var gridReport = CreateGridReport(reportSchedule, projectDefinition);
                    ScheduleReport(gridReport, dateTimeInterval);
                    return;
                case ReportType.Cache:
                    var cacheReport = CreateCacheReport(reportSchedule, projectDefinition);
                    ScheduleReport(cacheReport, dateTimeInterval);
                    return;
                default:
                    // An unknown report type throws here, and DistributeProjectReports catches and
                    // logs it for this schedule only.
                    throw new ArgumentOutOfRangeException(string.Format("Unexpected report type '{0}'.", reportSchedule.ReportType));
            }
        }

        /// <summary>
        /// Decides whether a report runs on this tick. A deferred ID takes precedence: it is
        /// removed and the report is generated without checking IsEnabled, StartTime or the window.
        /// Otherwise, a report with a StartTime in the past is stepped forward by its Interval
        /// until it reaches the window start. For example, with StartTime 08:00 and a one-hour
        /// interval, a window of 10:59:30 to 11:00:30 steps through 09:00, 10:00 and 11:00. The
        /// value 11:00 lies inside the window, so the report runs, while a window of 10:30 to 10:31
        /// ends at 11:00 and skips it.
        /// </summary>
        private void ScheduleReport(AbstractReport absReport, DateTimeInterval dateTimeInterval)
        {
            ReportDistributionLogger.Debug("Scheduling report '{0}'.", absReport.Name);
            DateTime now = DateTime.Now;
            if (_schedulesToGeneration.Contains(absReport.ID) && !now.IsWeekend())
            {
                _schedulesToGeneration.Remove(absReport.ID);
                absReport.GenerateAndDistribute();
                return;
            }
            if (!absReport.IsEnabled)
            {
                ReportDistributionLogger.Debug("It's disabled, skipping.");
                return;
            }
            if (absReport.StartTime >= now)
            {
                ReportDistributionLogger.Debug("Report start time '{0}' is more than current time '{1}', skipping.", absReport.StartTime, now);
                return;
            }
            DateTime currentStartTime = absReport.StartTime;
            // With an empty Interval the start time is never advanced. Such a report can only run
            // on the one tick whose window contains its StartTime.
            if (!absReport.Interval.IsEmpty && currentStartTime < dateTimeInterval.From)
            {
                while (currentStartTime < dateTimeInterval.From)
                {
                    currentStartTime = currentStartTime.AddDateTimeDuration(absReport.Interval);
                }
            }
            if (currentStartTime >= dateTimeInterval.From && currentStartTime < dateTimeInterval.To)
            {
                // The weekend check uses the current time, not the matched start time.
                if (absReport.WeekendScheduleType == EWeekendScheduleType.GenerateIgnoringWeekend || !now.IsWeekend())
                {
                    absReport.GenerateAndDistribute();
                    return;
                }
                // The Contains check keeps the deferred list free of duplicates when several
                // weekend ticks match the same report. Any other weekend type falls through to the
                // return below, so the run is simply dropped.
                if (absReport.WeekendScheduleType == EWeekendScheduleType.GenerateOnNext && now.IsWeekend() && !_schedulesToGeneration.Contains(absReport.ID))
                {
                    ReportDistributionLogger.Debug("It will be generated on next weekend.");
                    _schedulesToGeneration.Add(absReport.ID);
                    return;
                }
                return;
            }
            else
            {
                ReportDistributionLogger.Debug("It's not falling into the time interval '{0}', currentStartTime = '{1}'.", dateTimeInterval, currentStartTime);
            }
        }

        /// <summary>
        /// Create reports for specified record
        /// </summary>
        private IList<AbstractReport> GetAdnvancedReports(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, Guid requestRecordId, Guid recipientRecordId)
        {
            // Both records are read into dictionaries keyed by the shared-field value. A missing
            // record, loaded as null, becomes an empty dictionary. With no request record, no
            // reports are produced.
            ReportDistributionLogger.Debug("Generating advanced report '{0}' for project '{1}'.", reportSchedule.Name, projectDefinition.Name);

            List<AbstractReport> reportsToGenerate = new List<AbstractReport>();
            var projectHolder = ServiceProvider.Instance.GetProjectHolder(new ComponentToken(_autoSession.SessionId, projectDefinition.ProjectId));
            RecordDocument recipientRecord = DocumentsHelper.LoadDocumentOrNull<RecordDocument>(projectHolder.Work, recipientRecordId);
            RecordDocument requestsRecord = DocumentsHelper.LoadDocumentOrNull<RecordDocument>(projectHolder.Work, requestRecordId);
            var recipientRecordFields = recipientRecord == null
                ? new Dictionary<string, Dictionary<string, List<string>>>()
                : GetRecordData(recipientRecord, projectHolder);

            var requestsRecordFields = requestsRecord == null
                ? new Dictionary<string, Dictionary<string, List<string>>>()
                : GetRecordData(requestsRecord, projectHolder);

            // Recipient data is indexed by shared-field value so each request group can find its
            // recipients. The grouping in GetRecordData makes the keys unique, so Add does not
            // meet duplicates.
            var recipientRecords = new Dictionary<string, RecipientRecordsData>();
            foreach (var recipientRecordField in recipientRecordFields)
            {
                var data = new RecipientRecordsData(recipientRecordField.Value);
                recipientRecords.Add(recipientRecordField.Key, data);
            }

            // One report is created per distinct shared-field value in the request record. For
            // example, request rows with values "A", "A" and "B" yield two reports.
            foreach (var @request in requestsRecordFields)
            {
                string shareFieldValue = @request.Key;
                RecipientRecordsData recipientRecordData;
                // When no recipient row shares the value, TryGetValue leaves recipientRecordData
                // null, and the report is still created with null recipient data.
                recipientRecords.TryGetValue(shareFieldValue, out recipientRecordData);
                AbstractReport reportToGenerate = null;
                switch (reportSchedule.ReportType)
                {
                    case ReportType.AdvancedGridExport:
                        var requestRecordData = new GridRequestRecordsData(request.Value);
                        reportToGenerate = CreateGridExtractor(reportSchedule, projectDefinition, requestRecordData, recipientRecordData);
                        break;
                    case ReportType.AdvancedReport:
                        var requestReportData = new RequestRecordsData(request.Value);
                        reportToGenerate = CreateAdvancedReport(reportSchedule, projectDefinition, requestReportData, recipientRecordData);
                        break;
                    case ReportType.AdvancedCache:
                        var cacheReportData = new RequestRecordsData(request.Value);
                        // Cache reports take only request data; recipient data is not passed.
                        reportToGenerate = CreateAdvancedCacheReport(reportSchedule, projectDefinition, cacheReportData);
                        break;
                    default:
                        ReportDistributionLogger.Error("Incorrect report type '{0}'.", reportSchedule.ReportType);
                        break;
                }
                // Only the default branch leaves the report null, so an unexpected type is logged
                // and skipped instead of throwing.
                if (reportToGenerate != null)
                {
                    reportsToGenerate.Add(reportToGenerate);
                }
            }
            ReportDistributionLogger.Debug("Report '{0}' has been expanded into {1} reports.", reportSchedule.Name, reportsToGenerate.Count);
            return reportsToGenerate;
        }

        /// <summary>
        /// These factory methods all pass the distributor's current session, service provider,
        /// notification manager and options to the report object. A Refresh made later does not
        /// reach reports that were already created.
        /// </summary>
        private AdvancedGridExport CreateGridExtractor(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, GridRequestRecordsData requestRecordData, RecipientRecordsData recipientRecordData)
        {
            var extractor = new AdvancedGridExport(reportSchedule, projectDefinition, _autoSession, _serviceProvider, _reportEmailNotificationManager, _distributionOptions, requestRecordData, recipientRecordData);
            return extractor;
        }

        private AdvancedReport CreateAdvancedReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, RequestRecordsData requestData, RecipientRecordsData recipientRecordData)
        {
            var report = new AdvancedReport(reportSchedule, projectDefinition, _autoSession, _serviceProvider, _reportEmailNotificationManager, _distributionOptions, requestData, recipientRecordData);
            return report;
        }

        private AdvancedCacheReport CreateAdvancedCacheReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, RequestRecordsData requestData)
        {
            var report = new AdvancedCacheReport(reportSchedule, projectDefinition, _autoSession, _serviceProvider, _reportEmailNotificationManager, _distributionOptions, requestData);
            return report;
        }

        private BasicReport CreateBasicReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition)
        {
            var report = new BasicReport(reportSchedule, projectDefinition, _autoSession, _serviceProvider, _reportEmailNotificationManager, _distributionOptions);
            return report;
        }

        private CacheReport CreateCacheReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition)
        {
            var report = new CacheReport(reportSchedule, projectDefinition, _autoSession, _serviceProvider, _reportEmailNotificationManager, _distributionOptions);
            return report;
        }

        private GridExport CreateGridReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition)
        {
            var report = new GridExport(reportSchedule, projectDefinition, _autoSession, _serviceProvider, _reportEmailNotificationManager, _distributionOptions);
            return report;
        }

        /// <summary>
        /// Reads every row of a record and groups field values by the row's shared-field value. The
        /// result maps each shared-field value to a dictionary of field ID to collected values.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<string>>> GetRecordData(RecordDocument record, 
            ProjectStorageHolder project)
        {
            // Result
            var result = new Dictionary<string, Dictionary<string, List<string>>>();
            
            // Components
            var recordSeries = new List<RecordSeries>();
            // Holds the position of the shared field among the record items, matched to ShareId
            // ignoring case. Rows are later grouped by the cell at this position.
            var shareFieldIndex = -1;
            for (var i = 0; i < record.Items.Count; i++)
            {
                var field = record.Items[i];
                // One series is built per record field, in item order. Row cells are later read by
                // the same index, which relies on cells following this series order.
                var series = ComponentsHelper.GetRecordSeries(field, record.Id);
                recordSeries.Add(series);
                if (string.Compare(field.Id, PredefinedRecordFields.SharedFields.ShareId.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    shareFieldIndex = i;
                }
            }
            
            // A temporary component with a record-grid appearance, used only to drive the data
            // query below.
            var component = new Component
                                {
                                    Appearances = new BaseComponentAppearance[]
                                                      {
                                                          new RecordGridAppearance(),
                                                      }
                                };


            component.DataDefinition.Series.AddRange(recordSeries);
            // The custom date type with a default interval is the setting passed for the query's
            // time range.
            component.DataDefinition.TimeSettings.ChartDateType = EChartDateType.Custom;
            component.DataDefinition.TimeSettings.Interval = new DateTimeInterval();
            var request = new DataRequestConfiguration
            {
                DisplayRecords = true
            };
            // A null start index together with DisplayRecords is the request sent for the record
            // rows.
            request.StartResultIndex = null;

            // Filters
            foreach (var series in recordSeries)
            {
                // Each series gets a filter with an empty list of dimension values.
                var filter = new SeriesFilter(new List<DimensionFilterValues>(), series.SeriesId);
                request.SeriesFilters.Add(filter);
            }

            ComponentData componentData = null;
            try
            {
                componentData = CommonDataProvider.GetData(_autoSession.Session, project, request, 
                                                           component, null);
            }
            catch(Exception exception)
            {
                var message = string.Format("Couldn't get data for record '{0}'.", record);
                // The cause is wrapped with the record in the message. GetAdnvancedReports does
                // not catch it, so it reaches the per-schedule handler in
                // DistributeProjectReports.
                throw new Exception(message, exception);
            }


            // ReSharper disable PossibleNullReferenceException
            foreach (var rowData in componentData.DataRows)
            // ReSharper restore PossibleNullReferenceException
            {
                // Rows without a shared-field value are ignored entirely.
                object shareRawResult = rowData.Cells[shareFieldIndex].RawResult;
                if (shareRawResult == null)
                {
                    continue;
                }
                string shareFieldValue = shareRawResult.ToString();
                Dictionary<string, List<string>> table;
                // The first row with a given value creates a table with an empty list for every
                // field. A field with no values therefore still appears, with an empty list.
                if ( !result.TryGetValue(shareFieldValue, out table))
                {
                    table = new Dictionary<string, List<string>>();
                    record.Items.ForEach(field => table.Add(field.Id, new List<string>()));
                    result.Add(shareFieldValue, table);
                }

                // Non-null, non-empty cell values are appended as strings, including the shared
                // field itself. For example, rows (A, "r1"), (A, "r2") and (B, "") give A: Share
                // ["A","A"], Name ["r1","r2"] and B: Share ["B"], Name [].
                for (int i = 0; i < record.Items.Count; i++)
                {
                    DimensionItem field = record.Items[i];

                    IxbeDor.Insight.DataDefs.DataService.CellData data = rowData.Cells[i];
                    if (data.RawResult != null && data.RawResult.ToString() != string.Empty)
                    {
                        table[field.Id].Add(data.RawResult.ToString());
                    }
                }
            }
            return result;

        }
    }
}
