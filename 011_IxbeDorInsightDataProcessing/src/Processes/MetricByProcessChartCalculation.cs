/*
 * Builds the queries that fetch one extra metric for a process chart, once per process step and
 * once per transition between steps, and writes the returned numbers back into the chart data. A
 * caller creates reader parameters with CreateProcessStepReaderParameters and
 * CreateProcessTransitionReaderParameters, runs both queries, then passes the two result tables to
 * ApplyMetricResults. Both queries put the step or transition drill-down first and the optional
 * trellis drill-down second, and the index properties set in the constructor read result rows by
 * those positions. Results are grouped per trellis key, with a private sentinel object standing
 * for the overall total.
 */
namespace IxbeDor.Insight.DataProcessing.Processes
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Common;
    using DataDefs;
    using DataDefs.Components.Process;
    using DataDefs.DataService.Process;

    #endregion

    /// <summary>The class contains methods neccesary to create chart associated with process metric.</summary>
    public sealed class MetricByProcessChartCalculation
    {
        #region Constructors

        /// <summary>The main constructor of the class.</summary>
        /// <param name="parameters">Chart parameters.</param>
        /// <param name="project">Project.</param>
        /// <param name="hasTotal">True with total time drill downs are required.</param>
        /// <exception cref="ArgumentNullException">Thrown if one of arguments is null.</exception>
        public MetricByProcessChartCalculation(ProcessReaderParameters parameters, Project project, bool hasTotal)
        {
            if (parameters.IsNull()) throw new ArgumentNullException("parameters");
            if (project.IsNull()) throw new ArgumentNullException("project");
            Parameters = parameters;
            Project = project;
            // HasMetric is only computed here. CreateReaderParameters passes MetricByProcessChart
            // to GetColumnAggregation, which throws ArgumentNullException when it is null, so
            // callers check HasMetric before creating reader parameters.
            HasMetric = Parameters.MetricByProcessChart.IsNotNull();
            // Index 0 matches CreateReaderParameters, which always puts the step or transition
            // drill-down first.
            StepIndex = 0;
            TransitionIndex = 0;
            // With a trellis key, the query adds it as the second drill-down, so it is read from
            // index 1. The value -1 marks its absence, and the result readers use this index only
            // on rows that carry two drill-downs.
            TrellisKeyIndex = Parameters.TrellisChartDrillDownKey.HasValue ? 1 : -1;
            HasTotal = hasTotal;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the settings of a query series into a column aggregation with the same object id.
        /// Optional parts such as the interval, translation, history period, fixed value and moving
        /// average go through Map, and the history flags fall back to false when History is null.
        /// Filters are re-keyed into a read-only dictionary with the default comparer.
        /// </summary>
        private static ColumnAggregation GetColumnAggregation(QuerySeries series)
        {
            if (series.IsNull()) throw new ArgumentNullException("series");
            ColumnAggregation result = new ColumnAggregation(series.Source.ObjectId)
            {
                Title = series.Source.Name,
                Fake = series.IsFake,
                IsMandatory = series.IsMandatory,
                TimeInterval = (series.Interval).Map(item => item.ToInterval()),
                ResultFilter = series.ResultFilter,
                RollUpMethod = series.RollUpMethod,
                Index = series.Index,
                Level = series.Level,
                Translation = TranslationOptions.TranslationTableOrNull(series.Translation.Map(item => item.ObjectId), series.Translation.Map(item => item.Name)),
                HistoryDelta = series.History?.Delta ?? false,
                HistoryDeltaFromOriginal = series.History?.DeltaFromOriginal ?? false,
                HistoryIntervalShift = series.History.Map(item => item.Period.ToDuration()),
                HistoryPercent = series.History?.Percent ?? false,
                HistoryPercentFromOriginal = series.History?.PercentFromOriginal ?? false,
                AbsentValuesFillType = series.AbsentValuesFillType,
                FixedValue = (series.AbsentValuesFixedValue).Map(item => item.ToString()),
                Cumulative = series.IsCumulative,
                MovingAveragePeriod = (series.MovingAverage).Map(item => item.ToDuration()),
                SummaryType = series.SummaryType,
                Filters = Pair.ChangeValueType<DrillDownKey, ItemCollection<FilterValue>, IReadOnlyList<FilterValue>>(series.Filters, item => ((IReadOnlyList<FilterValue>)item).AsReadOnlyList())
                    .ToDictionary((IEqualityComparer<DrillDownKey>)null)
                    .AsReadOnly()
            };

            return result;
        }

        /// <summary>Applies results of a query for an additional metric to chart data.</summary>
        /// <param name="data">Chart data.</param>
        /// <param name="stepValues">Results of query for process steps.</param>
        /// <param name="transitionValues">Results of query for transitions between process steps.</param>
        /// <param name="log">Log writer.</param>
        /// <returns>Calculated chart data.</returns>
        /// <exception cref="ArgumentNullException">Thrown if one of arguments is null.</exception>
        public TrellisProcessChartData ApplyMetricResults(TrellisProcessChartData data, ResultTable stepValues, ResultTable transitionValues, LogWriter log = null)
        {
            if (data.IsNull()) throw new ArgumentNullException("data");
            if (stepValues.IsNull()) throw new ArgumentNullException("stepValues");
            if (transitionValues.IsNull()) throw new ArgumentNullException("transitionValues");
            // Without trellis data there is nothing to fill, so the same object is returned
            // untouched.
            if (data.TrellisData.IsNull()) return data;
            using (log.StartStopwatch("Applying metric by process chart results"))
            {
                // Each lookup maps a trellis key to a single dictionary, because the rows were
                // already grouped once. A key with no results yields an empty sequence, so
                // FirstOrDefault gives null and that part of the item is skipped.
                var steps = GetStepValues(stepValues);
                var transitions = GetTransitionValues(transitionValues);
                int lastIndex = data.TrellisData.Count - 1;
                for (int i = 0; i < data.TrellisData.Count; i++)
                {
                    TrellisChartValue<ProcessChartValue> item = data.TrellisData[i];
                    // When totals are requested, the last trellis item with a null key is the
                    // total. It is matched to the sentinel key that rows without a trellis value
                    // received. Every other item uses its own key, null included.
                    object key = HasTotal && i == lastIndex && item.Key.IsNull() ? TotalTrellisKey : item.Key;
                    var stepValue = steps[key].FirstOrDefault();
                    if (item.Value.StepsData.IsNotNull() && stepValue.IsNotNull())
                    {
                        foreach (ProcessStepData step in item.Value.StepsData)
                        {
                            object value = stepValue.GetValueOrDefault(step.Index);
                            step.MetricValue = value.Map(Convert.ToDouble);
                        }
                    }

                    var transitionValue = transitions[key].FirstOrDefault();
                    if (item.Value.Transitions.IsNotNull() && transitionValue.IsNotNull())
                    {
                        foreach (ProcessTransitionData transition in item.Value.Transitions)
                        {
                            // Transitions are matched by the string GetTransitionString builds, so
                            // the transition drill-down values have to use the same format, e.g.
                            // steps 2 and 5 give "2-5".
                            string transitionName = GetTransitionString(transition.From, transition.To);
                            object value = transitionValue.GetValueOrDefault(transitionName);
                            transition.MetricValue = value.Map(Convert.ToDouble);
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>The method creates reader parameters for query for a process steps.</summary>
        /// <returns>Reader parameters.</returns>
        public ReaderParameters CreateProcessStepReaderParameters()
        {
            var drilldown = new ProcessStepDrillDownColumn(Parameters.ObjectId);
            return CreateReaderParameters(drilldown);
        }

        /// <summary>The method creates reader parameters for query for a transitions between process steps.</summary>
        /// <returns>Reader parameters.</returns>
        public ReaderParameters CreateProcessTransitionReaderParameters()
        {
            var drilldown = new ProcessTransitionDrillDownColumn(Parameters.ObjectId);
            return CreateReaderParameters(drilldown);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds one query for the chart metric, split by the given drill-down and, when a trellis
        /// key is set, by that key as well. The order of drill-downs here fixes the indexes the
        /// result readers rely on.
        /// </summary>
        private ReaderParameters CreateReaderParameters(ColumnDrillDown drilldown)
        {
            if (drilldown.IsNull()) throw new ArgumentNullException("drilldown");
            bool calculateSubTotals = false;
            DrillDownCollection drillDowns = new DrillDownCollection(new[] { drilldown });
            if (Parameters.TrellisChartDrillDownKey.HasValue)
            {
                drillDowns.Add(Parameters.TrellisChartDrillDownKey.Value.ToColumnDrillDown());
                // Subtotals are asked for only when there is a trellis key and HasTotal is set.
                // Without a trellis key, every row carries one drill-down and is filed under the
                // sentinel total key anyway.
                calculateSubTotals = HasTotal;
            }

            ColumnAggregation queryColumn = GetColumnAggregation(Parameters.MetricByProcessChart);

            // The process filter is a copy of the chart parameters restricted to process
            // instances. The metric is removed and its attributes, properties and drill-downs are
            // cleared, leaving its remaining filter settings to restrict the query.
            var processFilter = new ProcessReaderParameters(Parameters, (SourceId)null, (ObjectId?)null, ProcessItemKind.Instances, (CalendarOptions?)null)
            {
                MetricByProcessChart = null
            };
            processFilter.Attributes.Clear();
            processFilter.Properties.Clear();
            processFilter.DrillDowns.Clear();

            // The query has a single series, the metric column, which is why both result readers
            // take Values[0].
            var reader = new ReaderParameters(Parameters.SourceId, Parameters.Calendar)
            {
                CustomCalendar = Parameters.CustomCalendar,
                ComponentName = Parameters.ComponentName,
                Locale = Parameters.Locale,
                IsLoggingEnabled = Parameters.IsLoggingEnabled,
                EmptyDimensionValue = null,
                TimeInterval = Parameters.TimeInterval.ToInterval(),
                AllowNullsInDimensionValues = Project.ConfigurationSettings.AllowNullsInDimensionValues,
                UseFullJoinForResults = true,
                ProcessFilters = Sequence.Single(processFilter).AsReadOnly(),
                CommonFilters = Pair.ChangeValueType<string, ItemCollection<FilterValue>, IList<FilterValue>>(Parameters.DimensionIdFilters, item => (IList<FilterValue>)item)
                    .ToDictionary((IEqualityComparer<string>)null)
                    .AsReadOnly(),
                UserFilters = Parameters.UserFilters.AsReadOnly(),
                ParameterValues = Parameters.ParameterValues.AsReadOnly(),
                Series = new[] {queryColumn}.AsReadOnly(),
                DrillDowns = new DrillDownReadOnlyCollection(drillDowns),
                CalculateSubTotals = calculateSubTotals
            };
            return reader;
        }

        /// <summary>
        /// Turns the step query result into a lookup from trellis key to a dictionary of step index
        /// and metric value. Rows whose step value is null are dropped, and the step is converted
        /// with Convert.ToInt32, so a long 3 becomes 3. Rows with two drill-downs are keyed by
        /// their trellis value, and any other row by TotalTrellisKey.
        /// </summary>
        private ILookup<object, ReadOnlyDictionary<int, object>> GetStepValues(ResultTable result)
        {
            if (result.IsNull()) throw new ArgumentNullException("result");
            return result
                .Rows
                .Select(row => new { row, trellis = row.DrillDowns[StepIndex].Value })
                .Where(a => a.trellis.IsNotNull())
                .Select(a => new { a.row, step = Convert.ToInt32(a.trellis) })
                .Select(a => new { a, value = a.row.Values[0].Value })
                .Select(a => new { a, pair = Pair.Create(a.a.step, a.value) })
                .Select(a => new
                {
                    a,
                    key = a.a.a.row.DrillDowns.Count == 2
                        ? (object)a.a.a.row.DrillDowns[TrellisKeyIndex].Value
                        : TotalTrellisKey
                })
                .GroupBy(a => a.key, a => a.a.pair)
                .Select(group => Pair.Create(group.Key, group.ToDictionary((IEqualityComparer<int>)null).AsReadOnly()))
                .ToLookup(item => item.Key, item => item.Value);
        }

        /// <summary>
        /// Has the same shape as GetStepValues but is keyed by the transition drill-down read as a
        /// string. Rows whose value is null or not a string are dropped.
        /// </summary>
        private ILookup<object, ReadOnlyDictionary<string, object>> GetTransitionValues(ResultTable result)
        {
            if (result.IsNull()) throw new ArgumentNullException("result");
            return result
                .Rows
                .Select(row => new { row, transition = row.DrillDowns[TransitionIndex].Value as string })
                .Where(a => a.transition.IsNotNull())
                .Select(a => new { a, value = a.row.Values[0].Value })
                .Select(a => new { a, pair = Pair.Create(a.a.transition, a.value) })
                .Select(a => new
                {
                    a,
                    key = a.a.a.row.DrillDowns.Count == 2
                        ? (object)a.a.a.row.DrillDowns[TrellisKeyIndex].Value
                        : TotalTrellisKey
                })
                .GroupBy(a => a.key, a => a.a.pair)
                .Select(group => Pair.Create(group.Key, group.ToDictionary((IEqualityComparer<string>)null).AsReadOnly()))
                .ToLookup(item => item.Key, item => item.Value);
        }

        #endregion

        #region Public Static Methods

        /// <summary>Returns name of a metric by process chart transition.</summary>
        /// <param name="from">Source process step index.</param>
        /// <param name="to">Destination process step index.</param>
        /// <returns>Name of a metric by process chart transition.</returns>
        public static string GetTransitionString(int? from, int to)
        {
            // Puts a hyphen between the two indexes: from 2 and to 5 give "2-5". A null from
            // formats as empty text, giving "-5".
            return string.Format("{0}{2}{1}", from, to, '-');
        }

        #endregion

        #region Public Properties

        /// <summary>Gets parameters.</summary>
        public ProcessReaderParameters Parameters
        {
            get;
        }

        /// <summary>Gets project.</summary>
        public Project Project
        {
            get;
        }

        /// <summary>Gets a flag indicating whether or not parameters of chart have definition of a metric.</summary>
        public bool HasMetric
        {
            get;
        }

        #endregion

        #region Private Properties

        private int StepIndex
        {
            get;
        }

        private int TransitionIndex
        {
            get;
        }

        private int TrellisKeyIndex
        {
            get;
        }

        private bool HasTotal
        {
            get;
        }

        #endregion

        #region Data

        /// <summary>
        /// A sentinel compared by reference, so the total group never collides with a real trellis
        /// value, including null.
        /// </summary>
        private static readonly object TotalTrellisKey = new object();

        #endregion
    }
}
