/*
 * Builds the key-to-filter pairs used to narrow process containers and dimension values, finds
 * dimensions tied to filtered processes, and estimates a plan's memory. The filter and join
 * methods return sequences of pairs or keys keyed by metadata or dimension names. GetPlanMemory
 * gets the object's metadata and descriptor, prices the descriptor with GetPlanDescriptorMemory,
 * and adds the cost of any nested descriptors from GetNestedPlanDescriptorsMemory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixbedor.Insight.Node.ModelBuilder;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Analyzer
{
	/// <summary>
	/// The query analyzer.
	/// </summary>
	internal static partial class QueryAnalyzer
	{
		#region Filters

		private static IEnumerable<KeyValuePair<string, FilterValue>> GetProcessContainerFilters(ProcessReaderParameters parameters, DimensionMetadataCollection dimensions)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (dimensions == null)
			{
				throw new ArgumentNullException(nameof(dimensions));
			}

			var filters = new List<KeyValuePair<string, FilterValue>>();

			// Read once so every cutoff below is measured from the same instant.
			var now = DateTime.Now;
			// 011 carries the instance filter as the ObjectExpression DataProcessingFacade builds from a
			// ProcessInstanceFilter; its criteria can't be read back, so none narrows the container here.
			var instanceFilter = new ProcessInstanceFilter();

			if (instanceFilter.IsFinished.HasValue)
			{
				filters.Add(
				Pair.Create(ProcessMetadata.IsFinished.Key, FilterValue.Equal(instanceFilter.IsFinished.Value))
				);
			}

			if (instanceFilter.IsViolated.HasValue)
			{
				filters.Add(
				Pair.Create(ProcessMetadata.IsViolator.Key, FilterValue.Equal(instanceFilter.IsViolated.Value))
				);
			}

			foreach (var lifetime in instanceFilter.LifeTimes)
			{
				// The cutoff is now moved back by Length units of Frequency, and LessThan on
				// Created keeps instances created before it. For example, Length 3 in days keeps
				// instances created more than three days ago.
				var dt = now.Add(lifetime.Frequency, -lifetime.Length);
				filters.Add(Pair.Create(ProcessMetadata.Created.Key, FilterValue.LessThan(dt)));
			}

			foreach (var sleepTime in instanceFilter.SleepTimes)
			{
				var dt = now.Add(sleepTime.Frequency, -sleepTime.Length);
				// Same cutoff rule, applied to Changed, so it matches instances not changed since
				// the cutoff.
				filters.Add(Pair.Create(ProcessMetadata.Changed.Key, FilterValue.LessThan(dt)));
			}

			foreach (var step in instanceFilter.HasNotReachSteps)
			{
				var dt = now.Add(step.Duration.Frequency, -step.Duration.Length);
				// A step's duration is measured against Created, like a lifetime, not against
				// Changed.
				filters.Add(Pair.Create(ProcessMetadata.Created.Key, FilterValue.LessThan(dt)));
			}

			var selectionFilter = parameters.SelectionFilter;

			// LessThan keeps only processes whose Step is below the selected step.
			if (selectionFilter.Step != null)
			{
				filters.Add(Pair.Create(ProcessMetadata.Step.Key, FilterValue.LessThan(selectionFilter.Step.Value)));
			}

			return filters;
		}

		private static IEnumerable<KeyValuePair<string, FilterValue>> GetDimensionValueFilters(IQueryParameters parameters, DimensionMetadataCollection dimensions)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (dimensions == null)
			{
				throw new ArgumentNullException(nameof(dimensions));
			}

			// MatchParameters gets one selector that reads FinalFilters, one that reads
			// DimensionValueFilters, and EmptyFiltersSequence. Filters whose dimension is unknown
			// or has no Translation are dropped. SelectMany gives one pair for each filter value
			// of each remaining key.
			var valueFiltersList =
			MatchParameters(
			parameters,
			query =>
			query.FinalFilters
			.Where(item => item.Key.IsDimension)
			.Select(
			item => new
			{
				item = item,
				dimension = dimensions.GetItemOrDefault(item.Key.DimensionId)
			}
			)
			.Where(d => (d.dimension != null) && (d.dimension.Translation != null))
			.SelectMany(d => d.item.Value, (d, filter) => Pair.Create(d.item.Key.DimensionId, filter))
			,
			query =>
			query.DimensionValueFilters
			.Select(item => new
			{
				item = item,
				dimension = dimensions.GetItemOrDefault(item.Key)
			})
			.Where(d => d.dimension != null && d.dimension.Translation != null)
			.SelectMany(d => d.item.Value, (d, filter) => Pair.Create(d.item.Key, filter))
			,
			EmptyFiltersSequence
			);

			var filtersList =
			MatchParameters(
			parameters,
			query =>
			{
				var drillDownFilter = query.DrillDownFilter;
				// A drill-down with no values adds IsNotNull on its dimension, so only rows where
				// that dimension is set qualify.
				if (drillDownFilter != null && !drillDownFilter.HasValues)
				{
					return Sequence.Single(Pair.Create(drillDownFilter.DimensionId(), FilterValue.IsNotNull));
				}
				return EmptyFiltersSequence;
			},
			null,
			EmptyFiltersSequence
			);

			// Each series whose source names a known dimension adds its ResultFilter under that
			// name. Unnamed or unknown sources add nothing.
			var resultFiltersList = parameters.Serieses
			.Where(item => item.Source.HasName)
			.Where(item => dimensions.Contains(item.Source.Name))
			.Select(item => Pair.Create(item.Source.Name, item.ResultFilter));

			// The three sequences are combined lazily, so the queries run only when the result is
			// enumerated.
			return valueFiltersList.Concat(filtersList).Concat(resultFiltersList);
		}

		#endregion

		#region Join

		private static IEnumerable<string> GetDimensionsLinkedToProcesses(
		IQueryParameters parameters,
		DimensionMetadataCollection dimensions)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			if (dimensions == null)
			{
				throw new ArgumentNullException(nameof(dimensions));
			}

			var objectParameters = parameters as ObjectQueryParameters;

			// Parameters of any other type, or with no process filter values, link no dimensions.
			if (objectParameters == null || !objectParameters.ProcessFilterValues.Any())
			{
				return Enumerable.Empty<string>();
			}

			// A dimension is kept if any of its process properties has an ObjectId among the
			// process filter values. This runs lazily, when the caller enumerates it.
			return dimensions
			.Where(
			dimension => dimension.ProcessProperties.Any(
			item => objectParameters.ProcessFilterValues.Contains(item.ObjectId)
			)
			)
			.Select(dimension => dimension.Key);
		}

		private static ulong GetPlanMemory(IDimensionItemsHolder document, ObjectPlan plan,
		IReadOnlyDictionary<Tuple<SourceId, string>, DimensionStoreInfo> dimensionsStore, ObjectStoreInfo objectStoreInfo, LogWriter log = null)
		{
			if (plan == null)
			{
				throw new ArgumentNullException(nameof(plan));
			}

			var metadata = MetadataService.GetMetadata(document, plan.ObjectId);
			var descriptor = NodeModelSizeCalculator.CreateObjectPlanDescriptor(plan, metadata, true);

			var planMemory = GetPlanDescriptorMemory(metadata, plan, descriptor, dimensionsStore, objectStoreInfo, null, log);

			var nestedMemory = GetNestedPlanDescriptorsMemory(metadata, plan, descriptor, dimensionsStore, objectStoreInfo, "ProcessSteps", log);

			// Nested costs are summed as decimal so the total cannot wrap around as a ulong would.
			// An empty nested sequence adds zero.
			return planMemory + (ulong)nestedMemory.Sum(item => (decimal)item);
		}

		private static IEnumerable<ulong> GetNestedPlanDescriptorsMemory(ObjectMetadata metadata, ObjectPlan plan,
		ObjectPlanDescriptor descriptor, IReadOnlyDictionary<Tuple<SourceId, string>, DimensionStoreInfo> dimensionsStore,
		ObjectStoreInfo objectStoreInfo, string tableName, LogWriter log = null)
		{
			if (metadata == null)
			{
				throw new ArgumentNullException(nameof(metadata));
			}

			// Only process objects have nested descriptors to price. Every other object type
			// returns an empty sequence.
			if (metadata.ObjectId.ObjectType == ObjectType.Process)
			{
				// Single throws unless the process descriptor has exactly one nested descriptor.
				var nestedDescriptor = descriptor.NestedDescriptors.Single();
				var nestdM = GetPlanDescriptorMemory(metadata, plan, nestedDescriptor, dimensionsStore, objectStoreInfo, "ProcessSteps", log); 
				return new[] { nestdM };
			}

			return Enumerable.Empty<ulong>();
		}
		#endregion
	}
}
