/*
 * Wraps one result row as a point for clustering: a fixed-size array of per-analyzed-dimension
 * values, the source row, and the cluster it ends up in. The engine sizes the array to the total
 * analyzed dimension count, expanded dimensions fill its slots, and Partition.PrepareCluster sets
 * Cluster.
 */
using IxbeDor.Insight.Common.ClusterAnalysis;
using IxbeDor.Insight.DataProcessing;

namespace ScatterClusterAnalysis.Engine
{
    public class ClusterObject
    {
        #region Fields

        /// <summary>
        /// Indexed by analyzed-dimension position; a slot stays null until something writes it
        /// through the indexer.
        /// </summary>
        private readonly object[] _values;

        private readonly ResultRow _realObject;

        private Cluster _cluster;

        #endregion Fields

        #region Constructors

        public ClusterObject(ResultRow aRealObject, int aDimensionCount)
        {
            _values = new object[aDimensionCount];
            _realObject = aRealObject;
        }

        #endregion Constructors

        #region Properties

        public object this[int aIndex]
        {
            get
            {
                return _values[aIndex];
            }
            set
            {
                _values[aIndex] = value;
            }
        }

        public ResultRow RealObject
        {
            get
            {
                return _realObject;
            }
        }

        public Cluster Cluster
        {
            get
            {
                return _cluster;
            }
            set
            {
                _cluster = value;
            }
        }

        #endregion Properties
    }
}
