/*
 * Builds the set of filters for one process calculation and holds it for the code that runs the
 * calculation. Create turns reader parameters into several pieces: a container filter, a container
 * time interval, lists of instance and step filters with no-op filters removed, the excluded step
 * ids, and one filter per process-filter drill-down. These pieces go to the private constructor,
 * which stores them. Callers then test instances and steps against the stored filters through the
 * Has and IsSatisfy members. Selecting a single instance id skips all of this and yields a context
 * with only an instance-id container filter and an infinite interval.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node.Services.Processes
{
	/// <summary>
	/// Instances come only from Create, because the constructor is private.
	/// </summary>
	internal sealed class ProcessCalculationContext<TInstanceModel, TStepModel>
	{
		private ProcessCalculationContext([NotNull] RowContainerFilters<TInstanceModel> rowContainerFilters,
										  DateTimeRange containerInterval,
										  [NotNull] IEnumerable<ProcessFilter<TInstanceModel>> processInstanceFilters,
										  [NotNull] IEnumerable<ProcessFilter<TStepModel>> processStepFilters,
										  [NotNull] ReadOnlyHashSet<int> excludeSteps,
										  [NotNull] IEnumerable<KeyValuePair<DrillDownKey, ProcessFilter<TInstanceModel>>> drillDownProcessInstanceFilters,
										  DateTime currentTime,
										  string timeDimensionKey,
										  [NotNull] ProcessAccessor<TInstanceModel, TStepModel> dataAccessor,
										  [NotNull] ProcessGraph graph)
		{
			if (rowContainerFilters == null)
				throw new ArgumentNullException("rowContainerFilters");
			if (excludeSteps == null)
				throw new ArgumentNullException("excludeSteps");
			if (drillDownProcessInstanceFilters == null)
				throw new ArgumentNullException("drillDownProcessInstanceFilters");
			if (dataAccessor == null)
				throw new ArgumentNullException("dataAccessor");
			if (graph == null)
				throw new ArgumentNullException("graph");

			// The filter collections and the instance filters are not checked for null here, so a
			// null argument fails when it is enumerated on the next lines.
			RowContainerFilters = rowContainerFilters;
			ContainerInterval = containerInterval;
			ProcessInstanceFilters = processInstanceFilters.ToReadOnlyList();
			ProcessStepFilters = processStepFilters.ToReadOnlyList();
			ExcludeSteps = excludeSteps;
			DrillDownProcessInstanceFilters = drillDownProcessInstanceFilters.ToDictionary().AsReadOnly();
			CurrentTime = currentTime;
			CustomTimeDimensionKey = timeDimensionKey;
			DataAccessor = dataAccessor;
			Graph = graph;
		}

		public RowContainerFilters<TInstanceModel> RowContainerFilters { get; }
		public DateTimeRange ContainerInterval { get; }
		public IReadOnlyCollection<ProcessFilter<TInstanceModel>> ProcessInstanceFilters { get; }
		public IReadOnlyCollection<ProcessFilter<TStepModel>> ProcessStepFilters { get; }
		public ReadOnlyHashSet<int> ExcludeSteps { get; }
		/// <summary>
		/// This is private, so it is read only through IsStisfyDrillDownProcessInstanceFilters.
		/// </summary>
		private ReadOnlyDictionary<DrillDownKey, ProcessFilter<TInstanceModel>> DrillDownProcessInstanceFilters { get; }

		public DateTime CurrentTime { get; }
		public string CustomTimeDimensionKey { get; }
		public ProcessAccessor<TInstanceModel, TStepModel> DataAccessor { get; }
		public ProcessGraph Graph { get; set; }

		/// <summary>
		/// The hasSteps flag goes only to the exclude-instance-by-steps filter. A non-null
		/// timeDimensionKey makes the context use the requested time interval and full-interval
		/// filters instead of intervals derived from the filters.
		/// </summary>
		public static ProcessCalculationContext<TInstanceModel, TStepModel> Create([NotNull] ProcessReaderParameters parameters,
																					[NotNull] Project project,
																					[NotNull] Process process,
																					[NotNull] ProcessAccessor<TInstanceModel, TStepModel> dataAccessor,
																					bool hasSteps,
																					string timeDimensionKey = null)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (process == null)
				throw new ArgumentNullException("process");
			if (dataAccessor == null)
				throw new ArgumentNullException("dataAccessor");

			// A custom time dimension uses parameters.TimeInterval directly, so it only works with
			// Default interval matching.
			if ((timeDimensionKey != null) && (parameters.IntervalMatching != EIntervalMatching.Default))
				throw new ArgumentException("Only Default interval matching allowed with custom time dimension", "parameters");

			// The time is read once, so the container filters and the context's CurrentTime agree
			// on the same local "now".
			var currentTime = DateTime.Now;

			// The graph is built before the branch because both branches store it.
			ProcessGraph graph = ProcessGraph.Create(process);

			var filterBuilder = new ProcessFilterBuilder<TInstanceModel, TStepModel>(parameters, project, dataAccessor);

			if (parameters.SelectionFilter.InstanceId.HasValue)
			{
				// For a single selected instance, every other filter is empty and the interval is
				// unbounded, and any timeDimensionKey given is dropped and stored as null.
				return new ProcessCalculationContext<TInstanceModel, TStepModel>(filterBuilder.GetContainerInstanceIdFilter(parameters.SelectionFilter.InstanceId.Value),
																				DateTimeRange.Infinity,
																				Enumerable.Empty<ProcessFilter<TInstanceModel>>(),
																				Enumerable.Empty<ProcessFilter<TStepModel>>(),
																				Sequence.EmptyReadOnlyHashSet<int>(),
																				Enumerable.Empty<KeyValuePair<DrillDownKey, ProcessFilter<TInstanceModel>>>(),
																				currentTime,
																				null,
																				dataAccessor,
																				graph);
			}

			DimensionMetadataCollection dimensions = process.Dimensions();
			// Only expanded filter parameters for the same object as the request are kept;
			// parameters for other objects do not take part.
			List<ProcessReaderParameters> params_processFilters = parameters.ExpandProcessFilters(false).Where(item => item.ObjectId == parameters.ObjectId).ToList();
			// Only the first series is used. With no series, processValueFilters is null and
			// value-filter metadata comes from the instance accessor instead of the series source.
			QuerySeries series = parameters.Serieses.FirstOrDefault();

			ItemMultiDictionary<DrillDownKey, FilterValue> processValueFilters = series?.Filters;

			var filterValuesMetadata = (series != null) ? MetadataService.GetMetadata(project, series.Source.ObjectId) : dataAccessor.Instances.Metadata.Metadata;
			IEnumerable<RowContainerProcessFilter<TInstanceModel>> valueContainerFilters = parameters.ProcessFilterValues.ToContainerProcessValueFilters(dataAccessor.Instances,
																																						filterValuesMetadata,
																																						parameters.ProcessFilters.FirstOrDefault(item => item.ObjectId == parameters.ObjectId),
																																						parameters.CustomIdFilters,
																																						parameters.CustomValueFilters,
																																						processValueFilters);

			// This one instance filter is reused by the container filters, the interval, the
			// extended-interval filters and the translation filter, and its ComplexFilter becomes
			// the first instance filter.
			ProcessFilterBuilder<TInstanceModel, TStepModel>.InternalInstanceFilter instanceFilter = filterBuilder.GetInstanceFilter(params_processFilters);
			RowContainerFilters<TInstanceModel> containerFilter = filterBuilder.GetContainerFilters(params_processFilters,
																									valueContainerFilters,
																									instanceFilter,
																									dimensions,
																									dataAccessor.Translations,
																									currentTime);

			DateTimeRange containerInterval = timeDimensionKey != null
													? parameters.TimeInterval
													: filterBuilder.GetContainerCreatedInterval(params_processFilters, instanceFilter);

			// With a custom time dimension, the first element of params_processFilters is skipped
			// and the rest get full-interval filters. Otherwise every element gets
			// extended-interval filters, together with instanceFilter.
			IEnumerable<ProcessFilter<TInstanceModel>> instanceFilters = timeDimensionKey != null
																			? filterBuilder.GetFullIntervalFilters(params_processFilters.Skip(1))
																			: filterBuilder.GetExtendedIntervalFilters(params_processFilters, instanceFilter);

			// Excluded step ids from all kept parameter sets are merged, and the hash set
			// collapses duplicates. The same set drives both the instance-level filter below and
			// the step-level filter on the step filter list.
			var excludeSteps = params_processFilters.SelectMany(param => param.ExcludeStepsFilter).ToHashSet().AsReadOnly();
			IEnumerable<ProcessFilter<TInstanceModel>> instanceStepFilters = filterBuilder.GetExcludeInstanceByStepsFilters(excludeSteps, hasSteps);
			IEnumerable<ProcessFilter<TInstanceModel>> patternFilters = filterBuilder.GetStepPatternFilters(params_processFilters);
			IEnumerable<ProcessFilter<TInstanceModel>> pathSelectionFilters = filterBuilder.GetPathSelectionFilters(params_processFilters);
			IEnumerable<ProcessFilter<TInstanceModel>> transitionFilters = filterBuilder.GetTransitionFilters(params_processFilters, graph);
			ProcessFilter<TInstanceModel> translationFilter = filterBuilder.GetTranslationFilter(instanceFilter, params_processFilters, dimensions);

			var allInstanceFilters = new List<ProcessFilter<TInstanceModel>> { instanceFilter.ComplexFilter };
			allInstanceFilters.Add(instanceFilters);
			allInstanceFilters.Add(instanceStepFilters);
			allInstanceFilters.Add(patternFilters);
			allInstanceFilters.Add(pathSelectionFilters);
			allInstanceFilters.Add(transitionFilters);
			allInstanceFilters.Add(translationFilter);

			// Empty filters are dropped so that HasInstanceFilters and HasStepFilters are true
			// only when a filter can reject something.
			IEnumerable<ProcessFilter<TInstanceModel>> instanceFiltersNotEmpty = allInstanceFilters.Where(filter => !filter.IsEmptyFilter);
			IEnumerable<ProcessFilter<TStepModel>> stepFiltersNotEmpty =
				new List<ProcessFilter<TStepModel>> { filterBuilder.GetExcludeStepsFilter(excludeSteps) }.Where(filter => !filter.IsEmptyFilter);

			// A drill-down gets a filter only when its key is of kind ProcessFilterDefinition and
			// the referenced definition exists with a non-null expression. Every other drill-down
			// is left out of the dictionary.
			IEnumerable<KeyValuePair<DrillDownKey, ProcessFilter<TInstanceModel>>> drillDownProcessInstanceFilters =
				parameters.DrillDowns.Where(drillDown => drillDown.Key.Kind == DrillDownKind.ProcessFilterDefinition)
										.Select(drillDown => new { drillDown, expression = parameters.ProcessFilterDefinitions.GetItemOrDefault(drillDown.Key.ProcessFilterDefinitionId)?.Expression })
										.Where(b => b.expression != null)
										.Select(b => new { b, instanceFilter = filterBuilder.GetExpressionFilter(b.expression) })
										.Select(b => Pair.Create(b.b.drillDown.Key, b.instanceFilter));

			return new ProcessCalculationContext<TInstanceModel, TStepModel>(containerFilter,
																			containerInterval,
																			instanceFiltersNotEmpty,
																			stepFiltersNotEmpty,
																			excludeSteps,
																			drillDownProcessInstanceFilters,
																			currentTime,
																			timeDimensionKey,
																			dataAccessor,
																			graph);
		}


		/// <summary>
		/// Follows the chain of nested ProcessFilters that share the current item's ObjectId,
		/// starting from parameters itself; the starting item is not added to the result. For
		/// example, A→B→C with C having no match yields [B, C]. The loop stops once the comparer
		/// has already seen an item, but that repeated item was appended on the step before.
		/// </summary>
		private static IReadOnlyCollection<ProcessReaderParameters> GetProcessFilterParameters([NotNull] ProcessReaderParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			var result = new List<ProcessReaderParameters>();
			var set = new HashSet<ProcessReaderParameters>(ProcessReaderParameters.EqualityComparer);
			ProcessReaderParameters queue = parameters;
			while ((queue != null) && set.Add(queue))
			{
				// The lambda runs before the assignment finishes, so it matches against the
				// ObjectId of the item being expanded, not the next one.
				queue = queue.ProcessFilters.FirstOrDefault(item => item.ObjectId == queue.ObjectId);
				if (queue != null)
					result.Add(queue);
			}

			return result.AsReadOnly();
		}


		/// <summary>
		/// Lets callers skip testing each instance when no filters remain.
		/// </summary>
		public bool HasInstanceFilters
		{
			get { return ProcessInstanceFilters.Any(); }
		}

		public bool IsSatisfyInstanceFilters(TInstanceModel instance)
		{
			// With no filters, All returns true, so every instance passes.
			return ProcessInstanceFilters.All(item => item.IsStatisy(instance));
		}


		public bool HasStepFilters
		{
			get { return ProcessStepFilters.Any(); }
		}

		public bool IsSatisfyStepFilters(TStepModel step)
		{
			return ProcessStepFilters.All(item => item.IsStatisy(step));
		}

		public bool IsStisfyDrillDownProcessInstanceFilters(DrillDownKey key, TInstanceModel instance)
		{
			// A key that Create left out of the dictionary makes the indexer throw
			// KeyNotFoundException, so callers may pass only keys of process-filter drill-downs
			// that have an expression.
			return DrillDownProcessInstanceFilters[key].IsStatisy(instance);
		}
	}
}
