/*
 * A valley bin and its count, with the counts of its nearest retained maxima; int.MaxValue marks a
 * missing side.
 */
namespace ScatterClusterAnalysis.Engine.Stuff
{
  internal class HistogramValley
  {
    public int Index;
    public int Value;
    public int RightPeak;
    public int LeftPeak;

    public HistogramValley(int aIndex, int aValue)
    {
      Index = aIndex;
      Value = aValue;
    }
  }
}
