/*
 * Evaluates a metric alert document by building an in-memory grid component that queries the
 * metric over time, then returns the rows whose values meet the configured comparison. The
 * constructor adds a time drill-down, and a dimension drill-down when the alert has a scope. It
 * then adds the primary metric series and, depending on the compare type, a second series taken
 * from another metric or from the same metric shifted into history. GetMetricValues sets the
 * requested interval on the component, fetches the data and compares each row's first cell with
 * either the fixed value or the second cell. Results are capped at MaxMessagesCount. Earlier
 * messages are keyed by the dimension item id.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation;
using IxbeDor.Insight.ICCC.BLL;
using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.AlertsDistribution.Code
{
    internal class MetricAlertDescriptor : BaseAlertDescriptor
    {
        private readonly Component _component;

        public readonly string MetricSettingName;
        public readonly Guid FilterId;
        
        public string CompareValueDescription;

        private readonly int _maxMessagesCount;

        internal MetricAlertDescriptor(MetricAlertDocument alert, DateTime aLastModificationTime, Guid projectId, AutoSession session)
            : base(alert, aLastModificationTime, projectId, session)
        {
            // The component is kept and reused by every GetMetricValues call, which overwrites its
            // TimeSettings.Interval each time. Calls on one descriptor therefore share this state.
            _component = new Component { Appearances = new BaseComponentAppearance[] { new MetricGridAppearance() } };
            _component.DataDefinition.DrillDowns.Add(new TimeDrillDown { Frequency = AlertDocument.Interval, InUse = true, ChartDimensionId = "Dimension1" });

            if (AlertDocument.HasScope)
            {
                _component.DataDefinition.DrillDowns.Add(new DimensionDrillDown { DimensionId = AlertDocument.BrokenId, InUse = true, ChartDimensionId = "Dimension1" });
            }

            // GetMetricValues treats Cells[0] as this series and Cells[1] as the compare series,
            // so the primary series must be added first.
            var primarySeries = new MetricSeries { Metric = new DocumentReference<Metric>(AlertDocument.SettingsId) };
            primarySeries.DataDefinition.IsMandatory = false;
            _component.DataDefinition.Series.Add(primarySeries);

            if (AlertDocument.CompareType == EAlertCompareType.FromAnotherMetric)
            {
                var compareMetrics = new MetricSeries { Metric = new DocumentReference<Metric>(AlertDocument.AnotherSettingsId) };
                compareMetrics.DataDefinition.IsMandatory = false;
                _component.DataDefinition.Series.Add(compareMetrics);
            }
            else if (AlertDocument.CompareType == EAlertCompareType.FromMetricHistory)
            {
                // The same metric with ShowHistory and HistoryDuration set to TimeShift supplies
                // the value from TimeShift earlier as the comparison.
                var compareMetrics = new MetricSeries { Metric = new DocumentReference<Metric>(AlertDocument.SettingsId) };
                compareMetrics.DataDefinition.IsMandatory = false;
                compareMetrics.DataDefinition.ShowHistory = true;
                compareMetrics.DataDefinition.HistoryDuration = AlertDocument.TimeShift;
                _component.DataDefinition.Series.Add(compareMetrics);
            }

            _component.DataDefinition.TimeSettings.ChartDateType = EChartDateType.CustomInterval;

            Metric metrics;
            // If the metric cannot be loaded, MetricSettingName stays null and FilterId stays
            // Guid.Empty.
            if (Project.Work.TryLoadDocument(alert.SettingsId, out metrics))
            {
                MetricSettingName = metrics.Name;
                FilterId = AlertDocument.HasScope ? metrics.Dimensions[AlertDocument.BrokenId].Filter.Id() : Guid.Empty;
            }

            InitCompareValueDescription();

            // A missing or non-numeric setting falls back to 100. A value of 0 or below turns off
            // the cap applied at the end of GetMetricValues.
            if (!int.TryParse(ConfigurationManager.AppSettings["MaxMessagesCount"], out _maxMessagesCount))
            {
                _maxMessagesCount = 100;
            }
        }

        public MetricAlertDocument AlertDocument
        {
            get { return (MetricAlertDocument) Document; }
        }

        public IEnumerable<RowData> GetMetricValues(DateTimeInterval aTimeInterval)
        {
            _component.DataDefinition.TimeSettings.Interval = new DateTimeInterval(aTimeInterval.From, aTimeInterval.To);
            var request = new DataRequestConfiguration();
            // Requests one filter per series, each with no dimension values, plus every drill-down
            // of the component.
            request.SeriesFilters.AddRange(_component.DataDefinition.Series.Select(series => new SeriesFilter(new List<DimensionFilterValues>(), series.SeriesId)));
            request.DrillDownIds.AddRange(_component.DataDefinition.DrillDowns.Select(dd => dd.Id));
            request.StartResultIndex = null;
            ComponentData data = CommonDataProvider.GetData(Session, Project, request, _component, Document.UserProperties);

            var result = new List<RowData>();
            var brokedItems = new HashSet<string>();
            // For FromValue, every row is compared with the fixed document value and Cells[1] is
            // never read. Other compare types compare with the row's second cell.
            Operand compareValue = (AlertDocument.CompareType == EAlertCompareType.FromValue) ? new Operand(AlertDocument.Value) : null;
            int i = 0;
            while (i < data.DataRows.Count)
            {
                RowData row = data.DataRows[i];
                var currentInterval = (DateTimeInterval) row.ScopeCells[0].RawResult;
                // Without a scope, each row stands for one time interval. When HasCheck is set,
                // the loop stops at the first alerting row, so at most one row is returned.
                if (!AlertDocument.HasScope)
                {
                    if (IsAlertNeeded(new Operand(row.Cells[0].RawResult), compareValue ?? new Operand(row.Cells[1].RawResult)))
                    {
                        result.Add(row);
                        if (HasCheck)
                        {
                            break;
                        }
                    }
                    i++;
                    continue;
                }
                // With a scope, rows are consumed in runs that share the interval in
                // ScopeCells[0], with the item in ScopeCells[1]. The first pass always matches,
                // because currentInterval came from row i, so i always advances.
                while (i < data.DataRows.Count && Equals(data.DataRows[i].ScopeCells[0].RawResult, currentInterval))
                {
                    row = data.DataRows[i];
                    string brokeId = row.ScopeCells[1].Id;
                    // Rows with an empty item id are skipped.
                    if (!string.IsNullOrEmpty(brokeId))
                    {
                        // With HasCheck, brokedItems spans all intervals, so each item contributes
                        // only its first alerting row. For example, item A alerting at 10:00 and
                        // at 11:00 yields one row with HasCheck and two rows without it.
                        if (!(HasCheck) || !brokedItems.Contains(brokeId))
                        {
                            if (IsAlertNeeded(new Operand(row.Cells[0].RawResult), compareValue ?? new Operand(row.Cells[1].RawResult)))
                            {
                                result.Add(row);
                                brokedItems.Add(brokeId);
                            }
                        }
                    }
                    i++;
                }
            }

            // Take keeps the earliest rows in data order.
            if (_maxMessagesCount > 0 && result.Count > _maxMessagesCount)
            {
                return result.Take(_maxMessagesCount);
            }

            return result;
        }

        private bool IsAlertNeeded(Operand aKPIValue, Operand aValueToCompare)
        {
            // A null on either side never raises an alert.
            if (aKPIValue.IsNull || aValueToCompare.IsNull)
            {
                return false;
            }
            // The margin scales the compare value. A MarginValue of 10 on 200 gives 220, so
            // Greater alerts only above 220; a MarginValue of -10 gives 180.
            aValueToCompare *= (Operand)(((double)100 + AlertDocument.MarginValue) / 100);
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
                    throw new ArgumentException(@"aTriggerDocument.Operator");
            }
        }

        private void InitCompareValueDescription()
        {
            switch (AlertDocument.CompareType)
            {
                case EAlertCompareType.FromValue:
                    CompareValueDescription = " (fixed value)";
                    break;
                case EAlertCompareType.FromAnotherMetric:
                    CompareValueDescription = string.Format(" (Another Metrics '{0}')", Project.Work.LoadDocument<Metric>(AlertDocument.AnotherSettingsId).Name);
                    break;
                case EAlertCompareType.FromMetricHistory:
                    CompareValueDescription = string.Format(" (Same Metrics {0} ago)", GetDescriptionOfInterval(AlertDocument.TimeShift));
                    break;
                default:
                    CompareValueDescription = "";
                    break;
            }
        }

        private static string GetDescriptionOfInterval(DateTimeDuration aTime)
        {
            // A count of 1 uses the enum display name alone. Otherwise {3, Hour1} gives "3 hours",
            // and types without a plural form give "3 x " followed by their display name.
            if (aTime.IntervalCount == 1)
            {
                return EnumHelper.GetEnumDisplayName(aTime.IntervalType);
            }
            string plural = null;
            switch(aTime.IntervalType)
            {
                case ETimeInterval.Second1:
                    plural = "seconds";
                    break;
                case ETimeInterval.Minute1:
                    plural = "minutes";
                    break;
                case ETimeInterval.Hour1:
                    plural = "hours";
                    break;
                case ETimeInterval.Day1:
                    plural = "days";
                    break;
                case ETimeInterval.Month1:
                    plural = "months";
                    break;
                case ETimeInterval.Year1:
                    plural = "years";
                    break;
            }
            if (plural != null)
            {
                return string.Format("{0} {1}", aTime.IntervalCount, plural);
            }
            return string.Format("{0} x {1}",aTime.IntervalCount, EnumHelper.GetEnumDisplayName(aTime.IntervalType));
        }

        public override object GetAlertMessageKey(BaseAlertMessage alertMessage)
        {
            // A null dimension id maps to the empty string, so all messages without a dimension
            // share one key.
            return ((MetricAlertMessage) alertMessage).Dimension.ID ?? string.Empty;
        }
    }
}
