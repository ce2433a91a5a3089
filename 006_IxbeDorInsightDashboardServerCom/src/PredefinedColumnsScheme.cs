using System;
using IxbeDor.Insight.DataDefs.DataLoad;

namespace IxbeDor.Insight.DashboardServer.Common
{
	/// <summary>
	/// The fixed columns a data table of a columns scheme carries beside its own items.
	/// </summary>
	public sealed class PredefinedColumnsScheme
	{
		private static readonly PredefinedColumnsScheme RecordScheme = new PredefinedColumnsScheme("__BatchId");

		private static readonly PredefinedColumnsScheme MetricScheme = new PredefinedColumnsScheme("__BatchId");

		private PredefinedColumnsScheme(string batchIdColumnName)
		{
			BatchIdColumnName = batchIdColumnName;
		}

		/// <summary>
		/// Column holding the id of the load batch that wrote the row; empty when the scheme has none.
		/// </summary>
		public string BatchIdColumnName { get; }

		public static PredefinedColumnsScheme GetScheme(EColumnsScheme scheme)
		{
			switch (scheme)
			{
				case EColumnsScheme.Record:
					return RecordScheme;
				case EColumnsScheme.Metric:
					return MetricScheme;
				default:
					throw new ArgumentOutOfRangeException(nameof(scheme), scheme, null);
			}
		}
	}
}
