/*
 * Builds a trellis swimlane chart from an in-memory group of process instances. Each instance's
 * steps are ordered by creation time, then ordinal, and their current steps form a path. Identical
 * paths are grouped with PathComparer and counted. Duration and per-transition statistics are
 * built only when paths are not collapsed; otherwise both stay null.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Process;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	public static partial class ProcessChartCalculation
	{
		private static TrellisChartValue<SwimlaneChartValue> CalculateSwimlaneChartValue<TInstanceModel, TStepModel>(ProcessReaderParameters parameters, DataDefs.Process.Process process, InstanceGroup<TInstanceModel, TStepModel> instanceGroup, IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (process == null)
				throw new ArgumentNullException(nameof(process));

			if (instanceGroup == null)
				throw new ArgumentNullException(nameof(instanceGroup));

			if (selectors == null)
				throw new ArgumentNullException(nameof(selectors));

			var graph = ProcessGraph.Create(process);

			// The instances become the items the database path reads: each instance's steps in time
			// order give its full path, and the moves along it give the time each transition took.
			var instances = instanceGroup.Instances
				.Select(instance => instance.OrderBy(step => selectors.GetCreated(step)).ThenBy(step => selectors.GetOrdinal(step)).ToList())
				.Where(steps => steps.Count > 0)
				.Select(steps => new
				{
					path = (IReadOnlyList<int>)steps.Select(step => selectors.GetCurrentStep(step)).ToList(),
					times = steps.Select(step => selectors.GetCreated(step)).ToList(),
				})
				.ToList();

			// Full-path counts are built in both modes because collapsed lanes rely on them alone.
			var fullPathItems = instances
				.GroupBy(item => item.path, PathComparer)
				.Select(group => new ProcessPathGroupingItem(group.Key, group.Count()))
				.ToList();

			IEnumerable<SwimlaneItem> pathItems = null;
			IEnumerable<SwimlaneTransitionItem> transitionItems = null;
			// Collapsed lanes are built from the full paths alone, as they are for read data.
			if (!parameters.CollapsePaths)
			{
				// The grouping is materialized once so both projections below reuse it.
				var groups = instances.GroupBy(item => item.path, PathComparer).ToList();
				// A lane's duration is the last step's creation time minus the first's. For
				// example, steps at 0 and 5 minutes give 5 minutes, and a single-step instance
				// gives zero.
				pathItems = groups
					.Select(group => new SwimlaneItem(group.Key, group.Count(), GetTimeSpanStatistics(group.Select(item => item.times[item.times.Count - 1] - item.times[0]))))
					.ToList();
				// Each path position gets an item. Position 0 has no predecessor, so its
				// statistics are null. Position i uses times[i] minus times[i-1], which stays in
				// range because every item in a group has the same path length.
				transitionItems = groups
					.SelectMany(group => Enumerable.Range(0, group.Key.Count).Select(index => new SwimlaneTransitionItem(
						group.Key,
						index,
						group.Count(),
						index == 0 ? null : GetTimeSpanStatistics(group.Select(item => item.times[index] - item.times[index - 1])))))
					.ToList();
			}

			// The graph-based overload does the actual chart layout, keyed and translated by the
			// instance group.
			return CalculateSwimlaneChartValue(parameters, graph, transitionItems, pathItems, fullPathItems, instanceGroup.Key, instanceGroup.Translation, log);
		}
	}
}
