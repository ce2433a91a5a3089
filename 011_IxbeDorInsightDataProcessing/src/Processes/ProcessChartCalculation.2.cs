using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataAccess.Bases;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.AuthenticationTables;
using IxbeDor.Insight.DataDefs.Charts;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Components.Search;
using IxbeDor.Insight.DataDefs.DataBase;
using IxbeDor.Insight.DataDefs.Dimensions;
using IxbeDor.Insight.DataDefs.DimensionTables;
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

			//calculate process paths
			var pathComparer = parameters.CollapsePaths.GetPathEqualityComparer();
			// paths is a deferred query. ProcessPaths and StepsData each enumerate it, so the
			// grouping and all resolvers run once for each.
			var instancesList = instanceGroup.Instances;
			// Instances are ordered by guid before grouping so that each path group lists its
			// instances in a repeatable order, since GroupBy keeps first-seen order.
			var paths = instancesList
				.OrderBy(ie => selectors.GetGuid(ie.Key))
				.GroupBy(ie =>
				{
					// Steps are ordered by time. OrderBy is stable, so steps with equal timestamps
					// keep their source order and still give the same path.
					var stepsList = ie.OrderBy(it => selectors.GetStepDateTime(it.Key));
					var intStepsList = stepsList.Select(it => selectors.GetStepId(it.Key)).ToList();
					// The step id list is the grouping key. Whether two lists count as one path is
					// decided by the comparer chosen through CollapsePaths, not by plain list
					// equality.
					return (IReadOnlyList<int>)intStepsList;
				}, pathComparer) //all steps of every instance are ordered by dateTime and grouped by path
				.Select(pathItems => new { path = pathItems, pathItems = (pathItems as IReadOnlyCollection<IGrouping<TInstanceModel, TStepModel>>) ?? pathItems.ToList() })
				.Select(pathGroup =>
				{
					//calculate sum of transition time in lanes
					var laneTimes = parameters.LaneTimeResolvers.Select(laneTimeResolver => laneTimeResolver.Accumulate(pathGroup.pathItems)).ToList();

					return new
					{
						pathGroup,
						laneTimes,
						timeStatictics = TimeStatictics.Calculate(laneTimes)
					};
				})
				.Select(a =>
				{
					//create path steps data: step info, time and probability by transitions
					var transitions = graph.Build(a.pathGroup.path).ToArray();
					// The probability and time resolvers are built per path from that path's own
					// transitions, so their values are not shared across paths.
					var probabilityResolver = parameters.ProbabilityResolver(transitions);
					var timeResolvers = parameters.TimeResolvers(transitions);
					var pathSteps = graph.BuildWithSteps(a.pathGroup.path, probabilityResolver, timeResolvers).Cast<ProcessStepData>().ToList();

					return new
					{
						a.pathGroup,
						a.laneTimes,
						a.timeStatictics,
						pathData = new ProcessPath(a.pathGroup.path, selectors.GetProcessStep, pathSteps)
					};
				})
				.OrderByDescending(a => a.pathGroup.pathItems.Count)
				.ThenBy(a => a.pathData.Path.ToSequenceString()) //sort paths by path identifiers in case of equals, to provide consistant result even id compare paths with different number of steps
				.Select(a => a.pathData);

			//prepare result
			var TrellisChartValue = new TrellisChartValue<SwimlaneChartValue>()
			{
				Key = instanceGroup.Key,
				Text = ValueFormatAssistant.FormatValueByDefault(instanceGroup.Translation),
				Value = new SwimlaneChartValue
				{
					ProcessPaths = LogExtensions.Execute(log, () => paths.ToList(), "Calculate ProcessPaths", null),
					StepsData = LogExtensions.Execute(log, () => paths.GetStepsData(parameters, graph, selectors), "Calculate StepsData", null)
				}
			};

			// The total is summed from the materialized ProcessPaths list. An empty instance group
			// gives no paths and a count of 0.
			TrellisChartValue.Value.InstancesCount = TrellisChartValue.Value.ProcessPaths.Sum(item => item.InstancesCount);
			return TrellisChartValue;
		}
	}
}
