/*
 * Builds schedule-driven reports whose content depends on the schedule's filter settings.
 * Distribute picks the filtering mode. No filter produces one report. A table source queries the
 * values of a translation table and produces and delivers one report per value. Specific values
 * produce one report filtered by all of them together. Before each run FilterNames is set, and the
 * file name, attachment name and e-mail subject are all expanded from the schedule's file name
 * template using dates, quarters or those filter names.
 */
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Reports;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WcfDataService.Code.ReportGenerator
{
    internal class BasicReport
        : AbstractReport
    {
        internal BasicReport(
            ReportSchedule reportSchedule,
            ProjectDefinition projectDefinition,
            AutoSession autoSession,
            ServiceProvider serviceProvider,
            ReportEMailNotificationManager reportEmailNotificationManager,
            DistributionOptions distributionOptions)
            : base(reportSchedule, projectDefinition, autoSession, serviceProvider,
                reportEmailNotificationManager, distributionOptions) { }

        /// <summary>
        /// These scheduling properties pass the schedule's own values through unchanged.
        /// </summary>
        internal override string ID { get { return _reportSchedule.Id.ToString(); } }
        internal override string Name { get { return _reportSchedule.Name; } }
        internal override bool IsEnabled { get { return _reportSchedule.Enabled; } }
        internal override DateTime StartTime { get { return _reportSchedule.StartTime; } }
        internal override DateTimeDuration Interval { get { return _reportSchedule.Interval; } }
        internal override EWeekendScheduleType WeekendScheduleType
        {
            get { return _reportSchedule.WeekendScheduleType; }
        }

        /// <summary>
        /// Does nothing here. The bytes are fetched per filter run inside
        /// GenerateAndDistribute(ICollection), which the overridden Distribute calls once base
        /// GenerateAndDistribute reaches it.
        /// </summary>
        protected override void Generate()
        { }

        /// <summary>
        /// Lists the table values by querying a temporary component whose only series reads the
        /// "Name" attribute of the translation table in TTableId. The first cell of each returned
        /// row becomes one value. TTableId must parse as a GUID, or the Guid constructor throws.
        /// </summary>
        private List<DimensionFilterValue> GetDimensionValues(BasicReportFilter reportFilter)
        {
            List<DimensionFilterValue> result = new List<DimensionFilterValue>();
            Component component = CreateFakeComponent();
            TTSeries series = new TTSeries()
            {
                TranslationTable
                    = new IxbeDor.Insight.Common.RepositoryInterfaces.DocumentReference<
                        TranslationTable>(new Guid(reportFilter.TTableId)),
                TTAttributeName = "Name"
            };
            component.DataDefinition.Series.Add(series);
            DataRequestConfiguration request = new DataRequestConfiguration()
            {
                StartResultIndex = null
            };
            request.SeriesFilters.Add(new SeriesFilter(series.SeriesId));
            IxbeDor.Insight.DataDefs.Project.ProjectStorageHolder projektHolder
                = ServiceProvider.Instance.GetProjectHolder(
                    new ComponentToken(_autoSession.SessionId, _projectDefinition.ProjectId));
            ComponentData data = CommonDataProvider.GetData(
                _autoSession.Session, projektHolder, request, component, null);
            // A null result gives an empty list, and for the table source no report is then
            // produced or sent.
            if (data != null)
            {
                foreach (RowData row in data.DataRows)
                {
                    result.Add(new DimensionFilterValue(row.Cells[0]));
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the filter into the schedule's report definition before fetching. Null clears
        /// Filters to an empty list; otherwise one group filter is built from all given values. The
        /// definition is changed in place, so the last run's filter remains on it afterwards.
        /// </summary>
        protected virtual void GenerateAndDistribute(ICollection<DimensionFilterValue> dimensionValues)
        {
            if (dimensionValues == null)
            {
                _reportSchedule.Report.Filters = new List<GroupFilter>();
            }
            else
            {
                ReportDistributionLogger.Debug(
                    "Creating filter based on dimension values [{0}{1}].",
                    string.Join(", ", dimensionValues.Take(_maxNamesInStringInfo)),
                    dimensionValues.Count > _maxNamesInStringInfo ? "..." : string.Empty);
                _reportSchedule.Report.Filters = new List<GroupFilter>()
                {
                    _reportSchedule.Report.ReportFilter.GetFilter(dimensionValues)
                };
            }
            // Calling base.Distribute directly delivers the bytes without re-entering this class's
            // Distribute override, which would start the filter dispatch again.
            _binaryReport = GetBinaryReport();
            base.Distribute();
        }

        /// <summary>
        /// Gives the data query a component with a fresh id, a one-element appearance array whose
        /// slot is left null, and a driver appearance.
        /// </summary>
        private static Component CreateFakeComponent()
        {
            Component result = new Component() { Id = Guid.NewGuid() };
            result.Appearances = new IxbeDor.Insight.DataDefs.Components.Appearances.BaseComponentAppearance[1];
            result.ComponentAppearance = new IxbeDor.Insight.DataDefs.Components.Appearances.DriverAppearance();
            return result;
        }

        /// <summary>
        /// Replaces base delivery with a dispatch on the filter mode. FilterNames must be assigned
        /// before every GenerateAndDistribute call, because the naming properties read it during
        /// delivery.
        /// </summary>
        protected override void Distribute()
        {
            ReportDistributionLogger.Debug("Generating report '{0}' for project = '{1}'.",
                _reportSchedule.Name, _projectDefinition.Name);
            BasicReportFilter reportFilter = _reportSchedule.Report.ReportFilter;
            switch (reportFilter.DataFiltering)
            {
                case DataFiltering.None:
                    ReportDistributionLogger.Debug("Genereting report with no filters.");
                    FilterNames = new List<string>() { "No filter" };
                    GenerateAndDistribute(null); break;
                case DataFiltering.FilterValue:
                    {
                        ReportDistributionLogger.Debug("Genereting report by dimension values.");
                        switch (reportFilter.FilterValueSource)
                        {
                            case FilterValueSource.Table:
                                List<DimensionFilterValue> values = GetDimensionValues(reportFilter);
                                // Each value gets its own report and delivery. Values "North" and
                                // "South" give two files or mails, each named from that value's
                                // representation.
                                foreach (DimensionFilterValue value in values)
                                {
                                    FilterNames = new List<string>() { value.GetRepresentation() };
                                    GenerateAndDistribute(new List<DimensionFilterValue>() { value });
                                }
                                break;
                            case FilterValueSource.Specific:
                                // An empty specific list falls back to the unfiltered report
                                // labelled "No filter".
                                if (reportFilter.FilterSpecificValues.Count == 0)
                                {
                                    FilterNames = new List<string>() { "No filter" };
                                    GenerateAndDistribute(null);
                                }
                                else
                                {
                                    FilterNames = reportFilter.FilterSpecificValues.Select(
                                           el => el.GetRepresentation()).ToList();
                                    GenerateAndDistribute(reportFilter.FilterSpecificValues);
                                }
                                break;
                            default: throw new ArgumentOutOfRangeException(string.Format(
                                "Unexpected data filtering type '{0}'.", reportFilter.DataFiltering));
                        }
                        break;
                    }
                default: throw new ArgumentOutOfRangeException(string.Format(
                    "Unexpected data filtering type '{0}'.", reportFilter.DataFiltering));
            }
        }

        private ICollection<string> FilterNames { get; set; }

        protected override string FileName
        { get { return RevealTemplatedFileName(FilterNames); } }

        protected override string FileExtension { get { return _reportExtension; } }

        protected override string AttachmentFileName
        {
            get
            {
                // Keeps the attachment name within 40 characters including the dot and extension.
                // With "pdf", the base name is cut to 36 characters.
                int maxAttachNameLength = 40 - (_reportExtension.Length + 1);

                string result = RevealTemplatedFileName(this.FilterNames);

                if (result.Length > maxAttachNameLength)
                {
                    result = result.Substring(0, maxAttachNameLength);
                }

                return result;
            }
        }

        protected override DistributionTarget DistributionTarget
        { get { return _reportSchedule.DistributionTarget; } }

        protected override string TargetDirectory
        { get { return _distributionOptions.ReportTargetDirectory; } }

        protected override string EmailSubject
        { get { return string.Format("{0}", RevealTemplatedFileName(this.FilterNames)); } }

        /// <summary>
        /// Each token is written as "&lt;" plus the enum member's description plus "&gt;". Replace
        /// swaps every occurrence of a token at once, and the loop then checks again. Text that
        /// matches no token is kept as is.
        /// </summary>
        private string RevealTemplatedFileName(ICollection<string> filterNames)
        {
            string revealedName = _reportSchedule.FileNameTemplate;
            foreach (FileNameTemplate type in Enum.GetValues(typeof(FileNameTemplate)))
            {
                string token = string.Format("<{0}>", EnumHelper.GetEnumDescription(type));
                int pos = revealedName.IndexOf(token);
                while (pos != -1)
                {
                    string representation = RevealFileNameTemplate(type, filterNames);
                    revealedName = revealedName.Replace(token, representation);
                    pos = revealedName.IndexOf(token);
                }
            }
            return revealedName;
        }

        /// <summary>
        /// Results depend on the local clock and current culture. Template members not handled in
        /// the switch become an empty string.
        /// </summary>
        private string RevealFileNameTemplate(
            FileNameTemplate fileNameTemplate, ICollection<string> filterNames)
        {
            string result = string.Empty;
            int quarter;
            switch (fileNameTemplate)
            {
                case FileNameTemplate.CurrentDate:
                    result = DateTime.Now.ToShortDateString(); break;
                case FileNameTemplate.CurrentMonth:
                    result = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(
                        DateTime.Now.Month); break;
                case FileNameTemplate.CurrentQuarter:
                    // The quarter comes from the month: May (5) gives (4 / 3) + 1 = 2.
                    quarter = ((DateTime.Now.Month - 1) / 3) + 1;
                    result = quarter.ToString(); break;
                case FileNameTemplate.CurrentYear:
                    result = DateTime.Now.Year.ToString(); break;
                case FileNameTemplate.FilterName:
                    // Only the first 10 filter names are used, joined with "_".
                    result = string.Join("_", filterNames.Take(_maxNamesInStringInfo)); break;
                case FileNameTemplate.PreviousDate:
                    result = DateTime.Now.AddDays(-1).ToShortDateString(); break;
                case FileNameTemplate.PreviousMonth:
                    // January wraps to December (12).
                    int month = DateTime.Now.Month == 1 ? 12 : DateTime.Now.Month - 1;
                    result = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month); break;
                case FileNameTemplate.PreviousQuarter:
                    // May gives 4 / 3 = 1. January to March give 0, which is mapped to 4; the year
                    // is not adjusted.
                    quarter = ((DateTime.Now.Month - 1) / 3);
                    quarter = quarter == 0 ? 4 : quarter;
                    result = quarter.ToString(); break;
                case FileNameTemplate.PreviousYear:
                    result = (DateTime.Now.Year - 1).ToString(); break;
            }

            // Characters not allowed in file names become "_". For example, slashes in a culture's
            // short date are replaced.
            foreach (var @char in Path.GetInvalidFileNameChars())
            {
                if (result.Contains(@char)) { result = result.Replace(@char, '_'); }
            }

            return result;
        }
    }
}
