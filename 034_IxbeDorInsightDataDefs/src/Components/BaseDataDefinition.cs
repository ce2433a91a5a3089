/*
 * Holds the serializable data settings of a component: lists of series, drill-downs, ranges, sort
 * parameters and zoom entries, a TimeSettings object, series ids for the axes and the breakdown,
 * and many mode and processing flags. The collection and TimeSettings properties never hold null
 * after an assignment, because each setter replaces null with a new empty instance. The stored
 * series ids are resolved to objects on demand by FindSeries, which searches the Series list, so
 * an id whose series has been removed resolves to null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// What data a component shows: its series, the drill-downs they are broken down by, the
    /// time selection, ranges and how totals, empty values and processing are handled.
    /// </summary>
    [DataContract]
    [Serializable]
    public class BaseDataDefinition
    {
        /// <summary>
        /// Every collection starts empty and TimeSettings starts as a new object, so a freshly
        /// constructed definition can be read and appended to without null checks.
        /// </summary>
        private List<BaseSeries> _series = new List<BaseSeries>();
        private List<BaseDrillDown> _drillDowns = new List<BaseDrillDown>();
        private List<ChartRange> _ranges = new List<ChartRange>();
        private List<SortParameter> _sorting = new List<SortParameter>();
        private List<ZoomInfo> _zoomStack = new List<ZoomInfo>();
        private TimeSettings _timeSettings = new TimeSettings();

        [DataMember]
        public List<BaseSeries> Series
        {
            get { return _series; }
            // Assigning null stores a new empty list instead. A non-null list is kept as the same
            // reference, so later changes made through that reference show here.
            set { _series = value ?? new List<BaseSeries>(); }
        }

        [DataMember]
        public List<BaseDrillDown> DrillDowns
        {
            get { return _drillDowns; }
            set { _drillDowns = value ?? new List<BaseDrillDown>(); }
        }

        [DataMember]
        public TimeSettings TimeSettings
        {
            get { return _timeSettings; }
            // Follows the same null rule as the lists: assigning null yields a default
            // TimeSettings rather than null.
            set { _timeSettings = value ?? new TimeSettings(); }
        }

        [DataMember]
        public List<ChartRange> Ranges
        {
            get { return _ranges; }
            set { _ranges = value ?? new List<ChartRange>(); }
        }

        [DataMember]
        public List<SortParameter> Sorting
        {
            get { return _sorting; }
            set { _sorting = value ?? new List<SortParameter>(); }
        }

        [DataMember]
        public List<ZoomInfo> ZoomStack
        {
            get { return _zoomStack; }
            set { _zoomStack = value ?? new List<ZoomInfo>(); }
        }

        /// <summary>
        /// The user has set the display settings, so they are not derived from the data.
        /// </summary>
        [DataMember]
        public bool CustomDisplaySettings { get; set; }

        /// <summary>
        /// Holds the SeriesId of the series plotted on the X axis. FindXAxisSeries looks it up in
        /// Series, and FindAxisSeries(true) goes through that lookup.
        /// </summary>
        [DataMember]
        public Guid XAxisSeriesId { get; set; }

        [DataMember]
        public Guid YAxisSeriesId { get; set; }

        /// <summary>
        /// FindBreakdownSeries resolves this id with the same first-match search over Series.
        /// </summary>
        [DataMember]
        public Guid BreakdownSeriesId { get; set; }

        [DataMember]
        public Guid DrillDownToRecordSeriesId { get; set; }

        [DataMember]
        public DrillDownFilter DrillDownFilter { get; set; }

        [DataMember]
        public FilterItem FilterItem { get; set; }

        /// <summary>
        /// The filter selected on the component; a record component drilled from it gets it too.
        /// </summary>
        [DataMember]
        public DataService.DimensionFilter SelectedFilter { get; set; }

        [DataMember]
        public ESubAggregationMode AggregationMode { get; set; }

        [DataMember]
        public ECalculateTotalAmountMode CalculateTotalAmountMode { get; set; }

        [DataMember]
        public EDateTimeFormatType DateTimeFormat { get; set; }

        [DataMember]
        public EShowSummaryMode SummaryMode { get; set; }

        [DataMember]
        public EShowAllTimeIntervals ShowAllTimeIntervals { get; set; }

        [DataMember]
        public EShowAllDimensionValues ShowAllDimensionValues { get; set; }

        [DataMember]
        public bool DisplayAllRecordsOnLatestLevel { get; set; }

        /// <summary>
        /// Whether the component's series may be read with one combined query.
        /// </summary>
        [DataMember]
        public EQueryOptimizationMode QueryOptimizationMode { get; set; }

        [DataMember]
        public bool ShowUndefinedBreakdown { get; set; }

        [DataMember]
        public bool HideOthersIfEmpty { get; set; }

        [DataMember]
        public string EmptyDimensionName { get; set; }

        /// <summary>
        /// The age ranges of a process aging chart.
        /// </summary>
        [DataMember]
        public Process.ProcessAgingRanges ProcessAgingRanges { get; set; }

        [DataMember]
        public bool HideDataUntilSpecialDimensionSet { get; set; }

        [DataMember]
        public string SpecialDimensionId { get; set; }

        [DataMember]
        public bool HideDataUntilSpecialGroupFilterSet { get; set; }

        [DataMember]
        public string SpecialFilterGroup { get; set; }

        [DataMember]
        public bool AutoZoom { get; set; }

        [DataMember]
        public bool AutoChangeBreakdown { get; set; }

        [DataMember]
        public int MaxDataPoints { get; set; }

        [DataMember]
        public int MaxScatterChunks { get; set; }

        [DataMember]
        public bool IgnoreCache { get; set; }

        [DataMember]
        public bool IsLoggingEnabled { get; set; }

        [DataMember]
        public bool DisableDatabaseProcessing { get; set; }

        [DataMember]
        public bool DisableInMemoryProcessing { get; set; }

        [DataMember]
        public bool DisableSeriesOptimization { get; set; }

        [DataMember]
        public bool DisableSingleQueryOptimization { get; set; }

        [DataMember]
        public bool DisableTotalAmountCalculation { get; set; }

        [DataMember]
        public bool UseParallelGroupingOnNode { get; set; }

        [XmlIgnore]
        public List<BaseSeries> SeriesInUse
        {
            // Filters on InUse and copies the matches into a new list on every read. Adding to the
            // result does not change Series, and each call allocates a new list.
            get { return _series.Where(series => series.InUse).ToList(); }
        }

        [XmlIgnore]
        public IEnumerable<BaseSeries> RequestDataSeries
        {
            // Unlike SeriesInUse, this is a deferred query over the current list, evaluated again
            // on each enumeration. Series added later appear, and changing Series while
            // enumerating the result throws.
            get { return _series.Where(series => series.RequestData); }
        }

        public BaseSeries FindSeries(Guid seriesId)
        {
            // Returns the first series with a matching id, or null when none matches. If ids
            // repeat, the later duplicates are never returned.
            return _series.FirstOrDefault(series => series.SeriesId == seriesId);
        }

        public BaseDrillDown FindDrillDown(string id)
        {
            // Compares ids with string equality, which is ordinal and case-sensitive. It returns
            // null when no drill-down matches.
            return _drillDowns.FirstOrDefault(drillDown => drillDown.Id == id);
        }

        /// <summary>
        /// The first drill-down in use shown on the given chart dimension.
        /// </summary>
        public BaseDrillDown FindFirstDrillDown(string chartDimensionId, ECombineChart combineChart = ECombineChart.Both)
        {
            // Skips drill-downs whose InUse is false and returns the first one, in list order,
            // whose ChartDimensionId equals chartDimensionId, or null if there is none.
            return _drillDowns.FirstOrDefault(drillDown => drillDown.InUse && drillDown.ChartDimensionId == chartDimensionId);
        }

        public BaseSeries FindXAxisSeries()
        {
            return FindSeries(XAxisSeriesId);
        }

        public BaseSeries FindYAxisSeries()
        {
            return FindSeries(YAxisSeriesId);
        }

        public BaseSeries FindAxisSeries(bool xAxis)
        {
            // For example, FindAxisSeries(false) returns the same result as FindYAxisSeries: the
            // series whose SeriesId equals YAxisSeriesId.
            return xAxis ? FindXAxisSeries() : FindYAxisSeries();
        }

        public BaseSeries FindBreakdownSeries()
        {
            return FindSeries(BreakdownSeriesId);
        }
    }
}
