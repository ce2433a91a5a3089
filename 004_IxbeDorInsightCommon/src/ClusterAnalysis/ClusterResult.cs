/*
 * Bundles the whole-data ranges with the clusters found, and tracks a single selected cluster
 * through each cluster's IsSelected flag.
 */
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.ClusterAnalysis.Ranges;

namespace IxbeDor.Insight.Common.ClusterAnalysis
{
    [DataContract]
    public class ClusterResult
    {
        private VisibleRange[] _ranges;
        private Cluster[] _clusters;
        /// <summary>
        /// StoreResult has no DataMember, so it is lost on serialization and reads false afterward.
        /// </summary>
        bool _storeResult = false;

        [DataMember]
        public VisibleRange[] Ranges
        {
            get { return _ranges; }
            set { _ranges = value; }
        }
        [DataMember]
        public Cluster[] Clusters
        {
            get { return _clusters; }
            set { _clusters = value; }
        }
        public bool StoreResult
        {
            get { return _storeResult; }
            set { _storeResult = value; }
        }

        /// <summary>
        /// Reading returns the first flagged cluster, or null. Setting clears the flag on every
        /// cluster except the one that is the same object as value, so null or an outside cluster
        /// deselects all.
        /// </summary>
        public Cluster SelectedCluster
        {
            get             { return _clusters.FirstOrDefault(cluster => cluster.IsSelected); }
            set
            {
                var selectedCluster = value;
                foreach (var cluster in _clusters)
                {
                    cluster.IsSelected = ReferenceEquals(cluster, selectedCluster);
                }                
            }
        }
        
    }
}
