/*
 * Builds the data for a process chart split into trellis cells. The public entry point clears and
 * rebuilds the drill-down parameters on a clone, then reads transitions only when transition time
 * statistics are requested. It reads full paths when the process has sub-processes or no
 * transition metrics are requested, so at least one of the two is always read. The private
 * overload pairs each transition cell with the path cell that has the same key and turns each cell
 * into a chart value. The helpers count instances per step, group paths into swimlanes, pick
 * transition colours and unpack time statistics; `PathComparer` lets paths compare by content
 * wherever they act as keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService.Process;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public static partial class ProcessChartCalculation
    {
        /// <summary>
        /// Maps how well a path matches the process to the validity shown for a transition: no
        /// match is wrong, a full match is correct and a partial match stays partial.
        /// </summary>
        private static readonly ReadOnlyDictionary<ProcessMatchLevel, ETransitionValidity> MatchLevels = new Dictionary<ProcessMatchLevel, ETransitionValidity>(3)
        {
            [ProcessMatchLevel.None] = ETransitionValidity.Wrong,
            [ProcessMatchLevel.Valid] = ETransitionValidity.Correct,
            [ProcessMatchLevel.Partial] = ETransitionValidity.Partial,
        }.AsReadOnly();

        /// <summary>
        /// One shared empty read-only list of paths.
        /// </summary>
        private static readonly IList<IReadOnlyList<int>> EmptyLengths = Sequence.EmptyReadOnlyList<IReadOnlyList<int>>();

        /// <summary>
        /// Builds one swimlane per path from whichever input is given first: `pathItems`, then
        /// `transitionItems`, then `fullPathItems`. A later input is used only when every earlier
        /// one is null.
        /// </summary>
        private static IEnumerable<SwimlaneWithTransitionsItem> GetLaneItems(
            ProcessReaderParameters parameters,
            IEnumerable<SwimlaneItem> pathItems,
            IEnumerable<SwimlaneTransitionItem> transitionItems,
            IEnumerable<ProcessPathGroupingItem> fullPathItems)
        {
            if (pathItems != null)
            {
                // Groups transition time statistics by path content, ordered by transition number,
                // so each lane gets its statistics in sequence. The indexer below needs a group
                // for every path in `pathItems`; a path with no transitions makes it throw.
                var transitionDictionary = transitionItems?.GroupBy(item => item.Path, PathComparer)
                    .ToDictionary(
                        group => group.Key,
                        group => group
                            .OrderBy(item => item.TransitionNumber)
                            .Select(item => item.TimeStatistics)
                            .ToReadOnlyList(),
                        PathComparer);

                return pathItems
                    .Select(pathItem => new SwimlaneWithTransitionsItem(
                        pathItem.Path,
                        pathItem.Count,
                        pathItem.TimeStatistics,
                        transitionDictionary?[pathItem.Path]));
            }

            if (transitionItems != null)
            {
                // With no path items, each lane's count is the largest transition count on that
                // path, and it has no overall time statistics.
                return transitionItems
                    .GroupBy(item => item.Path, PathComparer)
                    .Select(group => new SwimlaneWithTransitionsItem(
                        group.Key,
                        group.Max(item => item.Count),
                        null,
                        group
                            .OrderBy(item => item.TransitionNumber)
                            .Select(item => item.TimeStatistics)
                            .ToReadOnlyList()));
            }

            if (fullPathItems != null)
            {
                // Without collapsing, each full path becomes its own lane, unchanged.
                if (!parameters.CollapsePaths)
                {
                    return fullPathItems
                        .Select(item => new SwimlaneWithTransitionsItem(item.Path, item.Count, null, null));
                }

                // A hash set keeps the per-step exclusion check fast while trimming every path.
                var filters = parameters.ExcludeStepsFilter.ToHashSet();

                IReadOnlyList<int> TrimPath(IReadOnlyList<int> fullPath) => fullPath
                    .Where(step => !filters.Contains(step))
                    .CollapsePath()
                    .ToReadOnlyList();

                // Paths that become equal after trimming share one lane, and their counts add up.
                // For example, [1,2,3] with count 3 and [1,3] with count 5, with step 2 excluded,
                // give one lane [1,3] with count 8 if `CollapsePath` leaves [1,3] unchanged.
                return fullPathItems
                    .GroupBy(
                        group => TrimPath(group.Path),
                        PathComparer)
                    .Select(item => new SwimlaneWithTransitionsItem(item.Key, item.Sum(i => i.Count), null, null));
            }

            // Reached only when all three inputs are null.
            throw new InvalidOperationException("pathItems != null && transitionItems != null && fullPathItems != null");
        }

        public static TrellisProcessChartData CalculateProcessChart(
            ProcessReaderParameters parameters,
            Project project,
            LogWriter log = null)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            // The indexer picks the process by `ObjectId`; the reader queries below use the
            // adjusted copy, while the original parameters go on for the time interval.
            var process = project.Processes[parameters.ObjectId];
            var hasSubProcesses = process.SubProcesses.Any();
            var hasTransitionMetrics = parameters.TransitionTimeStatistics.Any();
            var fixedParameters = FixParameters(parameters);

            var reader = new ProcessReader(project, log);
            var transitions = hasTransitionMetrics
                ? reader.GetProcessChartTransitions(fixedParameters)
                : null;

            // Full paths are needed for sub-process counts, or as the only source when no
            // transition metrics are requested.
            var paths = hasSubProcesses || !hasTransitionMetrics
                ? reader.GetFullPaths(fixedParameters)
                : null;

            return CalculateProcessChart(parameters, process, transitions, paths, log);
        }

        /// <summary>
        /// Creates one chart value per trellis cell. When transitions exist they drive the cells,
        /// and paths only add detail to the cells they match.
        /// </summary>
        private static TrellisProcessChartData CalculateProcessChart(
            ProcessReaderParameters parameters,
            Insight.DataDefs.Process.Process process,
            IEnumerable<TrellisItem<ProcessTransitionItem>> transitions,
            IEnumerable<TrellisItem<ProcessPathGroupingItem>> paths,
            LogWriter log = null)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            var graph = ProcessGraph.Create(process);

            IEnumerable<TrellisChartValue<ProcessChartValue>> data;

            if (transitions != null)
            {
                // The first path cell with the same trellis key is paired with each transition
                // cell; a cell with no paths gets null path items.
                var pathLookup = paths?.ToLookup(item => item.Key);
                data = transitions
                    .Select(trellis => new
                    {
                        trellis,
                        pathGroup = pathLookup?[trellis.Key].FirstOrDefault(),
                    })
                    .Select(a => CalculateProcessChartValue(graph, a.trellis.Items, a.pathGroup?.Items, a.trellis.Key, a.trellis.Translation, log));
            }
            else if (paths != null)
            {
                data = paths
                    .Select(trellis => CalculateProcessChartValue(graph, trellis.Items, trellis.Key, trellis.Translation, log));
            }
            else
            {
                throw new InvalidOperationException("transitions == null && paths == null");
            }

            // `ToList` runs the lazy per-cell calculation here. An open interval end becomes
            // `InfinityTo`.
            return new TrellisProcessChartData
            {
                TrellisData = data.ToList(),
                LastAvailableDate = parameters.TimeInterval.Right ?? DateTimeInterval.InfinityTo,
            };
        }

        /// <summary>
        /// Counts path instances at the step each path currently occupies, and per step the
        /// instances that reach a sub-process through it.
        /// </summary>
        private static IEnumerable<ProcessStepData> GetProcessStepDataFromPaths(
            ProcessGraph graph,
            IEnumerable<IProcessPathGroupingItem> paths)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (paths == null)
            {
                throw new ArgumentNullException(nameof(paths));
            }

            // Every step of the graph starts at zero, so steps no path reaches still appear with a
            // count of 0.
            var steps = graph.Steps.ToDictionary(step => step.Number, step => 0);

            // Sub-process counts start as null, so steps that no path counts as a sub-process
            // report null rather than 0.
            var subProcessesCount = graph.Steps.ToDictionary(step => step.Number, step => (int?)null);

            foreach (var path in paths)
            {
                // When the graph gives no current step, the path's first step is used; an empty
                // path makes `First` throw.
                int currentStep = graph.CurrentStep(path.Path) ?? path.Path.First();

                steps[currentStep] += path.Count;

                // Each sub-process node found on the path adds the full path count.
                foreach (var subProcessNode in graph.FindSubProcesses(path.Path))
                {
                    subProcessesCount[subProcessNode.Key] = (subProcessesCount[subProcessNode.Key] ?? 0) + path.Count;
                }
            }

            return steps
                .OrderBy(step => step.Key)
                .Select(step => new ProcessStepData
                {
                    Index = step.Key,
                    InstancesCount = step.Value,
                    SubInstancesCount = subProcessesCount.GetValueOrDefault(step.Key),
                });
        }

        /// <summary>
        /// Derives how many instances sit at each step from transition counts. A transition adds to
        /// its target and subtracts from its source. For example, 10 starts into A (no source) and
        /// 4 moves from A to B give A = 6 and B = 4.
        /// </summary>
        private static IEnumerable<ProcessStepData> GetProcessStepDataFromTransitions(
            ProcessGraph graph,
            IEnumerable<ProcessTransitionItem> transitions)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            if (transitions == null)
            {
                throw new ArgumentNullException(nameof(transitions));
            }

            var steps = graph.Steps.ToDictionary(step => step.Number, step => 0);

            var asyncSteps = graph.Nodes
                .Where(node => node.IsAsync())
                .Select(node => node.Key)
                .ToHashSet();

            foreach (var transition in transitions)
            {
                int? fromStep = transition.FromStep;
                int toStep = transition.ToStep;
                int count = transition.Count;

                // Transitions into async steps are skipped entirely, so their source keeps those
                // instances as well.
                if (!asyncSteps.Contains(toStep))
                {
                    steps[toStep] += count;
                    if (fromStep != null)
                    {
                        steps[fromStep.Value] -= count;
                    }
                }
            }

            return steps
                .OrderBy(step => step.Key)
                .Select(step => new ProcessStepData
                {
                    Index = step.Key,
                    InstancesCount = step.Value,
                });
        }

        /// <summary>
        /// Returns a clone whose attributes, properties and drill-downs are cleared. The only
        /// property put back is the one the trellis drill-down needs, so the reader splits data
        /// only by the trellis key.
        /// </summary>
        private static ProcessReaderParameters FixParameters(ProcessReaderParameters sourceParameters)
        {
            if (sourceParameters == null)
            {
                throw new ArgumentNullException(nameof(sourceParameters));
            }

            var parameters = sourceParameters.Clone();

            parameters.Attributes.Clear();
            parameters.Properties.Clear();
            parameters.DrillDowns.Clear();

            if (parameters.TrellisChartDrillDownKey.HasValue)
            {
                var trellisDrillDown = parameters.TrellisChartDrillDownKey.Value;

                if (trellisDrillDown.IsDimension)
                {
                    // A dimension drill-down needs that dimension read as a property.
                    parameters.Properties.Add(trellisDrillDown.DimensionId);
                }
                else if (trellisDrillDown.IsTimed && !parameters.Properties.Contains(ProcessMetadata.Changed.Key))
                {
                    // A timed drill-down needs the change timestamp read as a property.
                    parameters.Properties.Add(ProcessMetadata.Changed.Key);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Returns the integer that `Indexed` pairs with the first condition satisfied by its time
        /// statistic, so the order of conditions decides ties. It returns null when there are no
        /// statistics or no condition matches.
        /// </summary>
        private static int? GetTransitionColor(
            ItemCollection<TransitionColorCondition> conditions,
            ReadOnlyDictionary<TimeStatisticsKind, TimeSpan?> timeStatistics)
        {
            if (conditions == null)
            {
                throw new ArgumentNullException(nameof(conditions));
            }

            if (timeStatistics == null)
            {
                return null;
            }

            return conditions.Indexed()
                .Select(condition => new
                {
                    condition,
                    value = timeStatistics.GetValueOrDefault(condition.Key.TimeStatisticsKind),
                })
                .Where(a => a.condition.Key.IsSatisfy(a.value))
                .Select(a => (int?)a.condition.Value)
                .FirstOrDefault();
        }

        /// <summary>
        /// Copies the seven statistic kinds into a result object. A missing kind stays null, and
        /// null input gives an object with nothing set.
        /// </summary>
        private static ProcessTimeStatistics GetProcessTimeStatistics(ReadOnlyDictionary<TimeStatisticsKind, TimeSpan?> statistics)
        {
            if (statistics == null)
            {
                return new ProcessTimeStatistics();
            }

            return new ProcessTimeStatistics
            {
                MinTime = statistics.GetValueOrDefault(TimeStatisticsKind.Min),
                MaxTime = statistics.GetValueOrDefault(TimeStatisticsKind.Max),
                AverageTime = statistics.GetValueOrDefault(TimeStatisticsKind.Average),
                StdDevTime = statistics.GetValueOrDefault(TimeStatisticsKind.StdDev),
                MedianTime = statistics.GetValueOrDefault(TimeStatisticsKind.Median),
                Percentile75Time = statistics.GetValueOrDefault(TimeStatisticsKind.Percentile75),
                Percentile90Time = statistics.GetValueOrDefault(TimeStatisticsKind.Percentile90),
            };
        }

        /// <summary>
        /// Compares paths element by element, so lists with the same steps count as one key for
        /// grouping and dictionary lookups.
        /// </summary>
        private static IEqualityComparer<IReadOnlyList<int>> PathComparer { get; } = Comparers.CollectionReadOnly<int>();
    }
}
