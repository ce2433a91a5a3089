/*
 * A SELECT-based query source that exposes two QueryColumns sets, SourceColumns and Columns.
 */
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal interface IMetricQuerySource : IQuerySource<SqlSelect>
	{
		QueryColumns SourceColumns { get; }
		QueryColumns Columns { get; }
	}
}
