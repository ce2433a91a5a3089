/*
 * Builds plan-finder parameters for a process reader from its request parameters. The factory
 * derives the object source, the dimension drill-downs and the combined dimension and user
 * filters, then hands them to the base class. The overrides accept any plan, count any two
 * instances of this type as equal and give each the same hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node
{
	internal class ProcessReaderPlanFinderParameters : PlanFinderParameters
	{
		private ProcessReaderPlanFinderParameters(
			ObjectSource objectSource, DateTimeRange timeInterval,
			IEnumerable<string> drillDowns,
			IEnumerable<string> dimensions,
			IEnumerable<KeyValuePair<string, IEnumerable<FilterValue>>> allFilters)
			: base(objectSource, timeInterval, drillDowns, dimensions, allFilters)
		{
		}

		public static ProcessReaderPlanFinderParameters Create(MetadataService metadataService,
			ProcessReaderParameters parameters)
		{
			if (metadataService == null)
			{
				throw new ArgumentNullException("metadataService");
			}
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			var objectSource = new ObjectSource(parameters.SourceId, parameters.ObjectId);
			// Only drill-down keys that are dimensions survive: keys A (a dimension) and B (not
			// one) yield just A's DimensionId. The list is materialized because it is used twice.
			var drillDowns = parameters.DrillDowns.Where(drillDown => drillDown.Key.IsDimension)
				.Select(drillDown => drillDown.Key.DimensionId)
				.ToList();
			// Materialized so the filter list is not built again when it is read below for both
			// filters and dimensions.
			var userFilters = PlanFinderHelper.GetUserFilters(metadataService.GetMetadata(objectSource.SourceId, objectSource.ObjectId),
					parameters.UserFilters)
					.ToList();
			var allFilters = PlanFinderHelper.GetDimensionFilters(parameters.DimensionIdFilters, parameters.Serieses).Concat(userFilters);
			// Dimensions are the drill-downs followed by every user-filter key.
			var dimensions = drillDowns.Concat(userFilters.Select(item => item.Key));
			return new ProcessReaderPlanFinderParameters(objectSource, parameters.TimeInterval, drillDowns, dimensions,
				allFilters);
		}

		/// <summary>
		/// Accepts any plan without checking it.
		/// </summary>
		protected override bool IsPlanAppropriateCore(PlanFinderPlan plan, LogBuilder log)
		{
			return true;
		}

		/// <summary>
		/// Any other instance of this type counts as equal.
		/// </summary>
		protected override bool EqualsCore(PlanFinderParameters other)
		{
			return other is ProcessReaderPlanFinderParameters;
		}

		/// <summary>
		/// A constant hash keeps equal instances hashing alike.
		/// </summary>
		protected override int GetHashCodeCore()
		{
			return 0;
		}
	}
}
