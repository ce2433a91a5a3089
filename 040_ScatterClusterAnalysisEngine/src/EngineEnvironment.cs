/*
 * Shared mutable state for one engine run: Engine fills it step by step, and every Partition reads
 * thresholds, configuration and the full object array from it. Its fields are public and
 * unguarded, so their meaning depends on Engine's call order.
 */
using System.Collections.Generic;
using IxbeDor.Insight.Common.ClusterAnalysis;
using ScatterClusterAnalysis.Engine.AnalyzedDimensions;
using ScatterClusterAnalysis.Engine.ExpandedDimensions;

namespace ScatterClusterAnalysis.Engine
{
    class EngineEnvironment
    {
        #region Fields

        // наборы определенных измерений
        public AnalyzedDimension[] AnalyzedDimensions;

        public Partition RootPartition;

        // кластерные кандидаты
        public List<Partition> ClusterCandidates;

        // Измерения, измерение в котором выражены в временной сетке, представляется двумя расширенными измерениями
        public List<IExpandedDimension> ExpandedDimensions;

        /// <summary>
        /// Sum of analyzed slots over all expanded dimensions; sizes every ClusterObject value
        /// array.
        /// </summary>
        public int AnalyzedDimensionCount;

        public double ChiSplitThreshold;
        public double ChiAmbiguityThreshold;

        public int MinimalPartitionSize;

        public double MinimalPartitionDensity;

        public ClusterResult ClusterResult;
        public ClusterConfiguration Configuration;
        public ClusterObject[] ClusterObjects;

        #endregion Fields
    }
}
