using System.Runtime.CompilerServices;

// 021 NodeAnalyzer.SuggestDimensionOptimizations runs the storage optimization analyzer in the caller's thread.
[assembly: InternalsVisibleTo("Ixbedor.Insight.Node.Analyzer")]
