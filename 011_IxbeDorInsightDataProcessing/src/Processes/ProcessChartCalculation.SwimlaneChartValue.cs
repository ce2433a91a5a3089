/*
 * Builds the swimlane chart value for a process by turning each lane item (a step sequence with an
 * instance count and optional time and transition statistics) into a ProcessPath whose transitions
 * carry step-count ranges, time statistics, a validity level and a color condition index. When
 * parameters.CollapsePaths is set, the full paths are grouped by their collapsed form, so each
 * collapsed lane can report the smallest and largest number of original steps behind each of its
 * transitions. The process graph supplies each step's cost and the match level of each transition.
 * Paths and step data are built as deferred queries and only materialized inside log.Execute. The
 * result is wrapped in a TrellisChartValue with the caller's key and formatted text.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Process;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public static partial class ProcessChartCalculation
    {
        /// <summary>
        /// transitionItems and pathItems feed GetLaneItems together with the full paths.
        /// fullPathItems is required only when CollapsePaths is set. key and translations only
        /// shape the wrapper, and log labels the final materialization. Throws
        /// ArgumentNullException for a null parameters or graph, and InvalidOperationException when
        /// collapsing is requested without full paths.
        /// </summary>
        private static TrellisChartValue<SwimlaneChartValue> CalculateSwimlaneChartValue(ProcessReaderParameters parameters,
                                                                                         ProcessGraph graph,
                                                                                         IEnumerable<SwimlaneTransitionItem> transitionItems,
                                                                                         IEnumerable<SwimlaneItem> pathItems,
                                                                                         IEnumerable<ProcessPathGroupingItem> fullPathItems,
                                                                                         object key = null,
                                                                                         object translations = null,
                                                                                         LogWriter log = null)
        {
            // Both are used unconditionally: parameters for CollapsePaths, lane selection and
            // color conditions, and graph for every step's cost, node and step data. A null
            // therefore fails fast here instead of inside the deferred query.
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (graph == null) throw new ArgumentNullException(nameof(graph));

            // AsCollection runs only when fullPathItems is non-null; otherwise the
            // null-conditional leaves this null, which the CollapsePaths branch checks and
            // GetLaneItems receives as is.
            var fullPathItemCollection = fullPathItems?.AsCollection();
            // Maps a lane's step sequence to one length list per underlying full path; the
            // transition loop reads entry i of each list for transition i.
            Func<IReadOnlyList<int>, IList<IReadOnlyList<int>>> calculateLengths;
            if (!parameters.CollapsePaths)
            {
                // Without collapsing, every sequence gets the same EmptyLengths value whatever its
                // input. If that value holds no lists, the min/max fold below sees nothing and
                // both step counts fall back to 1.
                calculateLengths = sequence => EmptyLengths;
            }
            else
            {
                if (fullPathItemCollection != null)
                {
                    // Groups full paths by their collapsed form. Using PathComparer for both
                    // GroupBy and ToDictionary keeps the keys unique, so ToDictionary cannot hit a
                    // duplicate, and lets a lane path find its group by sequence equality rather
                    // than by reference. Each value lists the group's original full paths in input
                    // order.
                    var fullPathMap = fullPathItemCollection.GroupBy(item => item.Path.CollapsePath(), PathComparer)
                                                            .ToDictionary(group => group.Key, group => group.Select(item => item.Path).ToList(), PathComparer);
                    // The dictionary indexer throws KeyNotFoundException when no full path
                    // collapses to the lane's sequence. Each full path yields its own collapsed
                    // length list, so two full paths behind one lane give two lists to compare at
                    // each transition.
                    calculateLengths = sequence => fullPathMap[sequence].Select(item => item.GetCollapsedPathLength()).ToList();
                }
                else
                {
                    // Checked before lane items are computed, so the missing input is reported
                    // without doing any other work.
                    throw new InvalidOperationException("parameters.CollapsePaths && fullPathItems == null, can not calculate collapsed path without full paths");
                }
            }

            // ToList makes GetLaneItems run once. The same list is read for the total, by the path
            // query and for the step data, so all three see the same lanes.
            var laneItems = GetLaneItems(parameters, pathItems, transitionItems, fullPathItemCollection).ToList();
            // Denominator for each path's Percent. For example, counts 6 and 2 give a total of 8,
            // so the paths get 0.75 and 0.25. The double cast below keeps that division
            // fractional.
            var instanceCount = laneItems.Sum(item => item.Count);
            // Deferred query that turns each lane into a ProcessPath. Cost is each step's graph
            // cost, sorted ascending and summed, so path [3,7,9] with costs 2,5,1 gives 8.
            // Transition i runs from Path[i-1] (null for the first step) to Path[i] and takes
            // statistics entry i, or null when that list is absent or shorter. Min/MaxStepCount
            // fold entry i of every length list: lists [1,2,1] and [1,4,1] give 2 and 4 for the
            // middle transition, and a null bound becomes 1. Paths sort by count descending, then
            // by sequence string.
            IEnumerable<ProcessPath> resultPaths = laneItems.Select(laneItem => new
                                                            {
                                                                laneItem,
                                                                laneItem.Path
                                                            })
                                                            .Select(a => new
                                                            {
                                                                a.laneItem,
                                                                a.Path,
                                                                lengths = calculateLengths(a.Path)
                                                            })
                                                            .Select(a => new
                                                            {
                                                                a.laneItem,
                                                                a.Path,
                                                                a.lengths,
                                                                costs = a.Path.Select(step => new
                                                                          {
                                                                              step,
                                                                              Cost = graph[step].Value.Cost
                                                                          })
                                                                         .OrderBy(c => c.Cost)
                                                                         .Select(d => d.Cost)
                                                            })
                                                            .Select(a => new
                                                            {
                                                                a.laneItem,
                                                                a.Path,
                                                                a.lengths,
                                                                a.costs,
                                                                transitions =
                                                                    Enumerable.Range(0, a.Path.Count).Select(index => new
                                                                                                        {
                                                                                                            index = index,
                                                                                                            fromStep = index > 0 ? a.Path[index - 1] : (int?) null
                                                                                                        })
                                                                              .Select(d => new
                                                                               {
                                                                                   d.index,
                                                                                   d.fromStep,
                                                                                   toStep = a.Path[d.index]
                                                                               })
                                                                              .Select(d => new
                                                                               {
                                                                                   d.fromStep,
                                                                                   d.toStep,
                                                                                   minmax = a.lengths.Aggregate(default(MinMax), (current, length) => current.Aggregate(length[d.index])),
                                                                                   statistics = a.laneItem.TransitionStatistics?.ElementAtOrDefault(d.index)
                                                                               })
                                                                              .Select(e => new
                                                                               {
                                                                                   e.minmax,
                                                                                   e.fromStep,
                                                                                   e.toStep,
                                                                                   e.statistics,
                                                                                   node = graph[e.toStep]
                                                                               })
                                                                              .Select(e => new
                                                                               {
                                                                                   e.minmax,
                                                                                   e.node,
                                                                                   e.fromStep,
                                                                                   e.toStep,
                                                                                   e.statistics,
                                                                                   matchLevel = e.node.MatchLevel(e.fromStep)
                                                                               })
                                                                              .Select(e =>
                                                                                          new
                                                                                          {
                                                                                              e.minmax,
                                                                                              e.node,
                                                                                              e.fromStep,
                                                                                              e.toStep,
                                                                                              e.matchLevel,
                                                                                              e.statistics
                                                                                          })
                                                                              .Select(f => new
                                                                               {
                                                                                   f.minmax,
                                                                                   f.node,
                                                                                   f.fromStep,
                                                                                   f.toStep,
                                                                                   f.matchLevel,
                                                                                   f.statistics,
                                                                                   conditionIndex = GetTransitionColor(parameters.TransitionColorConditions, f.statistics)
                                                                               })
                                                                              .Select(g => new ProcessTransition
                                                                               {
                                                                                   Step = g.toStep,
                                                                                   PreviousStep = g.fromStep,
                                                                                   MinStepCount = g.minmax.Min ?? 1,
                                                                                   MaxStepCount = g.minmax.Max ?? 1,
                                                                                   TimeStatistics = GetProcessTimeStatistics(g.statistics),
                                                                                   TransitionValidity = MatchLevels[g.matchLevel],
                                                                                   ConditionIndex = g.conditionIndex
                                                                               })
                                                            })
                                                            .OrderByDescending(item => item.laneItem.Count)
                                                            .ThenBy(item => item.Path.ToSequenceString())
                                                            .Select(a =>
                                                                       new ProcessPath
                                                                       {
                                                                           InstancesCount = a.laneItem.Count,
                                                                           Percent = (double) a.laneItem.Count / instanceCount,
                                                                           Transitions = a.transitions.ToList(),
                                                                           TimeStatistics = GetProcessTimeStatistics(a.laneItem.TimeStatistics),
                                                                           Cost = a.costs.Sum()
                                                                       });
            // Derived from the same materialized lane items as the paths, so it covers the lanes
            // counted in instanceCount. Its ToList happens only in the log.Execute call below.
            var stepsData = GetProcessStepDataFromPaths(graph, laneItems);

            // Key passes through unchanged, and Text comes from formatting translations. Each list
            // is forced inside its own labelled log.Execute call. As a result, the deferred path
            // query, including the dictionary lookups in calculateLengths and the graph lookups,
            // runs during that call rather than when resultPaths was assigned.
            return new TrellisChartValue<SwimlaneChartValue>
            {
                Key = key,
                Text = ValueFormatAssistant.FormatValueByDefault(translations),
                Value = new SwimlaneChartValue
                {
                    InstancesCount = instanceCount,
                    ProcessPaths = log.Execute(() => resultPaths.ToList(), "Calculate ProcessPaths"),
                    StepsData = log.Execute(() => stepsData.ToList(), "Calculate StepsData")
                }
            };
        }
    }
}
