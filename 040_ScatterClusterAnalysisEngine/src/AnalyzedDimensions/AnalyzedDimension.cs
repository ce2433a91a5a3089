/*
 * Wraps one column of the cluster objects as a binned dimension that can be cut in two.
 * CreateAnalyzedDimension picks a numeric or nominal subclass. ComputeHistogram counts objects per
 * bin, a subclass's FindSplitIndex picks a bin boundary, and Split divides the objects and the
 * histogram there. Children keep the parent's column index, name, series and additional flag.
 */
using System;
using IxbeDor.Insight.Common.ClusterAnalysis;
using IxbeDor.Insight.Common.ClusterAnalysis.Ranges;
using ScatterClusterAnalysis.Engine.Stuff;

namespace ScatterClusterAnalysis.Engine.AnalyzedDimensions
{
  internal abstract class AnalyzedDimension
  {
    protected Histogram _histogram;
    protected readonly int _index;
    protected readonly string _visibleName;
    protected readonly Guid _seriesId;
    protected readonly bool _isAdditional;

    #region Public methods

    internal Histogram Histogram => _histogram;
    public int Index => _index;
    public abstract int FindSplitIndex(int aObjectsCount, ref bool aIsAmbiguous, EngineEnvironment aEnv);
    public abstract VisibleRange GetRange(ClusterObject[] aObjects);
    public abstract object GetAverageValue(ClusterObject[] aObjects);

    public static AnalyzedDimension CreateAnalyzedDimension(Dimension aDimension, ClusterObject[] aObjects, int aIndex)
    {
      // Only non-category Int, Float and DateTime fields become numeric; categories and every
      // other field type become nominal.
      if (!aDimension.IsCategory)
      {
        switch (aDimension.Field.Type)
        {
          case IxbeDor.Insight.Common.ETypeKind.Int:
          case IxbeDor.Insight.Common.ETypeKind.Float:
            return new NumericDimension(aObjects, aIndex, aDimension.ToString(), aDimension.SeriesId, false, ConverterToDouble.SimpleConverter);
          case IxbeDor.Insight.Common.ETypeKind.DateTime:
            return new NumericDimension(aObjects, aIndex, aDimension.ToString(), aDimension.SeriesId, false, ConverterToDouble.DateTimeConverter);
        }
      }

      return new NominalDimension(aObjects, aIndex, aDimension.ToString(), aDimension.SeriesId, false);
    }

    public void ComputeHistogram(ClusterObject[] aObjects)
    {
      _histogram = GetHistogram(aObjects);
    }

    /// <summary>
    /// Objects whose bin is below aBinIndex go left and the rest go right, and each child takes the
    /// matching histogram slice instead of a recount. The array sizes come from the left slice, so
    /// _histogram must count exactly aObjects. For example, bins [3,5,2] split at 1 give 3 objects
    /// on the left and 7 on the right.
    /// </summary>
    public SplittedDimensions Split(int aBinIndex, ClusterObject[] aObjects)
    {
      var result = new SplittedDimensions();
      Histogram leftHistogram, rightHistogram;
      _histogram.Split(aBinIndex, out leftHistogram, out rightHistogram);
      result.LeftObjects = new ClusterObject[leftHistogram.PointsCount];
      result.RightObjects = new ClusterObject[aObjects.Length - result.LeftObjects.Length];
      int leftIndex = 0;
      int rightIndex = 0;

      foreach (var clusterObject in aObjects)
      {
        // Uses the parent's current bin order, which for a nominal dimension is the order
        // FindSplitIndex permuted it into.
        if (GetIndex(clusterObject) < aBinIndex)
          result.LeftObjects[leftIndex++] = clusterObject;
        else
          result.RightObjects[rightIndex++] = clusterObject;
      }

      result.Left = CreateChildDimension(result.LeftObjects, aBinIndex, true);
      result.Right = CreateChildDimension(result.RightObjects, aBinIndex, false);
      // Assigned after construction because CreateChildDimension builds no histogram.
      result.Left._histogram = leftHistogram;
      result.Right._histogram = rightHistogram;
      return result;
    }

    /// <summary>
    /// Both children keep the full bin range (split index 0, right side), so their histograms match
    /// the parent's size and can be subtracted.
    /// </summary>
    public void Split(ClusterObject[] aLeftObjects, ClusterObject[] aRightObjects, out AnalyzedDimension aLeft, out AnalyzedDimension aRight)
    {
      aLeft = CreateChildDimension(aLeftObjects, 0, false);
      aRight = CreateChildDimension(aRightObjects, 0, false);

      // A trick to reduce the amount of computations for histogram
      if (aLeftObjects.Length < aRightObjects.Length)
      {
        aLeft._histogram = GetHistogram(aLeftObjects);
        aRight._histogram = Histogram - aLeft.Histogram;
      }
      else
      {
        aRight._histogram = GetHistogram(aRightObjects);
        aLeft._histogram = Histogram - aRight.Histogram;
      }
    }

    public abstract void RecalculateBorders(ClusterObject[] aObjects);

    public override string ToString()
    {
      return _visibleName;
    }

    #endregion

    #region Private/protected methods

    /// <summary>
    /// The left child covers the bins below aSplitBinIndex and the right child the rest, both
    /// renumbered from zero.
    /// </summary>
    protected abstract AnalyzedDimension CreateChildDimension(ClusterObject[] aObjects, int aSplitBinIndex, bool aIsLeftAfterSplit);
    protected abstract int GetIndex(ClusterObject aClusterObject);
    protected abstract Histogram GetHistogram(ClusterObject[] aObjects);

    protected AnalyzedDimension(int aIndex, string aVisibleName, Guid seriesId, bool isAdditional)
    {
      _index = aIndex;
      _visibleName = aVisibleName;
      _seriesId = seriesId;
      _isAdditional = isAdditional;
    }

    protected AnalyzedDimension(AnalyzedDimension aParentDimension)
		  : this(aParentDimension._index, aParentDimension._visibleName, aParentDimension._seriesId, aParentDimension._isAdditional)
    {
    }

    #endregion
  }
}
