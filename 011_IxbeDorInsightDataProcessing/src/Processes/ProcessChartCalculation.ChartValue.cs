using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService.Process;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public static partial class ProcessChartCalculation
    {
        /// <summary>
        /// One process-map trellis value from the transitions read for it. Step counts come from
        /// the full paths when they were read, since only paths give sub-process counts, and
        /// otherwise from the transitions.
        /// </summary>
        private static TrellisChartValue<ProcessChartValue> CalculateProcessChartValue(
            ProcessGraph graph,
            IEnumerable<ProcessTransitionItem> transitions,
            IEnumerable<ProcessPathGroupingItem> paths,
            object key = null,
            object translation = null,
            LogWriter log = null)
        {
            if (graph == null)
                throw new ArgumentNullException(nameof(graph));
            if (transitions == null)
                throw new ArgumentNullException(nameof(transitions));

            var transitionList = transitions.ToList();
            var stepsData = paths != null
                ? GetProcessStepDataFromPaths(graph, paths)
                : GetProcessStepDataFromTransitions(graph, transitionList);

            return new TrellisChartValue<ProcessChartValue>
            {
                Key = key,
                Text = ValueFormatAssistant.FormatValueByDefault(translation),
                Value = new ProcessChartValue
                {
                    StepsData = log.Execute(() => stepsData.ToList(), "Calculate StepsData"),
                    Transitions = log.Execute(() => GetTransitionsData(transitionList).ToList(), "Calculate Transitions"),
                }
            };
        }

        /// <summary>
        /// One process-map trellis value from full paths alone: every path adds its count to each
        /// move along it, starting with the entry into its first step.
        /// </summary>
        private static TrellisChartValue<ProcessChartValue> CalculateProcessChartValue(
            ProcessGraph graph,
            IEnumerable<ProcessPathGroupingItem> paths,
            object key = null,
            object translation = null,
            LogWriter log = null)
        {
            if (paths == null)
                throw new ArgumentNullException(nameof(paths));

            var pathList = paths.ToList();
            var transitions = pathList
                .SelectMany(item => item.Path.Select((step, index) => new { from = index > 0 ? item.Path[index - 1] : (int?)null, to = step, item.Count }))
                .GroupBy(item => Tuple.Create(item.from, item.to))
                .Select(group => new ProcessTransitionItem(group.Key.Item1, group.Key.Item2, group.Sum(item => item.Count)));

            return CalculateProcessChartValue(graph, transitions, pathList, key, translation, log);
        }

        /// <summary>
        /// One process-map trellis value from instances held in memory: each step is a move from
        /// its previous step, timed from the previous step's time to its own creation, and each
        /// instance's path counts towards its current step.
        /// </summary>
        private static TrellisChartValue<ProcessChartValue> CalculateProcessChartValue<TInstanceModel, TStepModel>(
            DataDefs.Process.Process process,
            InstanceGroup<TInstanceModel, TStepModel> instanceGroup,
            IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors,
            LogWriter log = null)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            if (instanceGroup == null)
                throw new ArgumentNullException(nameof(instanceGroup));
            if (selectors == null)
                throw new ArgumentNullException(nameof(selectors));

            var graph = ProcessGraph.Create(process);

            var transitions = instanceGroup.Instances
                .SelectMany(instance => instance)
                .Select(step => new
                {
                    from = selectors.GetPreviousStep(step),
                    to = selectors.GetCurrentStep(step),
                    previous = selectors.GetPreviousTime(step),
                    time = selectors.GetCreated(step),
                })
                .GroupBy(item => Tuple.Create(item.from, item.to))
                .Select(group => new ProcessTransitionItem(
                    group.Key.Item1,
                    group.Key.Item2,
                    group.Count(),
                    GetTimeStatistics(group.Where(item => item.previous.HasValue).Select(item => item.time - item.previous.Value))));

            var paths = instanceGroup.Instances
                .GroupBy(instance => selectors.GetInstancePath(instance.Key), PathComparer)
                .Select(group => new ProcessPathGroupingItem(group.Key, group.Count()));

            return CalculateProcessChartValue(graph, transitions, paths, instanceGroup.Key, instanceGroup.Translation, log);
        }

        /// <summary>
        /// Each transition with its share of the moves out of its source step and into its target
        /// step; an entry into the process has no source share.
        /// </summary>
        private static IEnumerable<ProcessTransitionData> GetTransitionsData(IReadOnlyCollection<ProcessTransitionItem> transitions)
        {
            var outgoing = transitions.Where(item => item.FromStep.HasValue)
                .GroupBy(item => item.FromStep.Value)
                .ToDictionary(group => group.Key, group => group.Sum(item => item.Count));
            var incoming = transitions.GroupBy(item => item.ToStep)
                .ToDictionary(group => group.Key, group => group.Sum(item => item.Count));

            return transitions
                .OrderBy(item => item.FromStep ?? -1)
                .ThenBy(item => item.ToStep)
                .Select(item => new ProcessTransitionData
                {
                    From = item.FromStep,
                    To = item.ToStep,
                    Count = item.Count,
                    AverageTime = item.TimeStatistics.GetValueOrDefault(TimeStatisticsKind.Average),
                    StdDevTime = item.TimeStatistics.GetValueOrDefault(TimeStatisticsKind.StdDev),
                    MedianTime = item.TimeStatistics.GetValueOrDefault(TimeStatisticsKind.Median),
                    Percentile75Time = item.TimeStatistics.GetValueOrDefault(TimeStatisticsKind.Percentile75),
                    Percentile90Time = item.TimeStatistics.GetValueOrDefault(TimeStatisticsKind.Percentile90),
                    PercentFrom = item.FromStep.HasValue && outgoing[item.FromStep.Value] > 0 ? (double)item.Count / outgoing[item.FromStep.Value] : 0,
                    PercentTo = incoming[item.ToStep] > 0 ? (double)item.Count / incoming[item.ToStep] : 0,
                });
        }

        /// <summary>
        /// The statistics of the durations in seconds, in the form ProcessTransitionItem takes;
        /// no durations give no statistics.
        /// </summary>
        private static IEnumerable<KeyValuePair<TimeStatisticsKind, double?>> GetTimeStatistics(IEnumerable<TimeSpan> durations)
        {
            var statistics = TimeStatictics.Calculate(durations);
            if (statistics == null)
                return null;

            return Enum.GetValues(typeof(TimeStatisticsKind))
                .Cast<TimeStatisticsKind>()
                .Select(kind => Pair.Create(kind, statistics.GetValue(kind)?.TotalSeconds))
                .ToList();
        }

        /// <summary>
        /// The statistics of the durations as lane items hold them; no durations give none.
        /// </summary>
        private static IEnumerable<KeyValuePair<TimeStatisticsKind, TimeSpan?>> GetTimeSpanStatistics(IEnumerable<TimeSpan> durations)
        {
            var statistics = TimeStatictics.Calculate(durations);
            if (statistics == null)
                return null;

            return Enum.GetValues(typeof(TimeStatisticsKind))
                .Cast<TimeStatisticsKind>()
                .Select(kind => Pair.Create(kind, statistics.GetValue(kind)))
                .ToList();
        }
    }
}
