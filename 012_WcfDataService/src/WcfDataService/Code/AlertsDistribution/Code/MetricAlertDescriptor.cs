/*
 * Evaluates a metric alert over a time interval and returns the data rows that should raise it.
 * The constructor builds one metric grid component: a time drilldown at the alert's interval, and
 * a dimension drilldown when the alert has a scope. It adds the metric series, plus a second
 * series to compare against when the alert compares with another metric or with the same metric
 * shifted in time. GetMetricValues sets that component's interval, fetches its rows and passes
 * each metric/compare pair to IsAlertNeeded, walking scoped rows one time slot at a time. The
 * constructor also resolves the metric's name and filters, the comparison text, and the message
 * cap read from settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation;
using WcfDataService.Code.ReportGenerator;
using Metric = IxbeDor.Insight.DataDefs.DocumentModels.Metric;

namespace WcfDataService.Code.AlertsDistribution.Code
{
    internal class MetricAlertDescriptor : BaseAlertDescriptor
    {
        #region Fields

        /// <summary>
        /// Request template built once and reused by every call to GetMetricValues; only its time
        /// interval is rewritten per call.
        /// </summary>
        private readonly Component _component;
        public readonly string MetricSettingName;
        public readonly Guid FilterId;
        public string CompareValueDescription;
        /// <summary>
        /// Cap on returned rows: 100 when the setting is missing or not an integer, and zero or
        /// less turns the cap off.
        /// </summary>
        private readonly int _maxMessagesCount;
        /// <summary>
        /// Distinct filters of the metric's dimensions, used by UserProperties to keep only the
        /// user properties that apply to this metric; left unset when the metric document can't be
        /// loaded.
        /// </summary>
        private readonly HashSet<Filter> _metricFilters;

        #endregion //Fields

        #region Constructors

        internal MetricAlertDescriptor(MetricAlertDocument alert, DateTime aLastModificationTime, Guid projectId, AutoSession session)
            : base(alert, aLastModificationTime, projectId, session)
        {
            // initializing the component
            _component = new Component
                            {
                                Appearances = new BaseComponentAppearance[]
                                                {
                                                    new MetricGridAppearance()
                                                }
                            };
            // time drilldown
            _component.DataDefinition.DrillDowns.Add(new TimeDrillDown { Frequency = AlertDocument.Interval, InUse = true, ChartDimensionId = "Dimension1" });
            // checkable dimension drilldown
            if (AlertDocument.HasScope)
                _component.DataDefinition.DrillDowns.Add(new DimensionDrillDown
                {
                    DimensionId = AlertDocument.BrokenId,
                    InUse = true,
                    ChartDimensionId = "Dimension1"
                });
            // the metric serie
            var series = new MetricSeries { Metric = new DocumentReference<Metric>(AlertDocument.SettingsId) };
            series.DataDefinition.IsMandatory = false;
            _component.DataDefinition.Series.Add(series);
            // another settings serie
            if (AlertDocument.CompareType == EAlertCompareType.MetricSetting)
            {
                // Second series for the other metric, read back as Cells[1] in GetMetricValues.
                var another_series = new MetricSeries { Metric = new DocumentReference<Metric>(AlertDocument.AnotherSettingsId) };
                another_series.DataDefinition.IsMandatory = false;
                _component.DataDefinition.Series.Add(another_series);
            }
            // time shifted serie
            else if (AlertDocument.CompareType == EAlertCompareType.TimeShift)
            {
                // Same metric again with history over AlertDocument.TimeShift; GetMetricValues
                // reads it as Cells[1].
                var history_series = new MetricSeries { Metric = new DocumentReference<Metric>(AlertDocument.SettingsId) };
                history_series.DataDefinition.IsMandatory = false;
                history_series.DataDefinition.ShowHistory = true;
                history_series.DataDefinition.HistoryDuration = AlertDocument.TimeShift;
                _component.DataDefinition.Series.Add(history_series);
            }
            // setting the time settings - interval will be set on get results
            _component.DataDefinition.TimeSettings.ChartDateType = EChartDateType.LastDuration;
            // setting the metric settings
            Metric metric;
            // When the metric can't be loaded, MetricSettingName, FilterId and _metricFilters keep
            // their defaults.
            if (Project.Work.TryLoadDocument(alert.SettingsId, out metric))
            {
                MetricSettingName = metric.Name;
                // With a scope, FilterId is the filter of the dimension the alert breaks down by;
                // otherwise it is Guid.Empty.
                FilterId = AlertDocument.HasScope ? metric.Dimensions[AlertDocument.BrokenId].Filter.Id() : Guid.Empty;
                _metricFilters = metric.Dimensions
                    .Where(d => d.Filter != null)
                    .Select(d => new Filter() { Id = d.Filter.Id })
                    .Distinct()
                    .ToHashSet();
            }
            // init the comparison value description
            InitCompareValueDescription();
            if (!int.TryParse(SettingsManager.GetSetting("Insight.Alerts.MaxMessagesCount"), out _maxMessagesCount))
                _maxMessagesCount = 100;
        }

        #endregion //Constructors

        #region Proterties

        public MetricAlertDocument AlertDocument { get { return (MetricAlertDocument)Document; } }

        #endregion //Proterties

        #region Methods

        /// <summary>
        /// Returns the rows whose metric value meets the alert condition within aTimeInterval,
        /// capped at _maxMessagesCount. Without a scope each row is tested on its own; with a
        /// scope, rows are walked one time slot at a time, each row being one dimension member in
        /// that slot.
        /// </summary>
        public IEnumerable<RowData> GetMetricValues(DateTimeInterval aTimeInterval)
        {
            _component.DataDefinition.TimeSettings.Interval = new DateTimeInterval(aTimeInterval.From, aTimeInterval.To);
            var request_config = new DataRequestConfiguration
            {
                RequestSource = EDataRequestSource.Schedule,
                RequestTitle = Document.Name,
            };
            // One series filter per series with no dimension values, plus every drilldown id, so
            // the request covers the whole grid.
            request_config.SeriesFilters.AddRange(_component.DataDefinition.Series.Select(series => new SeriesFilter(new List<DimensionFilterValues>(), series.SeriesId)));
            request_config.DrillDownIds.AddRange(_component.DataDefinition.DrillDowns.Select(dd => dd.Id));
            request_config.StartResultIndex = null; // we have to know all results
            var component_data = CommonDataProvider.GetData(Session, Project, request_config, _component, Document.UserProperties);
            var result = new List<RowData>();
            var checked_dimensions = new HashSet<string>();
	        // Fixed comparisons use the configured value for every row; otherwise CompareOperand
	        // stays null and each row supplies Cells[1] from the compare series.
	        var CompareOperand = AlertDocument.CompareType == EAlertCompareType.Fixed
		        ? new Operand(AlertDocument.Value)
		        : null;
            int row_idx = 0;
            while (row_idx < component_data.DataRows.Count)
            {
                var row_data = component_data.DataRows[row_idx];
                // ScopeCells[0] is the time drilldown cell; in scoped mode its value marks where
                // one time slot's rows end.
                var time_interval = (DateTimeInterval)row_data.ScopeCells[0].RawResult;

                // not checkable
                if (!AlertDocument.HasScope)
                {
                    if (IsAlertNeeded(new Operand(row_data.Cells[0].RawResult), CompareOperand ?? new Operand(row_data.Cells[1].RawResult)))
                    {
                        result.Add(row_data);
                        // With HasCheck set, the first matching row is the only one returned.
                        if (HasCheck)
                            break;
                    }

                    row_idx++;
                    continue;
                }
                // checkable
                // get all cells for the same time interval
                while (row_idx < component_data.DataRows.Count && Equals(component_data.DataRows[row_idx].ScopeCells[0].RawResult, time_interval))
                {
                    row_data = component_data.DataRows[row_idx];
                    string dimension_id = row_data.ScopeCells[1].Id;

                    // Rows with no dimension member are skipped.
                    if (string.IsNullOrEmpty(dimension_id))
                    {
                        row_idx++;
                        continue;
                    }

                    // checked_dimensions lives across time slots, so with HasCheck a member that
                    // matched in an earlier slot is not reported again; e.g. member A matching in
                    // slots 1 and 3 yields only its slot-1 row.
                    if (HasCheck && checked_dimensions.Contains(dimension_id))
                    {
                        row_idx++;
                        continue;
                    }

                    if (IsAlertNeeded(new Operand(row_data.Cells[0].RawResult), CompareOperand ?? new Operand(row_data.Cells[1].RawResult)))
                    {
                        result.Add(row_data);
                        checked_dimensions.Add(dimension_id);
                    }

                    row_idx++;
                }
            }
            
            // check that number of results don't exceed the max count
            if (_maxMessagesCount > 0 && result.Count > _maxMessagesCount)
                return result.Take(_maxMessagesCount);

            return result;
        }

        /// <summary>
        /// Returns false when either value is null, so rows missing the metric or the compare value
        /// never alert.
        /// </summary>
        private bool IsAlertNeeded(Operand aKPIValue, Operand aValueToCompare)
        {
            if (aKPIValue.IsNull || aValueToCompare.IsNull)
                return false;
            // Scales the compare value by the margin percentage before comparing; with MarginValue
            // 0 the factor is 1 and the raw value is used.
            aValueToCompare *= (100 + AlertDocument.MarginValue) / 100;
            switch (AlertDocument.Operator)
            {
                case EFilterType.Equal:
                    return aKPIValue == aValueToCompare;
                case EFilterType.NotEqual:
                    return aKPIValue != aValueToCompare;
                case EFilterType.Less:
                    return aKPIValue < aValueToCompare;
                case EFilterType.LessOrEqual:
                    return aKPIValue <= aValueToCompare;
                case EFilterType.Greater:
                    return aKPIValue > aValueToCompare;
                case EFilterType.GreaterOrEqual:
                    return aKPIValue >= aValueToCompare;
                default:
                    // Any operator other than the six comparisons is rejected.
                    throw new ArgumentException("aTriggerDocument.Operator");
            }
        }

	    /// <summary>
	    /// Builds the suffix naming what the metric was compared with; unknown compare types get an
	    /// empty suffix.
	    /// </summary>
	    private void InitCompareValueDescription()
	    {
		    switch (AlertDocument.CompareType)
		    {
			    case EAlertCompareType.Fixed:
				    CompareValueDescription = " (fixed value)";
				    break;
			    case EAlertCompareType.MetricSetting:
				    // Loads the other metric only to get its name.
				    CompareValueDescription = string.Format(" (Another Metrics '{0}')", Project.Work.LoadDocument<Metric>(AlertDocument.AnotherSettingsId).Name);
				    break;
			    case EAlertCompareType.TimeShift:
				    CompareValueDescription = string.Format(" (Same Metrics {0} ago)", GetDescriptionOfInterval(AlertDocument.TimeShift));
				    break;
			    default:
				    CompareValueDescription = "";
				    break;
		    }
	    }
	    /// <summary>
	    /// Turns a duration into text: a count of 1 gives the interval type's description, and the
	    /// six listed types get a plural word (3 of Hour1 gives "3 hours"). Any other type gives
	    /// "count x description".
	    /// </summary>
	    private static string GetDescriptionOfInterval(DateTimeDuration aTime)
	    {
		    if (aTime.IntervalCount == 1)
			    return aTime.IntervalType.GetEnumDescription();
		    string strIntervalType = null;
		    switch (aTime.IntervalType)
		    {
			    case ETimeInterval.Second1:
				    strIntervalType = "seconds";
				    break;
			    case ETimeInterval.Minute1:
				    strIntervalType = "minutes";
				    break;
			    case ETimeInterval.Hour1:
				    strIntervalType = "hours";
				    break;
			    case ETimeInterval.Day1:
				    strIntervalType = "days";
				    break;
			    case ETimeInterval.Month1:
				    strIntervalType = "months";
				    break;
			    case ETimeInterval.Year1:
				    strIntervalType = "years";
				    break;
		    }
		    return strIntervalType == null
			    ? string.Format("{0} x {1}", aTime.IntervalCount, aTime.IntervalType.GetEnumDescription())
			    : string.Format("{0} {1}", aTime.IntervalCount, strIntervalType);
	    }

        /// <summary>
        /// Keys messages by their dimension member ID; messages whose ID is null all share the
        /// empty-string key.
        /// </summary>
        public override object GetAlertMessageKey(IxbeDor.Insight.DataDefs.AlertMessages.BaseAlertMessage alertMessage)
        {
            return ((IxbeDor.Insight.DataDefs.AlertMessages.MetricAlertMessage)alertMessage).Dimension.ID ?? string.Empty;
        }

        public LoginDataMap UserProperties
        {
            get
            {
                // Keeps only user properties whose filter is among the metric's dimension filters;
                // the set holds Filter objects with only Id set, so matching depends on how Filter
                // compares.
                var map = Document.UserProperties.Map.Where(pair => _metricFilters.Contains(pair.Key)).ToDictionary();
                return new LoginDataMap() { Map = new SerializableDictionary<Filter, List<string>>(map) };
            }
        }

        #endregion //Methods
    }
}
