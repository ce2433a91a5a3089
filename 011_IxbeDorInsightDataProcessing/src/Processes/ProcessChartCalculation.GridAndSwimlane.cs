/*
 * Turns process-reader results into chart and grid data: per-step instance counts, grid rows for
 * listed process items, and swimlane trellis charts with one chart value per trellis key. The
 * swimlane path reads only the data sources the requested statistics need, then joins them by
 * trellis key before computing each value. ToChartData unwraps a trellis result with at most one
 * unkeyed entry into a plain chart. Several queries are deferred and only run when the result is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	public static partial class ProcessChartCalculation
	{
		private static IEnumerable<ProcessStepData> GetProcessStepData<TInstanceModel, TStepModel>(
			Process process, IEnumerable<TInstanceModel> instances, IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors)
		{
			if (process == null)
				throw new ArgumentNullException(nameof(process));
			if (instances == null)
				throw new ArgumentNullException(nameof(instances));
			if (selectors == null)
				throw new ArgumentNullException(nameof(selectors));

			// Materialized once because the instances are enumerated twice, once for step counts
			// and once for sub-process counts.
			List<TInstanceModel> instanceList = instances.ToList();
			// Counts instances by their current step; steps with no current instance are absent
			// here and get the default count below.
			var instanceCountsByStep = instanceList.GroupBy(instance => selectors.GetCurrentStep(instance)).ToDictionary(item => item.Key, item => item.Count());
			ProcessGraph graph = ProcessGraph.Create(process);
			// An instance whose path crosses several sub-processes is counted once in each of them
			// through SelectMany. When the graph has no sub-processes, the path lookup is skipped
			// entirely.
			var instanceGroupsBySubProcess = graph.SubProcesses.Any()
				? instanceList
					.Select(instance => new { instance, path = selectors.GetInstancePath(instance) })
					.SelectMany(a => graph.FindSubProcesses(a.path), (a, subprocess) => new { a, subprocess })
					.GroupBy(a => a.subprocess.Key, a => a.a.instance)
					.ToDictionary(item => item.Key, item => item.Count())
					.AsReadOnly()
				: Sequence.EmptyReadOnlyDictionary<int, int>();

			// One entry per process step, ordered by step number, so steps without instances still
			// appear. The query is deferred and runs when the caller enumerates it.
			return from step in process.Steps.OrderBy(step => step.Number)
				select new ProcessStepData
					       {
						       Index = step.Number,
						       InstancesCount = instanceCountsByStep.GetValueOrDefault(step.Number),
						       SubInstancesCount = instanceGroupsBySubProcess.GetValueOrNull(step.Number)
					       };
		}

		public static ComponentData CalculateProcessGrid(ProcessReaderParameters parameters, IEnumerable<ProcessItem> items, Lazy<int?> totalCount, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			if (totalCount == null)
				throw new ArgumentNullException(nameof(totalCount));

			// Deferred query: one row per item, with the instance id as the scope cell and one
			// cell per series in series order. A property missing from the item gives a default
			// value and translation.
			IEnumerable<RowData> rows = from item in items
				select new RowData
					       {
						       ScopeCells =
							       {
								       new CellData {Id = item.InstanceId.ToString()}
							       },
						       Cells = (from series in parameters.Serieses
							       let property = series.Source.Name
							       let value = item.Properties.GetValueOrDefault(property)
							       let translation = item.Translations.GetValueOrDefault(property)
							       select new CellData {RawResult = value, RawValue = translation, Id = ValueFormatAssistant.FormatValueByDefault(value)}).ToList()
					       };

			return new ComponentData
				       {
					       DataRows = log.Execute(() => rows.ToList(), "Calculate DataRows"),
					       TimeInterval = parameters.TimeInterval.ToInterval(),
					       LastAvailableDate = parameters.TimeInterval.Right ?? Common.TypeUtils.DateTimeInterval.InfinityTo,
					       TotalAmount = totalCount.Value ?? -1
				       };
		}

		/// <summary>
		/// Accepts only an untrellised result: either no entries, which yields a fresh default
		/// value, or exactly one entry with a null key. Any other shape throws. Calculation
		/// statistics are copied onto the new chart.
		/// </summary>
		private static TData ToChartData<TData, TValue>(this TrellisChartBaseData<TValue> data)
			where TData : BaseProcessChartData<TValue>, new()
			where TValue : new()
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));
			if (data.TrellisData == null)
				throw new ArgumentException("Values == null", nameof(data));
			if (data.TrellisData.Count != 0 && data.TrellisData.Count != 1)
				throw new ArgumentException("TrellisData.Count != 0 && Values.Count != 1", nameof(data));
			if (data.TrellisData.Count == 1 && data.TrellisData[0].Key != null)
				throw new ArgumentException("TrellisData.Count == 1 && TrellisData[0].Key != null", nameof(data));

			var target = new TData
				             {
					             Value = data.TrellisData.Count == 1 ? data.TrellisData[0].Value : new TValue(),
					             LastAvailableDate = data.LastAvailableDate
				             };
			target.CalculationStatistics.CopyFrom(data.CalculationStatistics);

			return target;
		}

		public static SwimlaneChartData ToSwimlaneChartData(this TrellisSwimlaneChartData data)
		{
			return ToChartData<SwimlaneChartData, SwimlaneChartValue>(data);
		}

		public static ProcessChartData ToProcessChartData(this TrellisProcessChartData data)
		{
			return ToChartData<ProcessChartData, ProcessChartValue>(data);
		}

		private static InstanceGroup<TInstanceModel, TStepModel> CreateInstanceGroup<TInstanceModel, TStepModel>(
			object key, object translation, IReadOnlyCollection<IGrouping<TInstanceModel, TStepModel>> instances)
		{
			return new InstanceGroup<TInstanceModel, TStepModel>(key, translation, instances);
		}

		public static TrellisSwimlaneChartData CalculateSwimlane(ProcessReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			// The original parameters are kept for calculation, while the adjusted copy from
			// FixParameters is used only for reading.
			var process = project.Processes[parameters.ObjectId];
			// Requesting any swimlane or transition time statistic switches to reading only those
			// sources.
			bool queryTransitionsOnly = parameters.SwimlaneTimeStatistics.Any() || parameters.TransitionTimeStatistics.Any();
			ProcessReaderParameters readerParameters = FixParameters(parameters);
			var reader = new ProcessReader(project, log);
			// Full paths are read when paths are collapsed or no time statistics are requested.
			// Together with the two lines below, at least one source is always read here.
			var fullPathItems = parameters.CollapsePaths || !queryTransitionsOnly ? reader.GetFullPaths(readerParameters) : null;
			var pathItems = parameters.SwimlaneTimeStatistics.Any() ? reader.GetSwimlanePaths(readerParameters) : null;
			var transitionItems = parameters.TransitionTimeStatistics.Any() ? reader.GetSwimlaneTransitions(readerParameters) : null;

			return CalculateSwimlane(parameters, process, transitionItems, pathItems, fullPathItems, log);
		}

		private static TrellisSwimlaneChartData CalculateSwimlane(
			ProcessReaderParameters parameters,
			Process process,
			IEnumerable<TrellisItem<SwimlaneTransitionItem>> transitionItems,
			IEnumerable<TrellisItem<SwimlaneItem>> pathItems,
			IEnumerable<TrellisItem<ProcessPathGroupingItem>> fullPathItems,
			LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (process == null)
				throw new ArgumentNullException(nameof(process));

			// Each source is turned into a collection because it is enumerated twice, once for
			// keys and once for the lookup.
			var safeTransitionItems = transitionItems?.AsCollection();
			var safePathItems = pathItems?.AsCollection();
			var safeFullPathItems = fullPathItems?.AsCollection();
			// Trellis keys and their order come from the first non-null source, tried in this
			// order: transitions, then swimlane paths, then full paths.
			IEnumerable<Tuple<object, object>> keyItems =
				safeTransitionItems?.Select(item => Tuple.Create<object, object>(item.Key, item.Translation)) ??
				safePathItems?.Select(item => Tuple.Create<object, object>(item.Key, item.Translation)) ??
				safeFullPathItems?.Select(item => Tuple.Create<object, object>(item.Key, item.Translation));

			// A lookup returns an empty sequence for a missing key, so FirstOrDefault yields null
			// and a null item list is passed on. Only the first item per key is used.
			var transitionLookup = safeTransitionItems?.ToLookup(item => item.Key);
			var pathLookup = safePathItems?.ToLookup(item => item.Key);
			var fullPathLookup = safeFullPathItems?.ToLookup(item => item.Key);
			ProcessGraph graph = ProcessGraph.Create(process);
			var charts = from key in keyItems
					   let transition = transitionLookup?[key.Item1].FirstOrDefault()
					   let path = pathLookup?[key.Item1].FirstOrDefault()
					   let fullPath = fullPathLookup?[key.Item1].FirstOrDefault()
					   select CalculateSwimlaneChartValue(parameters,
						                           graph,
						                           transition?.Items,
						                           path?.Items,
						                           fullPath?.Items,
						                           key.Item1,
						                           key.Item2,
						                           log);

			// The chart query runs here, with one chart value per key.
			return new TrellisSwimlaneChartData
				       {
					       TrellisData = charts.ToList(),
					       LastAvailableDate = parameters.TimeInterval.Right ?? Common.TypeUtils.DateTimeInterval.InfinityTo
				       };
		}
	}
}
