/*
 * Builds and runs scheduled report distributions for one tenant. The constructor takes the
 * caller's session, loads the distribution options and e-mail notification settings, and reads the
 * file path settings; Refresh can swap the settings later. GenerateAndDistribute opens a separate
 * automatic session, finds the project and report schedule, and passes a deep copy to
 * ProcessReport, which picks the report kind by type, checks its schedule and generates it.
 * Advanced types first expand into one report per shared value found in the request record data,
 * joined to the recipient record data built by GetRecordData. Each public entry point logs its
 * automatic session out when done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.ReportGenerator
{
    public class ReportDistributor
    {
        private readonly WebServiceProvider _serviceProvider;
        /// <summary>
        /// Built from the e-mail notification settings and passed to every report created here; it
        /// is replaced when Refresh gets non-null settings.
        /// </summary>
        private ReportEMailNotificationManager _reportEmailNotificationManager;
        /// <summary>
        /// Only projects whose ids are listed in its ReportsDistributionProjects get reports
        /// generated or dimension values returned.
        /// </summary>
        private DistributionOptions _distributionOptions;
        private IFilePathSettings _filePathSettings;
        private readonly string _tenantId;
        /// <summary>
        /// Session of the token given to the constructor; its user is the user under which each
        /// automatic session is opened.
        /// </summary>
        private readonly Session _session;

        public ReportDistributor(WebServiceProvider provider, ComponentToken token, string tenantId)
        {
            _serviceProvider = provider;
            _tenantId = tenantId;

            _session = _serviceProvider.GetSession(token.SessionId);

            // Both settings objects are fetched in one call and picked out by type. First throws
            // InvalidOperationException when either type is absent, so construction fails without
            // both settings.
            IList<InsightObject> settings = _serviceProvider.LoginService.GetAllObjects(token.SessionId,
                new string[] { "DistributionOptions", "EMailNotificationsSettings" }, tenantId, true);
            InitSettings(settings.OfType<DistributionOptions>().First(), settings.OfType<EMailNotificationsSettings>().First());

            _filePathSettings = _serviceProvider.GetFilePathSettings(token);
        }

        /// <summary>
        /// A null argument leaves the current value in place, so Refresh can update one setting
        /// without clearing the other.
        /// </summary>
        private void InitSettings(DistributionOptions distributionOptions, EMailNotificationsSettings emailNotificationsSettings)
        {
            _distributionOptions = distributionOptions ?? _distributionOptions;
            _reportEmailNotificationManager = emailNotificationsSettings != null ? new ReportEMailNotificationManager(emailNotificationsSettings) : _reportEmailNotificationManager;
        }

        public void Refresh(DistributionOptions distributionOptions, EMailNotificationsSettings emailNotificationsSettings)
        {
            InitSettings(distributionOptions, emailNotificationsSettings);
        }

        /// <summary>
        /// Dispatches one schedule by its type. For advanced types, a null or empty instanceId runs
        /// every report the schedule expands into; otherwise only the one whose ID matches runs.
        /// The dimension filter value is applied only to basic reports, and every report must pass
        /// CheckReportSchedule before it is generated.
        /// </summary>
        private void ProcessReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition,
                                   string instanceId, DimensionFilterValue dimensionFilterValue, AutoSession autoSession)
        {
            ReportDistributionLogger.Debug("Processing report '{0}', it is of {1} type.", reportSchedule.Name, reportSchedule.ReportType
                );
            // A schedule without views is logged and skipped before any report object is built.
            if (reportSchedule.Report.Views.Count == 0)
            {
                ReportDistributionLogger.Debug("Report '{0}' has no views, skipped.", reportSchedule.Name);
                return;
            }

            switch (reportSchedule.ReportType)
            {
                case ReportType.Advanced:
                case ReportType.AdvancedGridExport:
                case ReportType.AdvancedCacheSmsExport:
                    foreach (AbstractReport advancedReport in GetAdvancedReports(reportSchedule, projectDefinition,
                        reportSchedule.AdvancedDistribution.RequestRecordId,
                        reportSchedule.AdvancedDistribution.RecipientsRecordId, autoSession))
                    {
                        if (string.IsNullOrEmpty(instanceId) || advancedReport.ID == instanceId)
                        {
                            if (CheckReportSchedule(advancedReport))
                            {
                                advancedReport.GenerateAndDistribute();
                            }
                        }
                    }
                    break;
                case ReportType.Basic:
                    BasicReport basicReport = CreateBasicReport(reportSchedule, projectDefinition, autoSession);
                    basicReport.DimensionFilterValue = dimensionFilterValue;
                    if (CheckReportSchedule(basicReport))
                    {
                        basicReport.GenerateAndDistribute();                        
                    }
                    break;
                case ReportType.GridExport:
                    GridExport gridExport = CreateGridReport(reportSchedule, projectDefinition, autoSession);
                    if (CheckReportSchedule(gridExport))
                    {
                        gridExport.GenerateAndDistribute();
                    }
                    break;
                case ReportType.CacheSmsExport:
                    CacheReport cacheReport = CreateCacheReport(reportSchedule, projectDefinition, autoSession);
                    if (CheckReportSchedule(cacheReport))
                    {
                        cacheReport.GenerateAndDistribute();
                    }
                    break;
                // Any type not listed above throws, so a new ReportType needs its own case here.
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unexpected report type '{0}'.", reportSchedule.ReportType));
            }
        }

        /// <summary>
        /// Lets a report through only if it is enabled, its start time is not later than the
        /// current local time, and its weekend setting allows today. StopWeekend and
        /// GenerateOnNextWeekday both skip on weekend days here and differ only in the logged
        /// message. Example: a report whose start time is tomorrow returns false today.
        /// </summary>
        private bool CheckReportSchedule(AbstractReport absReport)
        {
            DateTime now = DateTime.Now;
            if (!absReport.IsEnabled)
            {
                ReportDistributionLogger.Debug("It's disabled, skipping.");
                return false;
            }
            if (absReport.StartTime > now)
            {
                ReportDistributionLogger.Debug("Report start time '{0}' is more than current time '{1}', skipping.",
                    absReport.StartTime,
                    now);
                return false;
            }
            if (absReport.WeekendScheduleType == EWeekendScheduleType.StopWeekend && TimeIntervalUtils.IsWeekend(now))
            {
                ReportDistributionLogger.Debug("Do not generate on weekend, skipping");
                return false;
            }
            if (absReport.WeekendScheduleType == EWeekendScheduleType.GenerateOnNextWeekday && TimeIntervalUtils.IsWeekend(now))
            {
                ReportDistributionLogger.Debug("It will be generated on next weekday, skipping.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Expands an advanced schedule into one report per shared value in the request record.
        /// When either record document loads as null, its data map is empty. With no request data
        /// the result is empty, and with no recipient data each report gets null recipients.
        /// </summary>
        private IList<AbstractReport> GetAdvancedReports(ReportSchedule reportSchedule,
            ProjectDefinition projectDefinition, Guid requestRecordId, Guid recipientRecordId, AutoSession autoSession)
        {
            ReportDistributionLogger.Debug("Generating advanced report '{0}' for project '{1}'.", reportSchedule.Name, projectDefinition.Name);
            List<AbstractReport> reports = new List<AbstractReport>();

            ProjectStorageHolder project = WebServiceProvider.Instance.GetProjectHolder(new ComponentToken(
                autoSession.SessionId, projectDefinition.ProjectId));
            RecordDocument recipientRecord = DocumentsHelper.LoadDocumentOrNull<RecordDocument>(project.Work, recipientRecordId);
            RecordDocument requestRecord = DocumentsHelper.LoadDocumentOrNull<RecordDocument>(project.Work, requestRecordId);
            var recipientsData = recipientRecord == null
                ? new Dictionary<string, Dictionary<string, List<string>>>()
                : GetRecordData(recipientRecord, project, autoSession.Session);
            var requestsData = requestRecord == null
                ? new Dictionary<string, Dictionary<string, List<string>>>()
                : GetRecordData(requestRecord, project, autoSession.Session);

            // Recipient rows are keyed by shared value; the keys come from a dictionary, so Add
            // never meets a duplicate.
            Dictionary<string, RecipientRecordsData> recipients = new Dictionary<string, RecipientRecordsData>();
            foreach (var pair in recipientsData)
            {
                RecipientRecordsData recipientRecordData = new RecipientRecordsData(pair.Value);
                recipients.Add(pair.Key, recipientRecordData);
            }

            // Example: request shared values A and B with recipient value A only give two reports,
            // A with its recipients and B with null recipient data.
            foreach (var pair in requestsData)
            {
                string sharedProp = pair.Key;
                RecipientRecordsData recipientRecordData;
                // TryGetValue leaves recipientRecordData null when no recipient row shares this
                // value.
                recipients.TryGetValue(sharedProp, out recipientRecordData);
                AbstractReport advReport = null;
                switch (reportSchedule.ReportType)
                {
                    case ReportType.AdvancedGridExport:
                        GridRequestRecordsData gridRequestRecordsData = new GridRequestRecordsData(pair.Value);
                        advReport = CreateGridExtractor(reportSchedule, projectDefinition, gridRequestRecordsData, recipientRecordData, autoSession);
                        break;
                    case ReportType.Advanced:
                        RequestRecordsData requestRecordsData = new RequestRecordsData(pair.Value);
                        advReport = CreateAdvancedReport(reportSchedule, projectDefinition, requestRecordsData, recipientRecordData, autoSession);
                        break;
                    // Cache SMS exports are built without recipient data.
                    case ReportType.AdvancedCacheSmsExport:
                        RequestRecordsData cacheRequestRecordsData = new RequestRecordsData(pair.Value);
                        advReport = CreateAdvancedCacheReport(reportSchedule, projectDefinition, cacheRequestRecordsData, autoSession);
                        break;
                    // Any other type logs an error and adds nothing, so that shared value yields
                    // no report.
                    default:
                        ReportDistributionLogger.Error("Incorrect report type '{0}'.", reportSchedule.ReportType);
                        break;
                }
                if (advReport != null)
                {
                    reports.Add(advReport);
                }
            }
            ReportDistributionLogger.Debug("Report '{0}' has been expanded into {1} reports.", reportSchedule.Name,
               reports.Count);
            return reports;
        }

        private AdvancedGridExport CreateGridExtractor(ReportSchedule reportSchedule, ProjectDefinition projectDefinition,
            GridRequestRecordsData requestRecordData, RecipientRecordsData recipientRecordData, AutoSession autoSession)
        {
            return new AdvancedGridExport(reportSchedule, projectDefinition, autoSession, _serviceProvider,
                    _reportEmailNotificationManager, _filePathSettings, requestRecordData, recipientRecordData);
        }

        private AdvancedReport CreateAdvancedReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition,
                RequestRecordsData requestData, RecipientRecordsData recipientRecordData, AutoSession autoSession)
        {
            return new AdvancedReport(reportSchedule, projectDefinition, autoSession, _serviceProvider,
                _reportEmailNotificationManager, _filePathSettings, requestData, recipientRecordData);
        }

        private AdvancedCacheReport CreateAdvancedCacheReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition,
                RequestRecordsData requestData, AutoSession autoSession)
        {
            return new AdvancedCacheReport(reportSchedule, projectDefinition, autoSession, _serviceProvider,
                    _reportEmailNotificationManager, _filePathSettings, requestData);
        }

        private BasicReport CreateBasicReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, AutoSession autoSession)
        {
            return new BasicReport(reportSchedule, projectDefinition, autoSession, _serviceProvider, _reportEmailNotificationManager,
                                    _filePathSettings);
        }

        private CacheReport CreateCacheReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, AutoSession autoSession)
        {
            return new CacheReport(reportSchedule, projectDefinition, autoSession, _serviceProvider, _reportEmailNotificationManager,
                                    _filePathSettings);
        }

        private GridExport CreateGridReport(ReportSchedule reportSchedule,
            ProjectDefinition projectDefinition, AutoSession autoSession)
        {
            return new GridExport(reportSchedule, projectDefinition, autoSession, _serviceProvider, _reportEmailNotificationManager, _filePathSettings);
        }

        /// <summary>
        /// Loads every row of a record and groups its field values by the record's ShareId field.
        /// The result maps each non-blank shared value to a table from field id to the non-empty
        /// values of that field across rows with that shared value. Example: rows (ShareId A, Mail
        /// x), (A, y) and (B, z) give A → {ShareId: [A, A], Mail: [x, y]} and B → {ShareId: [B],
        /// Mail: [z]}.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, List<string>>> GetRecordData(RecordDocument record, ProjectStorageHolder project, Session session)
        {
            Dictionary<string, Dictionary<string, List<string>>> dataRows = new Dictionary<string, Dictionary<string, List<string>>>();

            List<RecordSeries> recordSeries = new List<RecordSeries>();
            int sharedFieldNumber = -1;
            // One series is built per record item, in item order. The ShareId item is found by a
            // case-insensitive id match; if several items match, the last one wins.
            for (int i = 0; i < record.Items.Count; i++)
            {
                DimensionItem item = record.Items[i];
                RecordSeries itemSeries = ComponentsHelper.GetRecordSeries(item, record.Id);
                recordSeries.Add(itemSeries);
                if (string.Compare(item.Id, PredefinedRecordFields.SharedFields.ShareId.ToString(),StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sharedFieldNumber = i;
                }
            }

            // Without a ShareId field the rows cannot be grouped, so the method throws.
            if (sharedFieldNumber == -1)
            {
                throw new Exception(string.Format("{0} field is not found in record '{1}'", PredefinedRecordFields.SharedFields.ShareId, record.Name));
            }

            // A temporary grid component with a record grid appearance carries the series into the
            // data request.
            Component recordGrid = new Component();
            recordGrid.Appearances = new BaseComponentAppearance[] { new RecordGridAppearance() };
            recordGrid.DataDefinition.Series.AddRange(recordSeries);
            recordGrid.DataDefinition.TimeSettings.ChartDateType = EChartDateType.Last;
            recordGrid.DataDefinition.TimeSettings.Interval = new DateTimeInterval();

            // Records are requested with one filter per series, each holding an empty value list.
            DataRequestConfiguration request = new DataRequestConfiguration() { DisplayRecords = true };
            request.StartResultIndex = null;
            foreach (RecordSeries rSeries in recordSeries)
            {
                SeriesFilter filter = new SeriesFilter(new List<DimensionFilterValues>(), rSeries.SeriesId);
                request.SeriesFilters.Add(filter);
            }

            ComponentData data = null;
            // Any failure while fetching is rethrown as a general Exception naming the record,
            // with the original exception as its inner exception.
            try
            {
                data = CommonDataProvider.GetData(session, project, request, recordGrid);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Could not get data for record '{0}'.", record), ex);
            }

            foreach (RowData itemSet in data.DataRows)
            {
                Dictionary<string, List<string>> table;
                // Rows whose shared cell is null or blank are skipped entirely.
                if (itemSet.Cells[sharedFieldNumber].RawResult != null &&
                    !string.IsNullOrWhiteSpace(itemSet.Cells[sharedFieldNumber].RawResult.ToString()))
                {
                    string sharedValue = itemSet.Cells[sharedFieldNumber].RawResult.ToString();
                    // The first row of a shared value creates its table with an empty list for
                    // every record field, so later lookups by field id always find a list.
                    // Duplicate item ids would make Add throw.
                    if (!dataRows.TryGetValue(sharedValue, out table))
                    {
                        table = new Dictionary<string, List<string>>();
                        record.Items.ForEach(field =>
                        {
                            table.Add(field.Id, new List<string>());
                        });
                        dataRows.Add(sharedValue, table);
                    }
                    // Cells are read by item index, so this relies on the returned cells following
                    // the order of the series added above. Only empty text is skipped here, so
                    // whitespace-only values are still collected.
                    for (int i = 0; i < record.Items.Count; i++)
                    {
                        DimensionItem field = record.Items[i];
                        CellData cell = itemSet.Cells[i];
                        if (cell.RawResult != null && cell.RawResult.ToString() != string.Empty)
                        {
                            table[field.Id].Add(cell.RawResult.ToString());
                        }
                    }
                }

            }
            return dataRows;
        } 

        #region Situational Alerts distribution

        /// <summary>
        /// Runs one report of one project, optionally limited to an advanced instance and a
        /// dimension filter value. It does nothing when the project is not among the automatic
        /// session's projects, is not enabled for distribution, or has no report with this id.
        /// </summary>
        public void GenerateAndDistribute(Guid reportId, Guid projectId, string instanceId, DimensionFilterValue dimensionFilterValue)
        {
            // A new automatic session under the constructor session's user serves this call only;
            // the finally block logs it out even when processing throws.
            AutoSession autoSession = new AutoSession(_serviceProvider, EApplicationType.DistributionService,
                                                   typeof(ReportDistributor).FullName, _tenantId, _session.User);
            try
            {
                ProjectDefinition projectDefinition =
                    autoSession.GetProjects().FirstOrDefault(p => p.ProjectId == projectId);
                if (projectDefinition != null && _distributionOptions.ReportsDistributionProjects.Contains(projectId))
                {
                    ProjectStorageHolder project = _serviceProvider.GetProjectHolder(new ComponentToken(autoSession.SessionId, projectDefinition.ProjectId));
                    ReportSchedule reportSchedule = DocumentsHelper.Reports(project.Work).FirstOrDefault(r => r.Id == reportId);
                    if (reportSchedule != null)
                    {
                        // Processing gets a deep copy, so anything done to the schedule while the
                        // reports run does not touch the schedule loaded from the project work.
                        ReportSchedule copyofReport = reportSchedule.DeepClone();
                        ProcessReport(copyofReport, projectDefinition, instanceId, dimensionFilterValue, autoSession);
                    }
                }
            }
            finally
            {
                _serviceProvider.LoginService.Logout(null, autoSession.SessionId, _tenantId);
            }
        }

        /// <summary>
        /// Returns the filter values a basic report offers, or an empty list when the project is
        /// not enabled for distribution or the report is not found. Unlike GenerateAndDistribute,
        /// it takes the project definition from the project holder rather than from the session's
        /// project list.
        /// </summary>
        public List<DimensionFilterValue> GetDimensionValues(Guid reportId, Guid projectId)
        {
            AutoSession autoSession = new AutoSession(_serviceProvider, EApplicationType.DistributionService,
                                                   typeof(ReportDistributor).FullName, _tenantId, _session.User);
            try
            {
                if (_distributionOptions.ReportsDistributionProjects.Contains(projectId))
                {
                    ProjectStorageHolder project = _serviceProvider.GetProjectHolder(new ComponentToken(autoSession.SessionId, projectId));
                    ProjectDefinition projectDefinition = project.Project;
                    ReportSchedule reportSchedule = DocumentsHelper.Reports(project.Work).FirstOrDefault(r => r.Id == reportId);
                    if (reportSchedule != null)
                    {
                        return GetDimensionValues(reportSchedule, projectDefinition, autoSession);
                    }
                }
                return new List<DimensionFilterValue>();
            }
            finally
            {
                _serviceProvider.LoginService.Logout(null, autoSession.SessionId, _tenantId);
            }
        }

        /// <summary>
        /// Only basic reports whose report filter is Filtered and takes its values from a Manual
        /// source produce values; any other schedule gives an empty list.
        /// </summary>
        private List<DimensionFilterValue> GetDimensionValues(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, AutoSession autoSession)
        {
            List<DimensionFilterValue> dimensionFilterValues = new List<DimensionFilterValue>();
            var report = reportSchedule.Report;
            if (reportSchedule.ReportType == ReportType.Basic && report.ReportFilter != null &&
                report.ReportFilter.DataFiltering == DataFiltering.Filtered && report.ReportFilter.FilterValueSource == FilterValueSource.Manual)
            {
                // A basic report is built only to query its dimension values; it is neither
                // checked against its schedule nor generated.
                BasicReport basicReport = CreateBasicReport(reportSchedule, projectDefinition, autoSession);
                dimensionFilterValues.AddRange(basicReport.GetDimensionValues(report.ReportFilter));
            }

            return dimensionFilterValues;
        }
        #endregion
    }
}
