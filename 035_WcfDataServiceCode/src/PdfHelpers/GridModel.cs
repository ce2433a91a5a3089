/*
 * Turns a grid component's data definition into drill-down orderings and a data request
 * configuration for that grid. The constructor reads the grid appearance and decides, from the
 * action flags, whether all series are used or only request-data ones. It then calls
 * InspectDrillDowns, which sorts in-use drill-downs into a horizontal list and a vertical list,
 * puts the series drill-down first on its axis and builds the expanded-by-default list.
 * GetFirstRequestConfiguration later builds summary flags, series filters, drill-down ids and
 * paging from those lists. HasExpandByDefault is only meaningful after that call.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;

namespace WcfDataService.Code.PdfHelpers
{
    public class GridModel
    {
        private readonly Component _component;
        private readonly GridAppearance _gridAppearance;
        private bool _hasExpandByDefault;
        /// <summary>
        /// When true, Series returns every series in the definition without filtering.
        /// </summary>
        private readonly bool _asDriver;

        private readonly List<BaseDrillDown> _horisontalDD = new List<BaseDrillDown>();
        private readonly List<BaseDrillDown> _verticalDD = new List<BaseDrillDown>();
        private readonly List<BaseDrillDown> _expandedByDefaultDD = new List<BaseDrillDown>();
        private readonly List<BaseDrillDown> _ddBeforeSeries = new List<BaseDrillDown>();

        /// <summary>
        /// Stays true unless an in-use Dimension1 series drill-down is found, which puts series on
        /// the horizontal axis.
        /// </summary>
        private bool _isVerticalSeries = true;

        public GridModel(Component component)
        {
            _component = component;
            _gridAppearance = _component.GenericComponentAppearance<GridAppearance>();
            var actionDefinition = Component.ComponentAppearance.GetActionDefinition(EEventType.None);
            // True if the no-event action carries either the chart or the grid drill-down flag.
            _asDriver = actionDefinition.ActionType.HasFlag(EActionType.DrilldownChart) ||
                        actionDefinition.ActionType.HasFlag(EActionType.DrilldownGrid);

            // The drill-down lists are filled eagerly here, so the getters below are ready after
            // construction.
            InspectDrillDowns();
        }

        public Component Component
        {
            get { return _component; }
        }

        public GridAppearance GridAppearance
        {
            get
            {
                return _gridAppearance;
            }
        }

        public List<BaseDrillDown> HorisontalDD
        {
            get
            {
                return _horisontalDD;
            }
        }

        public List<BaseDrillDown> VerticalDD
        {
            get
            {
                return _verticalDD;
            }
        }

        public List<BaseDrillDown> ExpandedByDefaultDD
        {
            get
            {
                return _expandedByDefaultDD;
            }
        }

        public List<BaseDrillDown> DDBeforeSeries
        {
            get
            {
                return _ddBeforeSeries;
            }
        }

        /// <summary>
        /// False until FillFirstRequestConfiguration runs; it then becomes true when more than one
        /// drill-down id was added.
        /// </summary>
        public bool HasExpandByDefault
        {
            get { return _hasExpandByDefault; }
        }

        public bool IsVerticalSeries
        {
            get { return _isVerticalSeries; }
        }

        public bool IsMetricGrid 
        {
            get { return GridAppearance is MetricGridAppearance; }
        }

        public IEnumerable<BaseSeries> Series
        {
            get
            {
                // Outside driver mode, chart-only series and series with RequestData off are left
                // out.
                return _asDriver
                    ? Component.DataDefinition.Series
                    : Component.DataDefinition.Series.Where(item => !item.ChartSeriesOnly && item.RequestData);
            }
        }

        public void InspectDrillDowns()
        {
            _horisontalDD.Clear();
            _verticalDD.Clear();
            _expandedByDefaultDD.Clear();
            _ddBeforeSeries.Clear();
            // Reset first so that a repeated call rebuilds the lists rather than appending to
            // them.
            _isVerticalSeries = true;

            if (_component.DataDefinition.DrillDowns.Count > 0)
            {
                _horisontalDD.AddRange(
                    _component.DataDefinition.DrillDowns.Where(
                        item => item.ChartDimensionId == "Dimension1" && item.InUse && !(item is SeriesDrillDown))
                    );

                // SingleOrDefault allows at most one match; a second in-use Dimension1 series
                // drill-down makes it throw.
                var seriesDrillDown =
                    _component.DataDefinition.DrillDowns.SingleOrDefault(
                        item => item.ChartDimensionId == "Dimension1" && item.InUse && item is SeriesDrillDown);
                
                if (seriesDrillDown != null)
                {
                    InspectHorizontalGrid(seriesDrillDown);
                    _isVerticalSeries = false;
                }

                _verticalDD.AddRange(
                    _component.DataDefinition.DrillDowns.Where(
                        item => item.ChartDimensionId == "Dimension2" && item.InUse && !(item is SeriesDrillDown))
                    );

                if (_isVerticalSeries)
                {
                    // The vertical layout also covers definitions with no series drill-down at
                    // all.
                    InspectVerticalGrid();
                }

                _expandedByDefaultDD.AddRange(
                    _component.DataDefinition.DrillDowns.Where(item => item.ExpandByDefault));
            }
        }

        private void InspectVerticalGrid()
        {
            // This lookup matches a series drill-down from any dimension, whether in use or not.
            var seriesDrillDown = _component.DataDefinition.DrillDowns.SingleOrDefault(item => item is SeriesDrillDown);
            if (seriesDrillDown != null)
            {
                _verticalDD.Insert(0, seriesDrillDown);
            }

            // Takes in-use Dimension2 drill-downs in definition order, up to the first series
            // drill-down; for [A, B, S, C] it yields [A, B].
            _ddBeforeSeries.AddRange(_component.DataDefinition.DrillDowns
                .Where(item => item.ChartDimensionId == "Dimension2" && item.InUse)
                .TakeWhile(item => !(item is SeriesDrillDown))
                .ToList());

            _expandedByDefaultDD.AddRange(_ddBeforeSeries);

            // For example, with [X] already marked ExpandByDefault and [A, B] appended, the list
            // is [X, A, B]; dropping the last gives [X, A], and inserting S gives [S, X, A].
            if (seriesDrillDown != null && _expandedByDefaultDD.Count > 0)
            {
                _expandedByDefaultDD.RemoveAt(_expandedByDefaultDD.Count - 1);
                _expandedByDefaultDD.Insert(0, seriesDrillDown);
            }
        }
        
        /// <summary>
        /// Horizontal counterpart of InspectVerticalGrid, using Dimension1 drill-downs, and always
        /// with a series drill-down present.
        /// </summary>
        private void InspectHorizontalGrid(BaseDrillDown seriesDrillDown)
        {
            _horisontalDD.Insert(0, seriesDrillDown);
            _expandedByDefaultDD.AddRange(_component.DataDefinition.DrillDowns
                .Where(item => item.ChartDimensionId == "Dimension1" && item.InUse)
                .TakeWhile(item => !(item is SeriesDrillDown))
                .ToList());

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
                foreach (var s in Series)
                {
                    configuration.SeriesFilters.Add(new SeriesFilter(s.SeriesId));
                }

                // Drill-downs are expanded along the axis that does not hold the series.
                SetExpandedDrillDowns(configuration, IsVerticalSeries ? HorisontalDD : VerticalDD);
            }
            else
            {
                // Records are shown only when every series is at level 1 and the definition asks
                // for all records. The Count check avoids calling Max on an empty sequence, which
                // throws.
                configuration.DisplayRecords = Series.Count() > 0 && Series.Max(s => s.Level) == 1 && Component.DataDefinition.DisplayAllRecordsOnLatestLevel;

                // Series here are expected to be RecordSeries. A series is kept if it is non-empty
                // and either records are displayed or it is a level-1 series that requests data.
                foreach (var s in Series.Where(s => !((RecordSeries)s).IsEmpty && (configuration.DisplayRecords || s.Level == 1 && s.RequestData)).Cast<RecordSeries>())
                {
                    configuration.SeriesFilters.Add(new SeriesFilter(new List<DimensionFilterValues>(), s.SeriesId));
                }
            }

            configuration.PageSize = GridAppearance.PageSize;
            // The start index is the page number times the page size; page 2 with size 50 starts
            // at 100.
            configuration.StartResultIndex = GridAppearance.GridPrintSettings.CurrentPage * GridAppearance.PageSize;
            _hasExpandByDefault = configuration.DrillDownIds.Count > 1;
        }

        public void SetExpandedDrillDowns(DataRequestConfiguration configuration, List<BaseDrillDown> ddList)
        {
            // The first entry always passes. Each later entry passes only if it or the entry
            // before it is expanded by default, and the walk stops at the first failure. For [S,
            // A, B] with [S, A] expanded, S is skipped as a series and the ids become [A, B].
            for (var i = 0; i < ddList.Count; i++)
            {
                if(!(i == 0 || ExpandedByDefaultDD.Contains(ddList[i - 1]) || ExpandedByDefaultDD.Contains(ddList[i])))
                    break;

                if (!(ddList[i] is SeriesDrillDown))
                    configuration.DrillDownIds.Add(ddList[i].Id);
            }
        }

        public DataRequestConfiguration GetConfiguration()
        {
            // Others are shown for TopN or Others mode. Totals are needed for TopN or Totals mode,
            // total columns, percent-of-total series or metric total columns. Subtotals are always
            // requested.
            var conf = new DataRequestConfiguration()
            {
                ShowOthers = Component.DataDefinition.SummaryMode == EShowSummaryMode.TopN || Component.DataDefinition.SummaryMode == EShowSummaryMode.Others,
                CalculateTotals = Component.DataDefinition.SummaryMode == EShowSummaryMode.TopN || Component.DataDefinition.SummaryMode == EShowSummaryMode.Totals || GridAppearance.IsShowTotalColumns ||
                                  Series.Any(item => item.DataDefinition.DisplayPercentOfTotal) ||
                                  Series.OfType<MetricSeries>().Any(s => s.ShowTotalColumn),
                CalculateSubTotals = true,
            };

            return conf;
        }

        public DataRequestConfiguration GetFirstRequestConfiguration()
        {
            var configuration = GetConfiguration();
            FillFirstRequestConfiguration(configuration);
            // Overrides the page-based start index so the first request begins at result 0.
            configuration.StartResultIndex = 0;
            return configuration;
        }
    }
}
