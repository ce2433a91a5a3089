/*
 * Builds four kinds of process-analysis results for a project: swimlane paths, a step-transition
 * chart, aging-chart rows and grid rows. Each public method passes a core builder function to
 * GetData. GetData checks its inputs, creates a ReaderParametersBuilder, wraps the call in
 * start/end log markers and a stopwatch, and logs the result through a formatter chosen for its
 * type. Each core method follows the same order: get reader parameters from the builder, call
 * ProcessReader.ModifyParameters, add the keys it needs, log the parameters, and return an empty
 * result if IsNoResults holds. Only then does it read through a ProcessReader and shape the rows.
 * LogResult times the point where deferred LINQ queries are turned into lists.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.Process;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using DProcess = IxbeDor.Insight.DataDefs.Process.Process;
using IxbeDor.Insight.DataDefs.Process;

namespace WcfDataService.Code
{
    /// <summary>
    /// Holds no instance state; the only field is the static read-only MatchLevels table, which the
    /// swimlane transitions read.
    /// </summary>
    internal sealed class ProcessProvider
    {
        #region Public Methods

        /// <summary>
        /// Gets swimlane data.
        /// </summary>
        /// <param name="sessionDocuments">
        /// The session documents.
        /// </param>
        /// <param name="project">
        /// The project.
        /// </param>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <param name="userProperties">
        /// The user properties.
        /// </param>
        /// <returns>
        /// <see cref="SwimlaneChartData"/>.
        /// </returns>
        public SwimlaneChartData GetSwimlaneData(
            InsightService.SessionDocuments sessionDocuments, Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            // The lambda captures the same configuration object that GetData null-checks, so the
            // core method gets a configuration that has already been checked. The string is only
            // the label used for the log start/end markers and the elapsed-time line.
            return GetData(
                sessionDocuments,
                project,
                userProperties,
                "ProcessProvider::GetSwimlaneDataCore",
                configuration,
                builder => GetSwimlaneDataCore(builder, configuration),
                LogSwimlaneChartData);
        }

        /// <summary>
        /// Gets process transition data.
        /// </summary>
        /// <param name="sessionDocuments">
        /// The session documents.
        /// </param>
        /// <param name="project">
        /// The project.
        /// </param>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <param name="userProperties">
        /// The user properties.
        /// </param>
        /// <returns>
        /// <see cref="ProcessChartData"/>.
        /// </returns>
        public ProcessChartData GetProcessChartData(
            InsightService.SessionDocuments sessionDocuments, Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            // Same pattern as the swimlane call; the result is written to the log by
            // LogProcessChartData.
            return GetData(
                sessionDocuments,
                project,
                userProperties,
                "ProcessProvider::GetProcessChartData",
                configuration,
                builder => GetProcessChartDataCore(builder, configuration),
                LogProcessChartData);
        }

        /// <summary>
        /// Gets aging chart data.
        /// </summary>
        /// <param name="sessionDocuments">
        /// The session documents.
        /// </param>
        /// <param name="project">
        /// The project.
        /// </param>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <param name="userProperties">
        /// The user properties.
        /// </param>
        /// <returns>
        /// <see cref="ComponentData"/>.
        /// </returns>
        public ComponentData GetAgingChartData(InsightService.SessionDocuments sessionDocuments, Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            // The aging result is a generic ComponentData, so it is logged through
            // LogComponentData, which delegates to DataProvider.
            return GetData(
                sessionDocuments,
                project,
                userProperties,
                "ProcessProvider::GetAgingChartData",
                configuration,
                builder => GetAgingChartDataCore(builder, configuration),
                LogComponentData);
        }

        /// <summary>
        /// Gets process grid data.
        /// </summary>
        /// <param name="sessionDocuments">
        /// The session documents.
        /// </param>
        /// <param name="project">
        /// The project.
        /// </param>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <param name="userProperties">
        /// The user properties.
        /// </param>
        /// <returns>
        /// The <see cref="ComponentData"/>.
        /// </returns>
        public ComponentData GetProcessGridData(InsightService.SessionDocuments sessionDocuments, Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null)
        {
            // Grid rows share the ComponentData shape and logger with the aging chart; only the
            // core builder differs.
            return
                GetData(
                    sessionDocuments,
                    project,
                    userProperties,
                    "ProcessProvider::GetProcessGridData",
                    configuration,
                    builder => GetProcessGridDataCore(builder, configuration),
                    LogComponentData);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <typeparam name="T">Type of data.</typeparam>
        /// <param name="sessionDocuments">The session documents.</param>
        /// <param name="project">The project.</param>
        /// <param name="userProperties">The user properties.</param>
        /// <param name="methodName">The method name used in the log.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="getter">The getter function.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="enableLogging">Logging flag.</param>
        /// <returns>The data.</returns>
        private static T GetData<T>(
            InsightService.SessionDocuments sessionDocuments,
            Project project,
            LoginDataMap userProperties,
            string methodName,
            ProcessConfiguration configuration,
            Func<ReaderParametersBuilder, T> getter,
            Action<StringBuilder, T> logger,
            bool enableLogging = false)
        {
            // Configuration is checked before anything else because building the
            // ReaderParametersBuilder below dereferences configuration.ComponentDefinition. The
            // session documents, project and user properties are passed on without any check here.
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (getter == null)
            {
                throw new ArgumentNullException("getter");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            // The builder's logging switch comes from the component definition's IsLoggingEnabled
            // flag, so every log call below goes through builder.Log.
            ReaderParametersBuilder builder = new ReaderParametersBuilder(
                sessionDocuments, project, userProperties, configuration.ComponentDefinition.IsLoggingEnabled);
            // This Start is paired with the End in the finally block, so the markers stay balanced
            // even when the getter throws.
            builder.Log.Start(methodName);

            // The stopwatch covers both the getter and the formatting of the result log, so the
            // reported time includes building the log text.
            var w = Stopwatch.StartNew();

            try
            {
                // The getter does all reading and shaping. The result is logged before it is
                // returned, so a failure while logging also reaches the catch below.
                T data = getter(builder);
                LogData(builder.Log, data, logger);
                return data;
            }
            catch (Exception e)
            {
                // The exception is printed to the request log, and the bare throw then rethrows it
                // with its original stack trace.
                builder.Log.PrintException(e);
                throw;
            }
            finally
            {
                // Runs on success and on failure alike, so the elapsed time and the End marker are
                // always written.
                w.Stop();
                builder.Log.Print("/* {0} elapsed at {1} */", methodName, w.Elapsed);
                builder.Log.End(methodName);
            }
        }

        /// <summary>
        /// User to provide data for swimlane data.
        /// </summary>
        /// <param name="builder">
        /// The builder.
        /// </param>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <returns>
        /// <see cref="SwimlaneChartData"/>.
        /// </returns>
        private SwimlaneChartData GetSwimlaneDataCore(ReaderParametersBuilder builder, ProcessConfiguration configuration)
        {
            // The builder is dereferenced on the very next line.
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            // The keys are appended after ModifyParameters, so they are added to whatever that
            // call leaves in the collections. Step and Changed supply each instance's step
            // sequence, and Ordinal is requested as an attribute.
            ProcessReaderParameters parameters = builder.GetProcessReaderParameters(configuration);
            ProcessReader.ModifyParameters(parameters);
            parameters.Properties.Append(ProcessMetadata.Step.Key, ProcessMetadata.Changed.Key);
            parameters.Attributes.Append(ProcessMetadata.Ordinal.Key);

            // Logs the final parameters, with the appended keys included, before any data is read.
            builder.Log.Print("/* Parameters:{0}{1} */", Environment.NewLine, parameters.ToLogString(builder.Project));

            // The process definition chosen by ObjectId supplies the dimensions for the no-results
            // check, the graph used to rate transitions, and the step list for StepsData.
            DProcess process = builder.Project.Processes[parameters.ObjectId];
            // Returns an empty SwimlaneChartData without reading anything; GetData still logs and
            // times it.
            if (parameters.IsNoResults(process.Dimensions()))
            {
                return new SwimlaneChartData();
            }

            ProcessReader reader = new ProcessReader(builder.Project, builder.Log);
            // Materialised once, because the query below enumerates the instances several times:
            // in GroupBy, in instances.Count for each percent, and in GetProcessStepData.
            var instances = ReadInstancesWithSteps(reader, parameters);
            // The graph is queried per step with the previous step to get a ProcessMatchLevel for
            // every transition.
            var graph = ProcessGraph.Create(process);

            // Maps an instance to its ordered list of step numbers; instances with equal lists,
            // under the comparer chosen below, form one path.
            var pathSelector = Lambda.Func((ProcessInstanceItem item) => item.Steps.Select(x => x.Step.Value).ToList());
            // When paths are not collapsed, this empty list makes the MinMax aggregate stay at its
            // default (both null), so every transition reports a min and max step count of 1.
            IList<IList<int>> EmptyLengths = Sequence.EmptyReadOnlyList<IList<int>>();

            // Groups instances by step sequence, using the equality comparer that CollapsePaths
            // selects. With collapsing on, path is the collapsed key, and lengths holds one
            // GetCollapsedPathLength list per instance. Entry index of each list is aggregated
            // into a MinMax per position. For example, if three instances in a group have 2, 1 and
            // 3 at index 0, the first transition gets MinStepCount 1 and MaxStepCount 3.
            var paths = from item in instances.GroupBy(pathSelector, parameters.CollapsePaths.GetPathEqualityComparer())
                        let items = item as IList<ProcessInstanceItem> ?? item.ToList()
                        let lengths = parameters.CollapsePaths ? (from instance in items let path = pathSelector(instance) select path.GetCollapsedPathLength()).ToList() : EmptyLengths
                        let path = parameters.CollapsePaths ? item.Key.CollapsePath() : item.Key

                        let transitions = from index in Enumerable.Range(0, path.Count)
                                          let step = path[index]
                                          let previous = index > 0 ? (int?)path[index - 1] : default(int?)
                                          let minmax = lengths.Aggregate(default(MinMax), (current, length) => current.Aggregate(length[index]))
                                          let node = graph[step]
                                          let matchLevel = node.MatchLevel(previous)
                                          select
                                              new ProcessTransition
                                                  {
                                                      // PreviousStep is null for the first position of a
                                                      // path. The MatchLevels indexer throws
                                                      // KeyNotFoundException for any ProcessMatchLevel
                                                      // outside its three keys.
                                                      Step = step,
                                                      PreviousStep = previous,
                                                      MinStepCount = minmax.Min ?? 1,
                                                      MaxStepCount = minmax.Max ?? 1,
                                                      TransitionValidity = MatchLevels[matchLevel],
                                                  }

                        let count = items.Count
                        orderby count descending
                        select
                            new ProcessPath
                                {
                                    // Paths are ordered by instance count, largest first, and
                                    // LogSwimlaneChartData relies on that order. Percent is the
                                    // path's share of all instances: 30 of 120 instances gives
                                    // 0.25. An empty instance list forms no groups, so no division
                                    // happens.
                                    InstancesCount = count,
                                    Percent = count / (double)instances.Count,
                                    Transitions = transitions.ToList(),
                                };

            // Counts instances per defined process step; the query stays deferred until it is
            // listed below.
            var steps = GetProcessStepData(process, instances);

            // Both queries are deferred, so the grouping and joining actually run inside these
            // timed blocks and are logged under these labels.
            var paths_ = LogResult(() => paths.ToList(), builder.Log, "Calculate ProcessPaths");
            var steps_ = LogResult(() => steps.ToList(), builder.Log, "Calculate StepsData");

            var result = new SwimlaneChartData
                {
                    ProcessPaths = paths_,
                    StepsData = steps_,
                    LastAvailableDate = parameters.Interval.To,
                };

            // GroupBy puts each instance in exactly one group, so this sum equals the number of
            // instances read.
            result.InstancesCount = result.ProcessPaths.Sum(item => item.InstancesCount);

            return result;
        }

        /// <summary>
        /// User to provide data for process chart.
        /// </summary>
        /// <param name="builder">
        /// The builder.
        /// </param>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <returns>
        /// <see cref="ProcessChartData"/>.
        /// </returns>
        private ProcessChartData GetProcessChartDataCore(ReaderParametersBuilder builder, ProcessConfiguration configuration)
        {
            // Same guard and parameter order as the swimlane builder.
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            ProcessReaderParameters parameters = builder.GetProcessReaderParameters(configuration);
            ProcessReader.ModifyParameters(parameters);
            // PreviousStep and PreviousTime are added so that each step item can be grouped by its
            // (from, to) pair and timed from the previous step to this change.
            parameters.Properties.Append(ProcessMetadata.Step.Key, ProcessMetadata.Changed.Key);
            parameters.Attributes.Append(ProcessMetadata.PreviousStep.Key, ProcessMetadata.PreviousTime.Key);

            builder.Log.Print("/* Parameters:{0}{1} */", Environment.NewLine, parameters.ToLogString(builder.Project));

            DProcess process = builder.Project.Processes[parameters.ObjectId];
            // Returns an empty ProcessChartData before any reading when the parameters cannot
            // yield results for the process dimensions.
            if (parameters.IsNoResults(process.Dimensions()))
            {
                return new ProcessChartData();
            }

            ProcessReader reader = new ProcessReader(builder.Project, builder.Log);
            // Materialised once, because lefts, rights, transitions and the step data each
            // enumerate it.
            var instances = ReadInstancesWithSteps(reader, parameters);

            // Computes duration statistics for one group of step items. It returns an anonymous
            // object of nullable TimeSpans, or null when the group is empty.
            var statistics = Lambda.Func((IEnumerable<ProcessStepItem> items) => 
                {
                    // Duration runs from PreviousTime to Changed. If the subtraction yields null,
                    // the item still counts, with a duration of zero.
                    var durations = from item in items
                                    select new 
                                    {
                                        item,
                                        duration = (item.Changed.Value - item.PreviousTime.Value) ?? TimeSpan.Zero,
                                    };
                    // The seconds are sorted in ascending order because Percentile indexes them by
                    // rank.
                    var values = (from item in durations orderby item.duration select item.duration.TotalSeconds).ToList();
                    int N = values.Count;
                    // An empty group has no mean or percentiles, so null is returned and the
                    // transition's time fields stay null.
                    if (N == 0)
                    {
                        return null;
                    }

                    // Sum and sum of squares are gathered in one pass for the mean and the
                    // variance.
                    double sum = 0.0;
                    double sumSquared = 0.0;
                    foreach (double value in values)
                    {
                        var cast = (double)value;
                        sum += cast;
                        sumSquared += cast * cast;
                    }

                    double mean = sum / N;
                    // Sample standard deviation with an N-1 divisor. For 2, 4 and 6 seconds: the
                    // mean is 4, sumSquared is 56, and (56-48)/2 is 4, so the result is 2. A
                    // single value gives null.
                    double? stdev = N > 1 ? (double?)Math.Sqrt((sumSquared - N * mean * mean) / (N - 1)) : default(double?);

                    Func<double, double> Percentile = (double value) =>
                        {
                            // Turns a fraction into a one-based rank t and interpolates linearly
                            // between neighbouring sorted values. For [10, 20, 30, 40] and 0.75: t
                            // is 3.25, n is 3, and the result is 30 + 0.25*10 = 32.5. The median,
                            // 0.5, gives t 2.5 and the result 25.
                            double t = (N - 1) * value + 1;
                            // Ranks at or below the first element, or at or beyond the last, are
                            // clamped to the ends; this also covers N equal to 1.
                            if (t <= 1)
                            {
                                return values.First();
                            }

                            if (t >= N)
                            {
                                return values.Last();
                            }

                            int n = (int)t;
                            double diff = t - n;
                            return values[n - 1] + diff * (values[n] - values[n - 1]);
                        };

                    // Converts seconds back to a TimeSpan and keeps null as null, so a missing
                    // standard deviation passes through.
                    Func<double?, TimeSpan?> span = (double? value) => value != null ? TimeSpan.FromSeconds(value.Value) : default(TimeSpan?);

                    // The properties of the anonymous object are read by name in the transition
                    // projection below.
                    return new { Average = span(mean), StDev = span(stdev), Median = span(Percentile(.5)), Percentile75 = span(Percentile(.75)), Percentile90 = span(Percentile(.9)) };
                });

            // Counts step items per PreviousStep value (lefts) and per Step value (rights). Each
            // lookup key holds a single count, so Sum returns that count, and a key that is not
            // present sums to 0.
            var lefts = (from instance in instances
                         from step in instance.Steps
                         group step by step.PreviousStep.Value)
                        .ToLookup(item => item.Key, item => item.Count());
            var rights = (from instance in instances
                          from step in instance.Steps
                          group step by step.Step.Value)
                         .ToLookup(item => item.Key, item => item.Count());

            // One entry per distinct (From, To) pair. Statistics are computed only when From is
            // not null, because an instance's first step has no previous step to time. PercentFrom
            // is the share of items leaving From that go to To: 4 of the 10 items with previous
            // step 2 going to step 5 gives 0.4. PercentTo is the same share measured over items
            // arriving at To.
            var transitions = from instance in instances
                              from step in instance.Steps
                              group step by new { From = step.PreviousStep.Value, To = step.Step.Value } into item

                              let list = item.ToList()
                              let stats = item.Key.From != null ? statistics(list) : null

                              let transition = new ProcessTransitionData
                                      {
                                          From = item.Key.From,
                                          To = item.Key.To,
                                          Count = list.Count,
                                          AverageTime = stats != null ? stats.Average : null,
                                          StdDevTime = stats != null ? stats.StDev : null,
                                          MedianTime = stats != null ? stats.Median : null,
                                          Percentile75Time = stats != null ? stats.Percentile75 : null,
                                          Percentile90Time = stats != null ? stats.Percentile90 : null,
                                          PercentFrom = list.Count / (double)lefts[item.Key.From].Sum(),
                                          PercentTo = list.Count / (double)rights[item.Key.To].Sum(),
                                      }
                              select transition;

            // Reuses the same per-step instance count as the swimlane chart.
            var steps = GetProcessStepData(process, instances);

            // The grouping and statistics run here, inside the timed block, when the deferred
            // query is listed.
            var transitions_ = LogResult(() => transitions.ToList(), builder.Log, "Calculate Transitions");
            var steps_ = LogResult(() => steps.ToList(), builder.Log, "Calculate StepsData");

            var result = new ProcessChartData
                {
                    Transitions = transitions_,
                    StepsData = steps_,
                    LastAvailableDate = parameters.Interval.To,
                };

            return result;
        }

        /// <summary>
        /// Used to provide data for aging chart.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="configuration">The request configuration.</param>
        /// <returns>The aging chart data.</returns>
        private ComponentData GetAgingChartDataCore(ReaderParametersBuilder builder, ProcessConfiguration configuration)
        {
            // The configuration is checked again here because it is passed on to DataRowFormatter
            // at the end.
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            ProcessReaderParameters parameters = builder.GetProcessReaderParameters(configuration);
            ProcessReader.ModifyParameters(parameters);
            // PreviousTime and Changed are added with Add rather than Append; the aging items are
            // read with these keys present.
            parameters.Attributes.Add(ProcessMetadata.PreviousTime.Key);
            parameters.Properties.Add(ProcessMetadata.Changed.Key);

            builder.Log.Print("/* Parameters:{0}{1} */", Environment.NewLine, parameters.ToLogString(builder.Project));

            DProcess process = builder.Project.Processes[parameters.ObjectId];
            // Besides the usual no-results check, IsValidAgingChart must hold; otherwise an empty
            // ComponentData is returned.
            if (parameters.IsNoResults(process.Dimensions()) || !parameters.IsValidAgingChart())
            {
                return new ComponentData();
            }

            // Only when the request gives no sort order are the items sorted by Changed in
            // ascending order.
            if (!parameters.SortOptions.Any())
            {
                parameters.SortOptions.Add(ProcessMetadata.Changed.Key, SortOptions.Ascending);
            }

            ProcessReader reader = new ProcessReader(builder.Project, builder.Log);
            var items = reader.GetAgingItems(parameters);

            // Single throws unless there is exactly one ProcessTimeDrillDown among the
            // drill-downs, so an aging request needs exactly one time drill-down.
            var timeDrillDown = parameters.DrillDowns.OfType<ProcessTimeDrillDown>().Single();
            // Builds a bucket interval from a group date to one Frequency step later, clipped to
            // the request interval. A bucket starting before Interval.From starts at
            // Interval.From, and an end past Interval.To is lowered to Interval.To.
            Func<DateTime, DateTimeInterval> makeInterval = date =>
                {
                    var from = Comparers.Max(date, parameters.Interval.From);
                    var f = date.AddInterval(timeDrillDown.Frequency, 1);
                    var to = Comparers.Min(f, parameters.Interval.To);
                    return new DateTimeInterval(from, to);
                };

            // Each distinct item DateTime becomes one row, paired with its clipped interval.
            var rows = from item in items
                       group item by item.DateTime into @group
                       let interval = makeInterval(@group.Key)
                       select new
                       {
                           @group,
                           interval,
                       };

            var rows_ = from row in rows
                        select
                            new RowData
                                {
                                    // The scope cell carries the row's interval as its raw result,
                                    // acting as the row label.
                                    ScopeCells =
                                        {
                                            new CellData
                                                {
                                                    // The interval is stored as the raw value here;
                                                    // DataRowFormatter later receives the whole
                                                    // ComponentData.
                                                    RawResult = row.interval,
                                                },
                                        },
                                    Cells = (from modifier in Enumerable.Range(0, parameters.Thresholds.Count + 1)
                                            join item in row.@group on (int?)modifier equals item.Segment into thresholds
                                            from item in thresholds.DefaultIfEmpty()
                                            let pair = new { thresholds, item }
                                            let result = new { pair, value = pair.item != null ? pair.item.Value : 0 }
                                            select 
                                                new CellData
                                                    {
                                                        // One cell per segment from 0 to Thresholds.Count,
                                                        // so k thresholds give k+1 bands. The group join
                                                        // fills a missing segment with 0. With 2 thresholds
                                                        // and only a segment-1 item of value 7, the cells
                                                        // read 0, 7, 0.
                                                        RawResult = result.value,
                                                        Interval = row.interval,
                                                    }).ToList()
                                };

            // The deferred grouping and cell building run here, inside the timed block.
            var rows__ = LogResult(() => rows_.ToList(), builder.Log, "Calculate DataRows");
            
            // TotalAmount is set to -1, whereas the grid passes the reader's total count.
            var data = new ComponentData
                {
                    DataRows = rows__,
                    TimeInterval = parameters.Interval,
                    LastAvailableDate = parameters.Interval.To,
                    TotalAmount = -1,
                };

            using (builder.Log.StartStopwatch("FormatData"))
            {
                DataRowFormatter.FormatData(
                    data, 
                    configuration, 
                    builder.Project, 
                    builder.SessionDocuments, 
                    parameters.Interval, 
                    builder.TimeDataProvider);
            }

            return data;
        }

        /// <summary>
        /// Builds one row per process item read for the grid, with a cell for each configured
        /// attribute series, then formats and paints them.
        /// </summary>
        private ComponentData GetProcessGridDataCore(ReaderParametersBuilder builder, ProcessConfiguration configuration)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            ProcessReaderParameters parameters = builder.GetProcessReaderParameters(configuration);
            // The grid adds no keys of its own after ModifyParameters.
            ProcessReader.ModifyParameters(parameters);

            builder.Log.Print("/* Parameters:{0}{1} */", Environment.NewLine, parameters.ToLogString(builder.Project));

            DProcess process = builder.Project.Processes[parameters.ObjectId];
            // Returns an empty ComponentData before reading when the parameters cannot yield
            // results.
            if (parameters.IsNoResults(process.Dimensions()))
            {
                return new ComponentData();
            }

            // Only when the request gives no sort order are the items sorted by Changed, using the
            // default SortOptions value.
            if (!parameters.SortOptions.Any())
            {
                parameters.SortOptions.Add(ProcessMetadata.Changed.Key, default(SortOptions));
            }

            ProcessReader reader = new ProcessReader(builder.Project, builder.Log);
            // The returned collection also carries TotalCount, which is used for TotalAmount
            // below.
            var items = reader.GetItems(parameters);

            // The join follows the order of configuration.SeriesIds, and a series id with no
            // matching series is dropped. Cast throws InvalidCastException if any series in the
            // definition is not a ProcessAttributeSeries.
            var properties = new ProcessPropertyCollection(configuration.SeriesIds.Join(configuration.ComponentDefinition.Series.Cast<ProcessAttributeSeries>(), seriesId => seriesId, series => series.SeriesId, (seriesId, series) => series.AttributePath));

            var rows = from item in items
                       select
                           new RowData
                               {
                                       // Each row is identified by its process instance id in the
                                       // single scope cell.
                                       ScopeCells =
                                           {
                                               new CellData
                                                   {
                                                       // The instance id becomes the cell Id as a string.
                                                       Id = item.InstanceId.ToString(),
                                                   }
                                           },
                                       Cells = (from property in properties
                                                let value = new { property, value = item.Properties.GetValueOrDefault(property, default(object)) }
                                                select
                                                    new CellData
                                                        {
                                                            // The Id holds the default-formatted raw value. The
                                                            // RawResult prefers the item's translation for the
                                                            // property and falls back to the raw value, which
                                                            // may be null when the property is absent.
                                                            Id = ValueFormatAssistant.FormatValueByDefault(value.value),
                                                            RawResult = item.Translations.GetValueOrDefault(value.property, default(string)) ?? value.value,
                                                        }).ToList()
                               };

            // The deferred row projection runs here, inside the timed block.
            var rows_ = LogResult(() => rows.ToList(), builder.Log, "Calculate DataRows");
            
            var data = new ComponentData
                {
                    DataRows = rows_,
                    TimeInterval = parameters.Interval,
                    LastAvailableDate = parameters.Interval.To,
                    TotalAmount = items.TotalCount ?? -1,
                };

            // Formatting runs before painting, and both run on the same ComponentData instance.
            using (builder.Log.StartStopwatch("FormatData"))
            {
                DataRowFormatter.FormatData(
                    data,
                    configuration,
                    builder.Project,
                    builder.SessionDocuments,
                    parameters.Interval,
                    builder.TimeDataProvider);
            }

            using (builder.Log.StartStopwatch("PaintCells"))
            {
                // Painting receives the series ids, the process, the component definition and the
                // project, and tags the call with the ProcessGrid component type.
                DataRowPainter.PaintCells(
                    data,
                    configuration.SeriesIds,
                    configuration.Process,
                    configuration.ComponentDefinition,
                    builder.Project,
                    EComponentType.ProcessGrid);
            }

            return data;
        }

        /// <summary>
        /// Reads instances with steps with logging.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <returns>
        /// A list of instances.
        /// </returns>
        private static IList<ProcessInstanceItem> ReadInstancesWithSteps(ProcessReader reader, ProcessReaderParameters parameters)
        {
            // The reader is checked because its Log is used to open the stopwatch.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // ToList runs inside the stopwatch, so the time logged is the actual read, not the
            // creation of a deferred query.
            using (reader.Log.StartStopwatch("ReadInstancesWithSteps"))
            {
                return reader.GetInstancesWithSteps(parameters).ToList();
            }
        }

        /// <summary>
        /// Returns a deferred query that yields one entry per step defined in the process, in the
        /// process's step order.
        /// </summary>
        private static IEnumerable<ProcessStepData> GetProcessStepData(
            DProcess process,
            IEnumerable<ProcessInstanceItem> instances)
        {
            if (process == null)
            {
                throw new ArgumentNullException("process");
            }

            if (instances == null)
            {
                throw new ArgumentNullException("instances");
            }

            // Left-joins the process steps to instances grouped by their Step value. A step with
            // no instances gets an InstancesCount of 0. The GroupBy runs again every time the
            // query is enumerated.
            var data = from step in process.Steps
                       join item in instances.GroupBy(instance => instance.Step) on (Optional<int>)step.Number equals item.Key into joined
                       from item in joined.DefaultIfEmpty()
                       select new ProcessStepData { Index = step.Number, InstancesCount = item != null ? item.Count() : 0 };

            return data;
        }

        /// <summary>
        /// Writes a result summary to the request log by means of a type-specific formatter.
        /// </summary>
        private static void LogData<T>(LogParameter log, T data, Action<StringBuilder, T> logger)
        {
            // A missing logger throws even when there is no log to write to.
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            // With no log, nothing is written and no exception is raised.
            if (log == null)
            {
                return;
            }

            // A null result is logged with its type name instead of calling the formatter.
            if (data == null)
            {
                log.Print("/* Data of type {0} in null */", typeof(T));
                return;
            }

            var builder = new StringBuilder();
            // A header with the result type comes first, then the formatter's text. TrimEnd drops
            // the trailing line break before the text is wrapped in comment markers.
            builder.AppendFormat("{0} Results", typeof(T)).AppendLine();
            logger(builder, data);
            log.Print("/* {0} */", builder.ToString().TrimEnd());
        }

        /// <summary>
        /// Runs the function inside a disposable stopwatch scope named by prolog and args, and
        /// returns its value. The log is not checked for null.
        /// </summary>
        private static TResult LogResult<TResult>(Func<TResult> method, LogParameter log, string prolog, params object[] args)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            TResult result;

            using (log.StartStopwatch(prolog, args))
            {
                result = method();
            }

            return result;
        }

        /// <summary>
        /// Writes the path count, the total instances and the min, max and median transition counts
        /// per path, then one line per path.
        /// </summary>
        private static void LogSwimlaneChartData(StringBuilder builder, SwimlaneChartData data)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (data.ProcessPaths != null && data.ProcessPaths.Any())
            {
                // The transition counts are sorted so that First and Last give the min and the
                // max.
                var shortest = (from item in data.ProcessPaths select item.Transitions.Count).OrderBy(item => item).ToList();
                var min = shortest.First();
                var max = shortest.Last();
                // Index (Count-1)/2 takes the lower middle value for an even count: with 4 paths
                // it takes index 1.
                var median = shortest[(shortest.Count - 1) / 2];
                
                builder.AppendFormat(
                    "ProcessPaths {0} item(s), {1} instance(s), Min: {2}; Max: {3}; Median: {4};", 
                    data.ProcessPaths.Count,
                    data.InstancesCount,
                    min,
                    max,
                    median).AppendLine();

                // The column width is the digit count of the first path's instance count. That
                // path has the highest count because of the descending sort in
                // GetSwimlaneDataCore, so every count fits in the column.
                int length = data.ProcessPaths.First().InstancesCount.ToString().Length;
                // The percent column is 7 characters wide in P format, followed by the path's
                // transitions joined with commas.
                var format = "  {0, " + length + "}|{1, 7:P}: {2}";
                foreach (var item in data.ProcessPaths)
                {
                    builder.AppendFormat(format, item.InstancesCount, item.Percent, string.Join(", ", from trsn in item.Transitions select trsn.ToString())).AppendLine();
                }
            }

            LogProcessStepsData(builder, data.StepsData);
        }

        /// <summary>
        /// Writes each transition with its count and timing statistics, then the step counts.
        /// </summary>
        private static void LogProcessChartData(StringBuilder builder, ProcessChartData data)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (data.Transitions != null && data.Transitions.Any())
            {
                builder.AppendFormat("Transitions {0} item(s)", data.Transitions.Count).AppendLine();
                foreach (var item in data.Transitions)
                {
                    // A transition with no previous step is shown with "*" as its source.
                    string from = item.From != null ? item.From.Value.ToString() : "*";
                    builder.AppendFormat("  {0,2} -> {1,2} {2,8} item(s) (Average = {3}, StDev = {4}, Median = {5}, Percintile75 = {6}, Percintile90 = {7})", from, item.To, item.Count, item.AverageTime, item.StdDevTime, item.MedianTime, item.Percentile75Time, item.Percentile90Time).AppendLine();
                }
            }

            LogProcessStepsData(builder, data.StepsData);
        }

        /// <summary>
        /// Writes one line per step with its index and instance count; a null or empty list writes
        /// nothing.
        /// </summary>
        private static void LogProcessStepsData(StringBuilder builder, IList<ProcessStepData> data)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            if (data != null && data.Any())
            {
                builder.AppendFormat("Steps {0} item(s)", data.Count).AppendLine();
                foreach (var item in data)
                {
                    builder.AppendFormat("  {0, 2}: {1}", item.Index, item.InstancesCount).AppendLine();
                }
            }
        }

        /// <summary>
        /// Aging and grid results are logged with the shared ComponentData formatter from
        /// DataProvider.
        /// </summary>
        private static void LogComponentData(StringBuilder builder, ComponentData data)
        {
            DataProvider.LogComponentData(builder, data);
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// A pair of optional bounds; the default value has both null and means that no value has
        /// been seen yet.
        /// </summary>
        private struct MinMax : IEquatable<MinMax>
        {
            public MinMax(int? min, int? max)
                : this()
            {
                // Lifted comparison on nullable ints is false when either side is null, so a bound
                // that is null on either side is accepted.
                if (min > max && min != null && max != null)
                {
                    throw new ArgumentException("min > max", "min");
                }

                this.Min = min;
                this.Max = max;
            }

            public int? Min { get; private set; }

            public int? Max { get; private set; }

            /// <summary>
            /// Widens the bounds to include value, and a null bound takes value. Starting from the
            /// default and adding 3 gives (3, 3); adding 1 next gives (1, 3).
            /// </summary>
            public MinMax Aggregate(int value)
            {
                int? min = this.Min <= value && this.Min != null ? this.Min : value;
                int? max = this.Max >= value && this.Max != null ? this.Max : value;
                return new MinMax(min, max);
            }

            public override bool Equals(object obj)
            {
                return obj is MinMax && Equals((MinMax)obj);
            }

            /// <summary>
            /// XOR of the two bound hashes; the hashes of a null Min or Max come from the nullable
            /// type.
            /// </summary>
            public override int GetHashCode()
            {
                return Min.GetHashCode() ^ Max.GetHashCode();
            }

            public bool Equals(MinMax other)
            {
                // Equality compares both nullable bounds, and null equals null.
                return other.Min == this.Min && other.Max == this.Max;
            }

            public static bool operator ==(MinMax left, MinMax right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(MinMax left, MinMax right)
            {
                return !(left == right);
            }
        }
        #endregion
        /// <summary>
        /// Converts the graph's ProcessMatchLevel for a transition into the validity reported on
        /// swimlane transitions.
        /// </summary>
        private static System.Collections.ObjectModel.ReadOnlyDictionary<ProcessMatchLevel, ETransitionValidity> MatchLevels = new Dictionary<ProcessMatchLevel, ETransitionValidity>
        {
            { ProcessMatchLevel.MajorMatch, ETransitionValidity.OK },
            { ProcessMatchLevel.MinorMatch, ETransitionValidity.Unknown },
            { ProcessMatchLevel.NoMatch, ETransitionValidity.ERROR },
        }.AsReadOnly();
    }
}
