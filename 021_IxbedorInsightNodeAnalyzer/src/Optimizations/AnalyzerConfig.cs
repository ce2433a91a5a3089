/*
 * Holds the query timeout chosen when the config is built; only this class can change it
 * afterwards.
 */
namespace Ixbedor.Insight.Node.Analyzer.Optimizations
{
    using System;

    public sealed class AnalyzerConfig
    {
        public AnalyzerConfig(TimeSpan queryTimeout)
        {
            this.QueryTimeout = queryTimeout;
        }

        public TimeSpan QueryTimeout { get; private set; }
    }
}
