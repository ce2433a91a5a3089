/*
 * A read-only view of the inputs a query carries: source and object ids, locale, drill-downs,
 * series, time range, filters and paging.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IQueryParameters
	{
		SourceId SourceId { get; }
		ObjectId? ObjectId { get; }
		string ComponentName { get; }
		string Locale { get; }
		QueryDrillDownCollection DrillDowns { get; }
		string TimeDimensionId { get; }
		ItemCollection<QuerySeries> AllSerieses { get; }
		/// <summary>
		/// Serieses is a read-only list typed apart from the AllSerieses collection.
		/// </summary>
		IReadOnlyList<QuerySeries> Serieses { get; }
		DateTimeRange TimeInterval { get; }
		MetricIntervalOptions MetricIntervalOptions { get; }
		ItemMultiDictionary<string, FilterValue> DimensionIdFilters { get; }
		UserFilterValues UserFilters { get; }
		PagingOptions Paging { get; }
		/// <summary>
		/// The optional Project defaults to null when formatting the parameters for logs.
		/// </summary>
		string ToLogString(Project project = null);
	}
}
