/*
 * Base for derived date components: it keeps the source dimension and a display name such as the
 * source name followed by "(Hour)".
 */
namespace ScatterClusterAnalysis.Engine.ExpandedDimensions
{
  internal class AdditionalDimension
  {
    protected readonly Dimension _dimension;
    protected readonly string _visibleName;

    protected AdditionalDimension(Dimension aOriginalDimension, string aName)
    {
      _dimension = aOriginalDimension;
      _visibleName = $"{aOriginalDimension} ({aName})";
    }
  }
}
