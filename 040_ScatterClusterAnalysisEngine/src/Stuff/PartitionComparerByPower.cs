/*
 * Orders partitions by cluster power, highest first, because y is compared with x.
 */
using System.Collections.Generic;

namespace ScatterClusterAnalysis.Engine.Stuff
{
  internal class PartitionComparerByPower : IComparer<Partition>
  {
    public int Compare(Partition x, Partition y)
    {
      return y.Cluster.Power.CompareTo(x.Cluster.Power);
    }
  }
}
