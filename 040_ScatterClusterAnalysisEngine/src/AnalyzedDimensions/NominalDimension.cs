/*
 * Treats a column as unordered categories, with one bin per distinct value. Two maps, value to bin
 * and bin to value, are kept in step. FindSplitIndex reorders them together with the histogram by
 * ascending count, and CreateChildDimension slices that order, so the order FindSplitIndex leaves
 * decides which values a split sends left. RecalculateBorders drops values whose bin is empty.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.ClusterAnalysis;
using IxbeDor.Insight.Common.ClusterAnalysis.Ranges;
using ScatterClusterAnalysis.Engine.Stuff;

namespace ScatterClusterAnalysis.Engine.AnalyzedDimensions
{
  internal class NominalDimension : AnalyzedDimension
  {
    private object[] _valueByIndex;
    private Dictionary<object, int> _indexByValue = new Dictionary<object, int>();

    #region Public methods

    public NominalDimension(IEnumerable<ClusterObject> aObjects, int aIndex, string aVisibleName, System.Guid seriesId, bool isAdditional)
      : base(aIndex, aVisibleName, seriesId, isAdditional)
    {
      // Bins are numbered by first appearance: values A, B, A, C give A=0, B=1, C=2.
      int nextIndex = 0;
      
      foreach (var clusterObject in aObjects)
      {
        object value = clusterObject[_index];
        if (_indexByValue.ContainsKey(value))
          continue;

        _indexByValue[value] = nextIndex;
        nextIndex++;
      }

      _valueByIndex = new object[_indexByValue.Count];

      foreach (var pair in _indexByValue)
      {
        _valueByIndex[pair.Value] = pair.Key;
      }
    }

    private NominalDimension(NominalDimension aParentDimension, object[] aAvailableIndexes, Dictionary<object, int> aAvailableNominalValues)
		  : base(aParentDimension)
    {
      _valueByIndex = aAvailableIndexes;
      _indexByValue = aAvailableNominalValues;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Swaps bins i and j in the histogram and in both maps, so GetIndex stays consistent with the
    /// counts.
    /// </summary>
    private void DoPermutation(int i, int j)
    {
      int h = _histogram[i];
      _histogram[i] = _histogram[j];
      _histogram[j] = h;

      object temp = _valueByIndex[i];
      object tempMin = _valueByIndex[j];

      _valueByIndex[i] = tempMin;
      _valueByIndex[j] = temp;

      _indexByValue[temp] = j;
      _indexByValue[tempMin] = i;
    }

    /// <summary>
    /// Selection-sorts the bins by ascending count and stops at the first bin whose count jumps far
    /// enough above its predecessor. Counts 2 then 10 give a mean of 6 and a statistic of 2·16/6 ≈
    /// 5.33. The returned i sends the i smallest bins left, and -1 means no jump passed the split
    /// threshold. The histogram and maps stay reordered afterwards.
    /// </summary>
    public override int FindSplitIndex(int aObjectsCount, ref bool aIsAmbiguous, EngineEnvironment aEnv)
    {
      int minCountInd = _histogram.GetMinimalBinIndex();
      DoPermutation(0, minCountInd);

      for (int i = 1; i < _histogram.BinsCount; i++)
      {
        minCountInd = _histogram.GetMinimalBinIndex(i);
        DoPermutation(i, minCountInd);
        int val = _histogram[i];
        double clusterCut = (val + _histogram[i - 1]) / 2d;
        // Two empty neighbouring bins give 0/0, a NaN that fails both threshold tests.
        double criteria = 2 * (val - clusterCut) * (val - clusterCut) / clusterCut;

        if (criteria > aEnv.ChiSplitThreshold)
          return i;

        if (criteria > aEnv.ChiAmbiguityThreshold)
          aIsAmbiguous = true;
      }

      return -1;
    }

    /// <summary>
    /// A split index of 0 on the right side copies every value, which the two-array Split relies
    /// on.
    /// </summary>
    protected override AnalyzedDimension CreateChildDimension(ClusterObject[] aObjects, int aSplitBinIndex, bool aIsLeftAfterSplit)
    {
      int startIndex;
      int endIndex;

      if (aIsLeftAfterSplit)
      {
        startIndex = 0;
        endIndex = aSplitBinIndex;
      }
      else
      {
        startIndex = aSplitBinIndex;
        endIndex = _histogram.BinsCount;
      }

      int size = endIndex - startIndex;
      var newValueByIndex = new object[size];
      var newIndexByValue = new Dictionary<object, int>(size);

      for (int i = startIndex; i < endIndex; i++)
      {
        var value = _valueByIndex[i];
        newValueByIndex[i - startIndex] = value;
        newIndexByValue[value] = i - startIndex;
      }

      return new NominalDimension(this, newValueByIndex, newIndexByValue);
    }

    protected override Histogram GetHistogram(ClusterObject[] aObjects)
    {
      var result = new Histogram(_indexByValue.Count);

      // A value not seen at construction has no key in the dictionary, so the lookup throws.
      foreach (var clusterObject in aObjects)
        result[GetIndex(clusterObject)]++;

      return result;
    }

    public override VisibleRange GetRange(ClusterObject[] aObjects)
    {
      return new NominalRange(_visibleName, _seriesId, _isAdditional, _valueByIndex, _indexByValue);
    }

    protected override int GetIndex(ClusterObject aClusterObject)
    {
      return _indexByValue[aClusterObject[_index]];
    }

    public override object GetAverageValue(ClusterObject[] aObjects)
    {
      return "[Nominal dimension]";
    }

    /// <summary>
    /// Keeps only values with a nonzero count, in their current order, and renumbers them: counts
    /// [3,0,5] over A, B, C leave A=0, C=1. Nothing changes when no bin is empty.
    /// </summary>
    public override void RecalculateBorders(ClusterObject[] aObjects)
    {
      var bins = _histogram.Bins;
      var numberOfZeros = bins.Count(t => t == 0);

      if (numberOfZeros <= 0) return;

      var availableIndexes = new object[bins.Length - numberOfZeros];
      var availableNominalValues = new Dictionary<object, int>(_valueByIndex.Length);

      for (int i = 0, j = 0; i < bins.Length; i++)
        if (bins[i] != 0)
        {
          availableIndexes[j] = _valueByIndex[i];
          availableNominalValues.Add(_valueByIndex[i], j);
          j++;
        }

      _valueByIndex = availableIndexes;
      _indexByValue = availableNominalValues;
    }

    #endregion
  }
}
