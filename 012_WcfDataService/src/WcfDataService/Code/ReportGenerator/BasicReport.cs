/*
 * Produces one scheduled report from its ReportSchedule and hands the result to the base class for
 * distribution. Distribute picks the filtering mode, sets FilterNames and calls
 * GenerateAndDistribute once per filter set. That method writes the filters onto the schedule's
 * Report, builds the bytes through GetBinaryReport and calls base.Distribute. During that
 * distribution the file name, attachment name, e-mail subject and body expand <...> placeholders
 * from FilterNames and the current date. FilterNames must therefore be set before each
 * GenerateAndDistribute call. Dimension values for per-value runs come from a translation table
 * queried through a throwaway component.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.ApplicationResources;
using WcfDataService.Code.PdfHelpers;

using Ixbedor.Insight.Pdf;

using log4net;

namespace WcfDataService.Code.ReportGenerator
{
    internal class BasicReport : AbstractReport
    {
        internal BasicReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, AutoSession autoSession, WebServiceProvider serviceProvider, ReportEMailNotificationManager reportEmailNotificationManager,
            IFilePathSettings filePathSettings)
            : base(reportSchedule, projectDefinition, autoSession, serviceProvider, reportEmailNotificationManager, filePathSettings)
        {

        }

        internal override string ID
        {
            get
            {
                return _reportSchedule.Id.ToString();
            }
        }

        internal override string Name
        {
            get
            {
                return _reportSchedule.Name;
            }
        }

        internal override bool IsEnabled
        {
            get { return _reportSchedule.Enabled; }
        }

        internal override DateTime StartTime
        {
            get { return _reportSchedule.StartTime; }
        }

        internal override DateTimeDuration Interval
        {
            get { return _reportSchedule.Interval; }
        }

        internal override EWeekendScheduleType WeekendScheduleType
        {
            get { return _reportSchedule.WeekendScheduleType; }
        }

        /// <summary>
        /// When set, a BasedOnRecordValue run produces a single report for this value instead of
        /// one per translation-table value.
        /// </summary>
        internal DimensionFilterValue DimensionFilterValue { get; set; }

        protected override void Generate()
        {

        }

        /// <summary>
        /// Reads the Name attribute of every row of the filter's translation table by attaching one
        /// TTSeries to a new component and requesting its data with no start index. TTableId must
        /// parse as a Guid or the Guid constructor throws. Each row's first cell becomes one value;
        /// a null data result gives an empty list.
        /// </summary>
        public List<DimensionFilterValue> GetDimensionValues(BasicReportFilter reportFilter)
        {
            List<DimensionFilterValue> dimensionValues = new List<DimensionFilterValue>();
            Component fakeComponent = CreateFakeComponent();
            TTSeries ttSeries = new TTSeries
            {
                TranslationTable = new IxbeDor.Insight.Common.RepositoryInterfaces.DocumentReference<IxbeDor.Insight.DataDefs.DocumentModels.TranslationTable>(new Guid(reportFilter.TTableId)),
                TTAttributeName = "Name"
            };

            fakeComponent.DataDefinition.Series.Add(ttSeries);
            DataRequestConfiguration reqConfiguration = new DataRequestConfiguration
            {
                StartResultIndex = null
            };
            reqConfiguration.SeriesFilters.Add(new SeriesFilter(ttSeries.SeriesId));

            ProjectStorageHolder projectHolder = WebServiceProvider.Instance.GetProjectHolder(new ComponentToken(_autoSession.SessionId, _projectDefinition.ProjectId));
            ComponentData data = CommonDataProvider.GetData(_autoSession.Session, projectHolder, reqConfiguration, fakeComponent, null);

            if (data != null)
            {
                foreach (var rowData in data.DataRows)
                {
                    dimensionValues.Add(new DimensionFilterValue(rowData.Cells[0]));
                }
            }

            return dimensionValues;
        }

        /// <summary>
        /// A null collection clears Report.Filters so the report runs unfiltered; otherwise all
        /// values go into one GroupFilter built by the report's filter. Report.Filters lives on the
        /// shared schedule and is overwritten on each call, and it has to be set before
        /// GetBinaryReport reads the report.
        /// </summary>
        protected virtual void GenerateAndDistribute(ICollection<DimensionFilterValue> dimensionValues)
        {
            if (dimensionValues == null)
            {
                _reportSchedule.Report.Filters = new List<GroupFilter>();
            }
            else
            {
                // Logs at most ten values, with "..." appended when there are more: twelve values
                // log the first ten followed by "...".
                ReportDistributionLogger.Debug("Creating filter based on dimension values [{0}{1}].",
                    String.Join(", ", dimensionValues.Take(10)), dimensionValues.Count > 10 ? "..." : String.Empty);
                _reportSchedule.Report.Filters = new List<GroupFilter>
                {
                    _reportSchedule.Report.ReportFilter.GetFilter(dimensionValues)
                };
            }

            // _binaryReport is what base.Distribute sends; subclasses change the bytes by
            // overriding GetBinaryReport.
            _binaryReport = GetBinaryReport();
            base.Distribute();
        }

        private static Component CreateFakeComponent()
        {
            // Gets a new id, a one-slot Appearances array and a DriverAppearance;
            // GetDimensionValues then adds its series to the DataDefinition.
            Component fakeComponent = new Component
            {
                Id = Guid.NewGuid(),
                Appearances = new BaseComponentAppearance[1],
                ComponentAppearance = new DriverAppearance()
            };
            return fakeComponent;
        }

        protected override void Distribute()
        {
            ReportDistributionLogger.Debug("Generating report '{0}' for project = '{1}'.", Name, _projectDefinition.Name);
            BasicReportFilter reportFilter = _reportSchedule.Report.ReportFilter;

            // NoDataBasedFilter makes one unfiltered report; DimensionValuesBased makes one report
            // for fixed values or one per record value.
            switch (reportFilter.DataFiltering)
            {
                case DataFiltering.NoDataBasedFilter:
                    ReportDistributionLogger.Debug("Generating report with no filters.");
                    FilterNames = new List<string> { "No filter" };
                    GenerateAndDistribute(null);
                    break;
                case DataFiltering.DimensionValuesBased:
                    ReportDistributionLogger.Debug("Generating report by dimension values.");
                    switch (reportFilter.FilterValueSource)
                    {
                        case FilterValueSource.BasedOnFilterProperties:
                            // An empty list of specific values falls back to one unfiltered report
                            // named "No filter".
                            if (reportFilter.FilterSpecificValues.Count == 0)
                            {
                                FilterNames = new List<string> { "No filter" };
                                GenerateAndDistribute(null);
                                return;
                            }

                            // All specific values go into a single report, and each value's
                            // representation becomes one entry of FilterNames.
                            FilterNames = reportFilter.FilterSpecificValues.Select(el => el.GetRepresentation()).ToList();
                            GenerateAndDistribute(reportFilter.FilterSpecificValues);
                            break;
                        case FilterValueSource.BasedOnRecordValue:
                            // A preset value produces one report for it alone and skips the
                            // translation-table query.
                            if (DimensionFilterValue != null)
                            {
                                FilterNames = new List<string> { DimensionFilterValue.GetRepresentation() };
                                GenerateAndDistribute(new List<DimensionFilterValue> { DimensionFilterValue });
                                return;
                            }

                            // Otherwise one report is made per translation-table value, each with
                            // that value as its only filter name. Three values give three
                            // generated and distributed reports; an empty table distributes
                            // nothing.
                            ICollection<DimensionFilterValue> dimensionValues = GetDimensionValues(reportFilter);
                            foreach (DimensionFilterValue dimensionValue in dimensionValues)
                            {
                                FilterNames = new List<string> { dimensionValue.GetRepresentation() };
                                GenerateAndDistribute(new List<DimensionFilterValue> { dimensionValue });
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(string.Format("Unexpected data filtering type '{0}'.", reportFilter.DataFiltering));
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unexpected data filtering type '{0}'.", reportFilter.DataFiltering));
            }
        }

        /// <summary>
        /// Set by Distribute before each GenerateAndDistribute and read by the name, subject and
        /// body properties while the base distributes.
        /// </summary>
        private ICollection<string> FilterNames { get; set; }

        protected override string FileName
        {
            get { return RevealTemplatedText(FilterNames, _reportSchedule.FileNameTemplate); }
        }

        protected override string FileExtension
        {
            get
            {
                return _reportExtension;
            }
        }

        protected override string AttachmentFileName
        {
            get
            {
                // Keeps file name plus extension within 39 characters: with a 4-character
                // extension the name is cut to its first 35 characters.
                int trimIndex = 39 - _reportExtension.Length;
                string fileName = RevealTemplatedText(FilterNames, _reportSchedule.FileNameTemplate);

                if (fileName.Length > trimIndex)
                    fileName = fileName.Substring(0, trimIndex);
                              
                return fileName;
            }
        }

        protected override DistributionTarget DistributionTarget
        {
            get
            {
                return _reportSchedule.DistributionTarget;
            }
        }

        protected override string TargetDirectory
        {
            get
            {
                // A rooted project report directory is used as is; a relative one is placed under
                // the file root and the project root directory.
                if (Path.IsPathRooted(_projectDefinition.ReportDirectory))
                {
                    return _projectDefinition.ReportDirectory;
                }

                return Path.Combine(SettingsManager.GetFileRootDirectory(),
                    _filePathSettings.ProjectRootDirectory, _projectDefinition.ReportDirectory);
            }
        }

        protected override string EmailSubject
        {
            get
            {
                // The subject is the expanded file-name template, not a separate subject template.
                return String.Format("{0}",
                    RevealTemplatedText(FilterNames, _reportSchedule.FileNameTemplate)
                );
            }
        }
        protected override string EmailBody
        {
            get
            {
                return String.Format("{0}",
                    RevealTemplatedText(FilterNames, _reportSchedule.EmailBody)
                );
            }
        }
        /// <summary>
        /// Replaces each placeholder of the form &lt;description&gt;, where the description belongs
        /// to a FileNameTemplate value, with its expansion. A null or empty template is returned
        /// unchanged. A value is computed only for placeholders present in the text, and
        /// placeholders matching no enum description stay as written.
        /// </summary>
        private string RevealTemplatedText(ICollection<string> filterNames, string template)
        {
            if (String.IsNullOrEmpty(template))
            {
                return template;
            }
            String fileName = template;

            foreach (FileNameTemplate templateName in System.Enum.GetValues(typeof(FileNameTemplate)))
            {
                String date = String.Format("<{0}>", EnumHelper.GetEnumDescription(templateName));
                int index = fileName.IndexOf(date);
                while (index != -1)
                {
                    String templateValue = this.RevealFileNameTemplate(templateName, filterNames);
                    fileName = fileName.Replace(date, templateValue);
                    index = fileName.IndexOf(date);
                }

            }
            return fileName;
        }

        /// <summary>
        /// Expands one placeholder from the local clock and current culture, the filter names or
        /// the report name. It then swaps characters that can't appear in a file name for '_'.
        /// </summary>
        private string RevealFileNameTemplate(FileNameTemplate fileNameTemplate, ICollection<string> filterNames)
        {
            string fileNameTemplateToDateTimeRepresentation = String.Empty;

            switch (fileNameTemplate)
            {
                case FileNameTemplate.Date:
                    fileNameTemplateToDateTimeRepresentation = DateTime.Now.ToShortDateString();
                    break;

                case FileNameTemplate.Month:
                    {
                        DateTimeFormatInfo dateTimeFormatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
                        fileNameTemplateToDateTimeRepresentation = dateTimeFormatInfo.GetMonthName(DateTime.Now.Month);
                        break;
                    }
                case FileNameTemplate.Quarter:
                    // Months 1-3 give 1, 4-6 give 2 and so on: May (5) gives 4 / 3 + 1 = 2.
                    int quarterIndex = (DateTime.Now.Month - 1) / 3 + 1;
                    fileNameTemplateToDateTimeRepresentation = quarterIndex.ToString();
                    break;
                case FileNameTemplate.Year:
                    fileNameTemplateToDateTimeRepresentation = DateTime.Now.Year.ToString();
                    break;
                case FileNameTemplate.DimensionValue:
                    // Only the first ten filter names are joined: names A, B and C give "A_B_C".
                    fileNameTemplateToDateTimeRepresentation = string.Join("_", filterNames.Take(10));
                    break;
                case FileNameTemplate.YesterdayDate:
                    fileNameTemplateToDateTimeRepresentation = (DateTime.Now.AddDays(-1)).ToShortDateString();
                    break;
                case FileNameTemplate.LastMonth:
                    {
                        // January wraps back to 12, December's name.
                        int number = (DateTime.Now.Month == 1) ? 12 : DateTime.Now.Month - 1;
                        fileNameTemplateToDateTimeRepresentation = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(number);
                        break;
                    }
                case FileNameTemplate.LastQuarter:
                    // The quarter before the current one: May gives 4 / 3 = 1, while January to
                    // March give 0, which becomes 4.
                    int quarter = (DateTime.Now.Month - 1) / 3;
                    quarter = quarter == 0 ? 4 : quarter;
                    fileNameTemplateToDateTimeRepresentation = quarter.ToString();
                    break;
                case FileNameTemplate.LastYear:
                    fileNameTemplateToDateTimeRepresentation = (DateTime.Now.Year - 1).ToString();
                    break;
                case FileNameTemplate.ReportName:
                    fileNameTemplateToDateTimeRepresentation = this.Name;
                    break;
                default:
                    // Unknown values expand to an empty string and are logged at Info level.
                    ReportDistributionLogger.Logger.Info(string.Format("FileNameTemplate::{0} unsupported", fileNameTemplate));
                    break;
            }

            // Short date strings may contain separators such as '/', which become '_' here.
            foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
            {
                if (fileNameTemplateToDateTimeRepresentation.Contains(invalidFileNameChar))
                {
                    fileNameTemplateToDateTimeRepresentation = fileNameTemplateToDateTimeRepresentation.Replace(invalidFileNameChar, '_');
                }
            }

            return fileNameTemplateToDateTimeRepresentation;
        }
    }
}
