namespace Ixbedor.Insight.Node.Analyzer
{
    internal static partial class QueryAnalyzer
    {
    }
}
