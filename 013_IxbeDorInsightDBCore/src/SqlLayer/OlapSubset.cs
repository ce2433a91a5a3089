/*
 * Immutable description of a window over OLAP results: a start offset, a count, a sort direction
 * and an optional measure to order by, which is null by default.
 */
namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public sealed class OlapSubset
	{
		public OlapSubset(uint from, uint count, SqlOrderByDirection direction, OlapMeasure orderByMeasure = null)
		{
			From = from;
			Count = count;
			Direction = direction;
			OrderByMeasure = orderByMeasure;
		}

		public uint From { get; }

		public uint Count { get; }

		public SqlOrderByDirection Direction { get; }

		public OlapMeasure OrderByMeasure { get; }
	}
}
