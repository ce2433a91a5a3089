/*
 * Summarizes process instances into chart data in two forms: per-path statistics and
 * per-transition statistics. Both public methods first regroup the step records from the selectors
 * under their owning instance. They then derive figures from each step's current step, previous
 * step and timestamps. Meanwhile, per-step data comes from GetProcessStepData on a separate task.
 * GetRuns collapses consecutive repeats of a step, so a stay in one step counts as a single run,
 * and the results are bundled into a ProcessCalculation with the selectors' option values.
 */
#region Used Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using static IxbeDor.Insight.Common.Extensions;
using IxbeDor.Insight.DataDefs.Chart;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService.Process;
using IxbeDor.Insight.DataDefs.Model;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Service.Enums;
using IxbeDor.Insight.DataProcessing.Data;
using IxbeDor.Insight.DataProcessing.DataAccess;
using DataProcessing.Process;
using Process = IxbeDor.Insight.DataDefs.Process.Process;
using ProcessCalculation = IxbeDor.Insight.DataDefs.Process.ProcessCalculation;
using ProcessPath = IxbeDor.Insight.DataDefs.Components.Process.ProcessPath;

#endregion

namespace IxbeDor.Insight.DataProcessing.Processes;

public static partial class ProcessChartCalculation {
    #region Public Methods

    /// <summary>
    /// Builds one ProcessPath per distinct run sequence of steps, with the instance share, total
    /// cost, overall duration statistics and, per position on the path, transition timing and
    /// min/max run length.
    /// </summary>
    public static ProcessCalculation Calculate<TInstanceModel, TStepModel>(Process process, IEnumerable<TInstanceModel> processModels, IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors,
        ProcessReaderParameters parameters) {
        var graph = process.Graph;
        // Pairs each instance with every step the selectors return and regroups them by instance,
        // keeping step order; an instance with no steps yields no pair and so drops out of all
        // counts.
        IReadOnlyCollection<IGrouping<TInstanceModel, TStepModel>> instancesList = processModels
            .SelectMany(instance => selectors.GetSteps(instance), (instance, step) => new { instance, step })
            .GroupBy(item => item.instance, item => item.step)
            .ToList();
        // Lanes are keyed by the comma-joined run steps, so steps 2,2,5,2 give the key "2,5,2";
        // every instance in a lane has the same number of runs, which keeps length[index] in
        // range. Lane times span the first to the last step change, and lane cost sums the cost of
        // every step record. For position index, runStart sums the first index run lengths to find
        // the step that opened that run: runs (2,2),(5,1) give runStart 2 for index 1. Instances
        // whose opening step has no previous time are left out of that transition's timing.
        IEnumerable<ProcessPath> paths =
            from lane in instancesList.GroupBy(instance => string.Join(",", GetRuns(instance.Select(step => selectors.GetCurrentStep(step))).Select(run => run.step)))
            let instancesGroup = (IReadOnlyCollection<IGrouping<TInstanceModel, TStepModel>>)lane.ToList()
            let lengths = (IList<IReadOnlyList<int>>)instancesGroup
                .Select(instance => (IReadOnlyList<int>)GetRuns(instance.Select(step => selectors.GetCurrentStep(step))).Select(run => run.length).ToList())
                .ToList()
            let laneTimes = instancesGroup.Select(instance => selectors.GetChanged(instance.Last()) - selectors.GetChanged(instance.First()))
            let laneStats = TimeStatictics.Calculate(laneTimes)
            let path = (IReadOnlyList<int>)GetRuns(instancesGroup.First().Select(step => selectors.GetCurrentStep(step))).Select(run => run.step).ToList()
            let costs = instancesGroup.SelectMany(instance => instance).Select(step => (double)selectors.Cost(selectors.GetCurrentStep(step)))
            let transitions =
                from index in Enumerable.Range(0, path.Count)
                let step = path[index]
                let previous = index > 0 ? path[index - 1] : (int?)null
                let minmax = lengths.Aggregate(default(MinMax), (current, length) => current.Aggregate(length[index]))
                let node = graph[step]
                let matchLevel = ProcessGraphExtensions.MatchLevel(node, previous)
                let transitionTimes =
                    from item in instancesGroup
                    let stepsList = item as IList<TStepModel> ?? item.ToList()
                    let runStart = GetRuns(stepsList.Select(stepModel => selectors.GetCurrentStep(stepModel))).Take(index).Sum(run => run.length)
                    let currentTime = selectors.GetChanged(stepsList[runStart])
                    let previousTime = selectors.GetPreviousTime(stepsList[runStart])
                    where previousTime.HasValue
                    select currentTime - previousTime.GetValueOrDefault()
                let transitionStats = TimeStatictics.Calculate(transitionTimes)
                let conditionIndex = GetTransitionColor(parameters.TransitionColorConditions, transitionStats)
                select new ProcessTransition {
                                                 // MinStepCount and MaxStepCount are the smallest and
                                                 // largest run length at this position across the
                                                 // lane's instances, falling back to 1 when no value
                                                 // is present; PreviousStep is null for the first
                                                 // position.
                                                 Step               = step,
                                                 PreviousStep       = previous,
                                                 MinStepCount       = minmax.Min ?? 1,
                                                 MaxStepCount       = minmax.Max ?? 1,
                                                 TimeStatistics     = TimeStatictics.ToProcessTimeStatistics(transitionStats),
                                                 TransitionValidity = MatchLevels[matchLevel],
                                                 ConditionIndex     = conditionIndex
                                             }
            let count = instancesGroup.Count
            select new ProcessPath() {
                                         // Percent is the lane's share of all grouped instances,
                                         // e.g. 3 of 12 gives 0.25; with no instances there are no
                                         // lanes, so this division never runs with a zero divisor.
                                         InstancesCount = count,
                                         Percent        = (double)count / instancesList.Count,
                                         Transitions    = transitions.ToList(),
                                         TimeStatistics = TimeStatictics.ToProcessTimeStatistics(laneStats),
                                         Cost           = costs.Sum()
                                     };
        // The path query is deferred, so it is only evaluated here on a worker task while the step
        // data is computed on another; the Result reads below block until both finish.
        var pathsTask = Task.Run(() => paths.ToList());
        var stepsTask = Task.Run(() => GetProcessStepData(process, instancesList.Select(item => item.Key), selectors).ToList());
        return new ProcessCalculation {
                                          DateTimeProcessOptions = selectors.DateTimeProcessOptions,
                                          PathOptions            = selectors.PathOptions,
                                          InstanceOptions        = selectors.InstanceOptions,
                                          CountStatistics        = new ProcessCountStatistics(instancesList.Count),
                                          Paths                  = pathsTask.Result,
                                          Steps                  = stepsTask.Result
                                      };
    }

    /// <summary>
    /// Counts every observed (previous step, current step) pair across all step records, with time
    /// statistics and the pair's share among records leaving the same step and among records
    /// entering the same step.
    /// </summary>
    public static ProcessCalculation CalculateTransitions<TInstanceModel, TStepModel>(Process process, IEnumerable<TInstanceModel> processModels,
        IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors) {
        IReadOnlyCollection<IGrouping<TInstanceModel, TStepModel>> instancesList = processModels
            .SelectMany(instance => selectors.GetSteps(instance), (instance, step) => new { instance, step })
            .GroupBy(item => item.instance, item => item.step)
            .ToList();
        // Lifted subtraction yields null when a step has no previous time, so such a step counts
        // as a zero duration.
        Func<IEnumerable<TStepModel>, TimeStatictics> statistics = items =>
            TimeStatictics.Calculate(items.Select(step => selectors.GetChanged(step) - selectors.GetPreviousTime(step) ?? TimeSpan.Zero));
        var instanceSteps =
            from instance in instancesList
            from step in instance
            select new { instance, step };
        // Both lookups hold a 1 per step record, so summing a key gives how many records share
        // that previous step or that current step; a null previous step forms its own key.
        var lefts  = instanceSteps.ToLookup(item => selectors.GetPreviousStep(item.step), item => 1);
        var rights = instanceSteps.ToLookup(item => selectors.GetCurrentStep(item.step), item => 1);
        // Time statistics are skipped for entry transitions that have no From step. Example: if 4
        // records have previous step 3 and 3 of them move to step 5, PercentFrom for 3 to 5 is
        // 0.75.
        var transitions =
            from item in instanceSteps
            group item.step by new { From = selectors.GetPreviousStep(item.step), To = selectors.GetCurrentStep(item.step) } into stepGroup
            let list = stepGroup.ToList()
            let stats = stepGroup.Key.From.HasValue ? statistics(list) : null
            select new ProcessTransitionData() {
                                                   From           = stepGroup.Key.From,
                                                   To             = stepGroup.Key.To,
                                                   Count          = list.Count,
                                                   TimeStatistics = TimeStatictics.ToProcessTimeStatistics(stats),
                                                   PercentFrom    = (double)list.Count / lefts[stepGroup.Key.From].Sum(),
                                                   PercentTo      = (double)list.Count / rights[stepGroup.Key.To].Sum()
                                               };
        // Step data is computed on a worker task while the transitions are materialized on the
        // calling thread.
        var stepsTask = Task.Run(() => GetProcessStepData(process, instancesList.Select(item => item.Key), selectors).ToList());
        return new ProcessCalculation {
                                          DateTimeProcessOptions = selectors.DateTimeProcessOptions,
                                          PathOptions            = selectors.PathOptions,
                                          InstanceOptions        = selectors.InstanceOptions,
                                          CountStatistics        = new ProcessCountStatistics(instancesList.Count),
                                          Transitions            = transitions.ToList(),
                                          Steps                  = stepsTask.Result
                                      };
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Run-length encodes a step sequence in order: 2,2,5,2 becomes (2,2),(5,1),(2,1); an empty
    /// input gives an empty list.
    /// </summary>
    private static List<(int step, int length)> GetRuns(IEnumerable<int> steps) {
        var runs = new List<(int step, int length)>();
        foreach (var step in steps) {
            // Only a repeat of the immediately preceding step extends a run, so returning to a
            // step later starts a new run.
            if (runs.Count > 0 && runs[runs.Count - 1].step == step)
                runs[runs.Count - 1] = (step, runs[runs.Count - 1].length + 1);
            else
                runs.Add((step, 1));
        }
        return runs;
    }

    #endregion
}
