/*
 * Turns analyzer queries into the set that will actually run. Object queries are checked against
 * their project and then expanded into per-object queries. Every expansion shares one cached
 * resolver; other queries pass through unchanged. Also holds a helper that branches on the two
 * parameter kinds, and one that collects requested dimension names.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.Node.Analyzer
{
	using System.Linq;

	using IxbeDor.Insight.DataProcessing;
	using IxbeDor.Insight.DataProcessing.Processes;

	// ReSharper disable once InconsistentNaming
	internal static partial class QueryAnalyzer
	{
		private static IEnumerable<IQueryParameters> ExpandQueries(
			IProjectResolver projectResolver,
			IEnumerable<IQueryParameters> queries)
		{
			// This check runs at call time, since the method returns a deferred LINQ chain rather
			// than being an iterator.
			if (queries == null)
				throw new ArgumentNullException(nameof(queries));

			// One cached resolver is shared by every ExpandNodeCalculation built while the
			// sequence is enumerated.
			var calculatedCache = projectResolver.AsCached();
			return queries
				.Where(query =>
				{
					var objectQuery = query as ObjectQueryParameters;
					if (objectQuery == null)
						return query != null;

					var project = projectResolver.GetProject(query.SourceId);
					// An object query survives only if its project resolves, the filter returns an
					// empty reason, and it is not a metric group.
					return project != null
						&& string.IsNullOrEmpty(NodeQueryFilter.Satisfy(project, objectQuery))
						&& query.ObjectId?.ObjectType != ObjectType.MetricGroup;
				})
				.SelectMany(query =>
				{
					var objectQuery = query as ObjectQueryParameters;
					if (objectQuery == null)
						return Sequence.Single(query);

					var calculation = new ExpandNodeCalculation(calculatedCache);
					calculation.CreateTask(objectQuery);
					// Expanded items are filtered again, dropping those without an object id or of
					// metric-group type.
					return calculation.Parameters
						.Where(item => item.ObjectId != null && item.ObjectId.Value.ObjectType != ObjectType.MetricGroup);
				});
		}

		private static T MatchParameters<T>(
			IQueryParameters parameters,
			Func<ObjectQueryParameters, T> objectSelector = null,
			Func<ProcessReaderParameters, T> processSelector = null,
			T @default = default(T))
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			// A recognised kind with no selector yields @default; any other kind throws.
			var objectQueryParameters = parameters as ObjectQueryParameters;
			if (objectQueryParameters != null)
				return objectSelector == null
					? @default
					: objectSelector(objectQueryParameters);

			var processReaderParameters = parameters as ProcessReaderParameters;
			if (processReaderParameters != null)
				return processSelector == null
					? @default
					: processSelector(processReaderParameters);

			throw new InvalidOperationException($"Unsupported parameters: {parameters.GetType()}");
		}

		private static IEnumerable<string> GetRequestedDimensions(IQueryParameters parameters, DimensionMetadataCollection dimensions)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (dimensions == null)
				throw new ArgumentNullException(nameof(dimensions));

			// Drill-down dimension ids come first, then series names; duplicates are kept.
			return parameters.DrillDowns
							 .Where(item => item.Key.IsDimension && dimensions.Contains(item.Key.DimensionId))
							 .Select(item => item.Key.DimensionId)
						.Concat(parameters.Serieses.Where(item => item.Source.HasName && dimensions.Contains(item.Source.Name))
										  .Select(item => item.Source.Name));
		}
	}
}
