namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
	using System;

	/// <summary>
	/// The configuration for <see cref="StorageOptimizationAnalyzer"/>.
	/// </summary>
	public sealed class AnalyzerConfig
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AnalyzerConfig"/> class.
		/// </summary>
		/// <param name="queryTimeout">Query timeout.</param>
		public AnalyzerConfig(TimeSpan queryTimeout)
		{
			// The timeout is stored as given; nothing here rejects a zero or negative span.
			QueryTimeout = queryTimeout;
		}

		/// <summary>
		/// Gets query timeout.
		/// </summary>
		/// <value>Query timeout.</value>
		public TimeSpan QueryTimeout { get; }
	}
}
