/*
 * Result of AnalyzedDimension.Split: the left side holds the bins below the split index and the
 * right side the rest.
 */
using ScatterClusterAnalysis.Engine.AnalyzedDimensions;

namespace ScatterClusterAnalysis.Engine.Stuff
{
  internal class SplittedDimensions
  {
    public AnalyzedDimension Left;
    public AnalyzedDimension Right;
    public ClusterObject[] LeftObjects;
    public ClusterObject[] RightObjects;
  }
}
