/*
 * Helpers for choosing an object plan. Two methods gather per-dimension filters from explicit
 * filters, query series or user filter settings. Two others check a plan against the requested
 * dimensions and filters, and log the reason for any rejection. The gathering methods return
 * deferred LINQ sequences, so their inputs are read only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
	internal static class PlanFinderHelper
	{
		public static IEnumerable<KeyValuePair<string, IEnumerable<FilterValue>>> GetDimensionFilters(
			ItemMultiDictionary<string, FilterValue> dimensionIdFilters, IEnumerable<QuerySeries> serieses)
		{
			if (dimensionIdFilters == null) throw new ArgumentNullException(nameof(dimensionIdFilters));
			if (serieses == null) throw new ArgumentNullException(nameof(serieses));

			// Keeps only series filters whose key is a dimension and re-keys them by dimension id;
			// which series a filter came from is dropped.
			IEnumerable<KeyValuePair<string, ItemCollection<FilterValue>>> seriesPairs = serieses
				.SelectMany(series => series.Filters, (series, pair) => new { series, pair })
				.Where(a => a.pair.Key.IsDimension)
				.Select(a => Pair.Create(a.pair.Key.DimensionId, a.pair.Value));
			// Explicit and series filters for the same id are merged into one group without
			// removing duplicates. For example, d1→[f1] plus a series d1→[f2] gives d1→[f1, f2].
			return dimensionIdFilters
				.Concat(seriesPairs)
				.GroupBy(filter => filter.Key)
				.Select(group => Pair.Create(group.Key, @group.SelectMany(item => item.Value)));
		}

		public static IEnumerable<KeyValuePair<string, IEnumerable<FilterValue>>> GetUserFilters(
			ObjectMetadata metadata, UserFilterValues userFilters)
		{
			if (metadata == null)
			{
				throw new ArgumentNullException(nameof(metadata));
			}
			if (userFilters == null)
			{
				throw new ArgumentNullException(nameof(userFilters));
			}
			Dictionary<string, ItemHashSet<string>> names = userFilters.ToDictionary(item => item.Key.Name, item => item.Value);
			Dictionary<Guid, ItemHashSet<string>> ids = userFilters.ToDictionary(item => item.Key.Id, item => item.Value);
			return metadata.Dimensions
				.Where(dimension => (dimension.Filter != null))
				.Select(dimension => new { dimension, filters = (ids.GetValueOrDefault(dimension.Filter.Id) ?? names.GetValueOrDefault(dimension.Filter.Name)) })
				.Where(a => a.filters != null)
				.Select(a => Pair.Create<string, IEnumerable<FilterValue>>(a.dimension.Key, Sequence.Single(FilterValue.In(a.filters))));
		}

		public static bool IsAppropriateByDimensions(ObjectPlan objectPlan, IEnumerable<string> dimensions, LogBuilder log)
		{
			if (objectPlan == null)
			{
				throw new ArgumentNullException("objectPlan");
			}
			if (log == null)
			{
				throw new ArgumentNullException("log");
			}
			// The plan is rejected if any requested dimension is missing, and every missing one is
			// listed in the log.
			List<string> nonExistentDimensions = dimensions
				.Where(dimension => !objectPlan.Dimensions.Contains(dimension))
				.ToList();
			if (nonExistentDimensions.Any())
			{
				log.AppendFormat("Following requested dimensions are not in the object plan: {0}.", string.Join(", ", nonExistentDimensions));
				return false;
			}
			return true;
		}

		public static bool IsAppropriateByFilters(ObjectPlan objectPlan, ReadOnlyDictionary<string, ReadOnlyHashSet<FilterValue>> filters, LogBuilder log)
		{
			if (objectPlan == null)
			{
				throw new ArgumentNullException("objectPlan");
			}
			if (log == null)
			{
				throw new ArgumentNullException("log");
			}
			Func<IEnumerable<FilterValue>, EFilterType, IList<object>> getValues = (item, type) => item.Where(filter => filter.FilterType == type).SelectMany(filter => filter.Values).ToList();
			// Only plan dimensions that carry values are checked; query filters on other
			// dimensions do not affect the result.
			foreach (var plan in objectPlan.Dimensions.Where(x => x.Values.Any()))
			{
				ReadOnlyHashSet<FilterValue> queryFilter = filters.GetValueOrDefault(plan.Key);
				if (queryFilter == null || !queryFilter.Any())
				{
					log.AppendFormat("Plan dimension \"{0}\" has filter and the query has none. Can not calculate.", plan.Key);
					return false;
				}
				IList<object> queryIncludeValues = getValues(queryFilter, EFilterType.WhereIn);
				IList<object> queryExcludeValues = getValues(queryFilter, EFilterType.WhereNotIn);
				// Mixed include and exclude values are reduced to includes alone. For example, In
				// {A,B,C} with NotIn {B} becomes In {A,C}. In {B} with NotIn {B} leaves both
				// empty, which later passes as an include.
				if (queryIncludeValues.Any() && queryExcludeValues.Any())
				{
					queryIncludeValues = queryIncludeValues.Except(queryExcludeValues).ToList();
					queryExcludeValues = new object[0];
				}
				bool queryHasExclude = queryExcludeValues.Any();
				if (!plan.ExcludeValues && queryHasExclude)
				{
					log.AppendFormat("Plan dimension \"{0}\" has \"Include\" filter and the query has \"Exclude\" filter. Can not calculate.", plan.Key);
					return false;
				}
				// An excluding plan can serve an including query only when none of the query's
				// values are excluded by the plan.
				if (plan.ExcludeValues && !queryHasExclude)
				{
					if (!plan.Values.Intersect(queryIncludeValues).Any())
					{
						continue;
					}
					log.AppendFormat("Plan dimension \"{0}\" has \"Exclude\" filter and the query has \"Include\" filter and they intersect. Can not calculate.", plan.Key);
					return false;
				}
				var planValues = plan.Values.ToHashSet();
				// Here both sides exclude, so the query must exclude at least everything the plan
				// excludes.
				if (queryHasExclude && planValues.IsSubsetOf(queryExcludeValues))
				{
					continue;
				}
				// Here both sides include, so every query value must be among the plan's values.
				if (!queryHasExclude && planValues.IsSupersetOf(queryIncludeValues))
				{
					continue;
				}
				log.AppendFormat("Plan dimension \"{0}\" has filter and the query has filter that do not match each other. Can not calculate.", plan.Key);
				return false;
			}
			return true;
		}
	}
}
