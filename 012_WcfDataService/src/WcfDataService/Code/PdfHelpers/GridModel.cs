/*
 * Wraps a grid component for PDF output and works out which drill-downs lay out horizontally or
 * vertically and which start expanded. The constructor reads the grid appearance and the click
 * action, then calls InspectDrillDowns, which fills the drill-down lists.
 * GetFirstRequestConfiguration uses those lists through GetConfiguration and
 * FillFirstRequestConfiguration to build the data request. InspectDrillDowns rebuilds every list
 * from scratch, so it can be called again after the component's drill-downs change.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using System.Collections.Generic;
using System.Linq;

namespace WcfDataService.Code.PdfHelpers
{
    public class GridModel
    {
        #region parameters

        private readonly Component _component;
        private readonly GridAppearance _gridAppearance;

        private readonly List<BaseDrillDown> _horisontalDD = new List<BaseDrillDown>();
        private readonly List<BaseDrillDown> _verticalDD = new List<BaseDrillDown>();
        private readonly List<BaseDrillDown> _expandedByDefaultDD = new List<BaseDrillDown>();
        private readonly List<BaseDrillDown> _ddBeforeSeries = new List<BaseDrillDown>();

        private bool _hasExpandByDefault;

        /// <summary>
        /// True when the click action sets the component as a driver; in that case Series returns
        /// every series unfiltered.
        /// </summary>
        private readonly bool _asDriver;

        private bool _isVerticalSeries = true;

        #endregion

        #region constructors

        public GridModel(Component component)
        {
            _component = component;
            _gridAppearance = _component.GenericComponentAppearance<GridAppearance>();

            var action = Component.ComponentAppearance.GetActionDefinition(EEventType.Click);
            _asDriver = action.ActionType.HasFlag(EActionType.SetAsDriver) || action.ActionType.HasFlag(EActionType.CreateDrillDownSetAsDriver);

            InspectDrillDowns();
        }

        #endregion

        #region properties

        public Component Component => _component;
        public GridAppearance GridAppearance => _gridAppearance;
        public List<BaseDrillDown> HorisontalDD => _horisontalDD;
        public List<BaseDrillDown> VerticalDD => _verticalDD;
        public List<BaseDrillDown> ExpandedByDefaultDD => _expandedByDefaultDD;
        public List<BaseDrillDown> DDBeforeSeries => _ddBeforeSeries;

        public bool HasExpandByDefault => _hasExpandByDefault;
        public bool IsVerticalSeries => _isVerticalSeries;

        public bool IsMetricGrid => GridAppearance is MetricGridAppearance;
                
        public IEnumerable<BaseSeries> Series
        {
            get
            {
                // The query is deferred, so it is re-evaluated against the component's current
                // series on each access.
                return !_asDriver ? Component.DataDefinition.Series.Where(item => !item.ChartSeriesOnly && item.RequestData) : Component.DataDefinition.Series;
            }
        }

        #endregion

        #region methods

        public void InspectDrillDowns()
        {
            _horisontalDD.Clear();
            _verticalDD.Clear();
            _expandedByDefaultDD.Clear();
            _ddBeforeSeries.Clear();
            _isVerticalSeries = true;
            // With no drill-downs at all, every list stays empty and the series stay vertical.
            if (_component.DataDefinition.DrillDowns.Count > 0)
            {
                _horisontalDD.AddRange(_component.DataDefinition.DrillDowns.Where(item => item.ChartDimensionId == "Dimension1" && item.InUse && !(item is SeriesDrillDown)));
                // SingleOrDefault throws if more than one in-use SeriesDrillDown targets
                // Dimension1. A match means the series run along the horizontal axis.
                var seriesDrillDown = _component.DataDefinition.DrillDowns.SingleOrDefault(item => item.ChartDimensionId == "Dimension1" && item.InUse && item is SeriesDrillDown);
                if (seriesDrillDown != null)
                {
                    InspectHorizontalGrid(seriesDrillDown);
                    _isVerticalSeries = false;
                }

                _verticalDD.AddRange(_component.DataDefinition.DrillDowns.Where(item => item.ChartDimensionId == "Dimension2" && item.InUse && !(item is SeriesDrillDown)));
                // The vertical inspection runs only when no in-use series drill-down was found on
                // Dimension1.
                if (_isVerticalSeries)
                {
                    InspectVerticalGrid();
                }

                // The drill-downs flagged ExpandByDefault are appended after whatever the
                // inspection already added, so the same item can appear twice.
                _expandedByDefaultDD.AddRange(_component.DataDefinition.DrillDowns.Where(item => item.ExpandByDefault));
            }
        }

        private void InspectVerticalGrid()
        {
            // This picks up any SeriesDrillDown regardless of dimension or InUse, and throws if
            // there is more than one.
            var seriesDrillDown = _component.DataDefinition.DrillDowns.SingleOrDefault(item => item is SeriesDrillDown);
            if (seriesDrillDown != null)
            {
                _verticalDD.Insert(0, seriesDrillDown);
            }

            // This collects the in-use Dimension2 drill-downs that come before the first series
            // drill-down, in definition order.
            _ddBeforeSeries.AddRange(_component.DataDefinition.DrillDowns
                                                .Where(item => item.ChartDimensionId == "Dimension2" && item.InUse)
                                                .TakeWhile(item => !(item is SeriesDrillDown))
                                                .ToList());

            _expandedByDefaultDD.AddRange(_ddBeforeSeries);

            // The deepest pre-series level is dropped and the series drill-down put first. For
            // example, Dimension2 [A, B, S] gives vertical [S, A, B] and expanded [S, A].
            if (seriesDrillDown != null && _expandedByDefaultDD.Count > 0)
            {
                _expandedByDefaultDD.RemoveAt(_expandedByDefaultDD.Count - 1);
                _expandedByDefaultDD.Insert(0, seriesDrillDown);
            }
        }

        private void InspectHorizontalGrid(BaseDrillDown seriesDrillDown)
        {
            _horisontalDD.Insert(0, seriesDrillDown);

            // This mirrors the vertical case for Dimension1. For example, [A, B, S, C] gives
            // horizontal [S, A, B, C] and expanded [S, A]. If the series drill-down is first,
            // nothing is added and the series drill-down is not marked expanded.
            _expandedByDefaultDD.AddRange(_component.DataDefinition.DrillDowns
                                                    .Where(item => item.ChartDimensionId == "Dimension1" && item.InUse)
                                                    .TakeWhile(item => !(item is SeriesDrillDown)));
            if (_expandedByDefaultDD.Count > 0)
            {
                _expandedByDefaultDD.RemoveAt(_expandedByDefaultDD.Count - 1);
                _expandedByDefaultDD.Insert(0, seriesDrillDown);
            }
        }

        public void FillFirstRequestConfiguration(DataRequestConfiguration configuration)
        {
            if (IsMetricGrid)
            {
                // A metric grid requests every series exposed by Series, with no further filtering
                // here.
                foreach (var series in Series)
                {
                    configuration.SeriesFilters.Add(new SeriesFilter(series.SeriesId));
                }

                SetExpandedDrillDowns(configuration, IsVerticalSeries ? _horisontalDD : VerticalDD);
            }
            else
            {
                // Records are shown only if series exist, the deepest series level is 1, and the
                // data definition asks for all records on the latest level.
                configuration.DisplayRecords = Series.Count() > 0 && Series.Max(s => s.Level) == 1 && Component.DataDefinition.DisplayAllRecordsOnLatestLevel;
                // This casts every series to RecordSeries, so a non-metric grid must hold only
                // record series or the cast throws.
                foreach (var series in Series.Where(s => (!((RecordSeries)s).IsEmpty && (configuration.DisplayRecords || (s.Level == 1 && s.RequestData)))))
                {
                    configuration.SeriesFilters.Add(new SeriesFilter(new List<DimensionFilterValues>(), series.SeriesId));
                }
            }

            configuration.PageSize = GridAppearance.PageSize;
            // The start index is the current print page times the page size; for example, page 2
            // with size 50 starts at result 100.
            configuration.StartResultIndex = GridAppearance.GridPrintSettings.CurrentPage * GridAppearance.PageSize;

            // The flag counts whatever drill-down ids the configuration holds at this point; the
            // non-metric branch adds none itself.
            _hasExpandByDefault = configuration.DrillDownIds.Count > 1;
        }

        /// <summary>
        /// This adds drill-down ids level by level and stops at the first level where neither it
        /// nor its parent is expanded by default. For example, list [S, A, B, C] with expanded [S,
        /// A] skips S as a series, adds A, adds B because A is expanded, then stops at C.
        /// </summary>
        public void SetExpandedDrillDowns(DataRequestConfiguration configuration, List<BaseDrillDown> ddList)
        {
            for (int index = 0; index < ddList.Count; index++)
            {
                if (index != 0 && !ExpandedByDefaultDD.Contains(ddList[index - 1]) && !ExpandedByDefaultDD.Contains(ddList[index]))
                {
                    break;
                }

                if (!(ddList[index] is SeriesDrillDown))
                {
                    configuration.DrillDownIds.Add(ddList[index].Id);
                }
            }
        }

        public DataRequestConfiguration GetConfiguration()
        {
            var configuration = new DataRequestConfiguration
            {
                RequestSource = EDataRequestSource.PdfComponent
            };

            var showSummaryMode =  Component.DataDefinition.SummaryMode;
            configuration.ShowOthers = showSummaryMode == EShowSummaryMode.RecordsAndSummary || showSummaryMode == EShowSummaryMode.Both;
            // Totals are computed if the summary mode, total columns, percent-of-total display or
            // a metric series total column needs them.
            configuration.CalculateTotals = showSummaryMode == EShowSummaryMode.Summary || showSummaryMode == EShowSummaryMode.Both || GridAppearance.IsShowTotalColumns ||
                                            Series.Any(item => item.DataDefinition.DisplayPercentOfTotal) || Series.OfType<MetricSeries>().Any(s => s.ShowTotalColumn);
            configuration.CalculateSubTotals = true;
            return configuration;
        }

        public DataRequestConfiguration GetFirstRequestConfiguration()
        {
            var configuration = GetConfiguration();
            FillFirstRequestConfiguration(configuration);
            // FillFirstRequestConfiguration set the index from the current page, so it is reset
            // here to make the first request start at the first result.
            configuration.StartResultIndex = 0;

            return configuration;
        }

        #endregion
    }
}
