/*
 * Defines compile-time limits, default figures and integer filter weights for query analysis, kept
 * in one part of a partial class.
 */
namespace Ixbedor.Insight.Node.Analyzer
{
    internal static partial class QueryAnalyzer
    {

        #region Constants

        private const int MaxQueryDrillDowns = 2;
        private const int MaxIndexingDeplth = 5;
        private const double NodeMemoryIndex = 0.5;


        private const int DefaultDistinctValuesCount = 1000;
        private const int DefaultStringAverageLength = 20;

        /// <summary>
        /// Indexed filter weights rise from slow (3) through middle (5) to fast (7), while value
        /// filters weigh zero.
        /// </summary>
        private const int DrillDownWeight = 1;
        private const int NotIndexedFilterWeight = 1;
        private const int SlowIndexedFilterWeight = 3;
        private const int MiddleIndexedFilterWeight = 5;
        private const int FastIndexedFilterWeight = 7;
        private const int ValueFilterWeight = 0;

        #endregion Constants
    }
}
