/*
 * Bins a numeric or date column into equal-width intervals on a grid fixed by the root dimension's
 * minimum and bin width. Children created by splitting share that grid and only shift their start
 * bin and count, so GetIndex needs no rebinning. FindSplitIndex looks for valleys between
 * histogram peaks. GetRange and GetAverageValue report the span and the mean, as dates when the
 * date converter is in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.ClusterAnalysis;
using IxbeDor.Insight.Common.ClusterAnalysis.Ranges;
using ScatterClusterAnalysis.Engine.Stuff;

namespace ScatterClusterAnalysis.Engine.AnalyzedDimensions
{
  internal class NumericDimension : AnalyzedDimension
  {
    #region Private members and construction

    private double _minValue;
    private double _maxValue;
    private readonly double _binWidth;
    private readonly int _binCount;
    private readonly ICoverterToDouble _converterToDouble;
    /// <summary>
    /// Grid origin: local bin k of any descendant starts at this value plus width times (start bin
    /// + k).
    /// </summary>
    private readonly double _rootPartitionMin;
    private readonly int _startBinIndex;

    public NumericDimension(ClusterObject[] aObjects, int aIndex, string aVisibleName, Guid seriesId, bool isAdditional, ICoverterToDouble aConverterToDouble)
      : base(aIndex, aVisibleName, seriesId, isAdditional)
    {
      _converterToDouble = aConverterToDouble;
      _startBinIndex = 0;

      CalculateExtremeValues(aObjects);
      _rootPartitionMin = _minValue;

      double partitionSpan = _maxValue - _minValue;

      // The width is the larger of span/30 and span over the cube root of the count, and it is
      // narrowed for fewer than 20 objects. For 1000 objects over a span of 60 it is max(2, 6) =
      // 6, giving 11 bins. For 8 objects it is min(22.5, 30) = 22.5, giving 3 bins.
      _binWidth = Math.Max(partitionSpan / 30, partitionSpan / Math.Pow(aObjects.Length, 1 / 3d));

      if (aObjects.Length < 20)
        _binWidth = Math.Min(partitionSpan * 3 / aObjects.Length, _binWidth);

      if (aObjects.Length == 0)
      {
        _binCount = 0;
        return;
      }

      // The extra bin holds the maximum itself, whose offset divides to exactly span/width (60/6 =
      // 10 needs 11 bins). A zero span keeps every object in one bin.
      _binCount = partitionSpan == 0 ? 1 : (int)(partitionSpan / _binWidth) + 1;
    }

    private NumericDimension(NumericDimension aParentDimension, int aSplitBinIndex, bool aIsLeftAfterSplit)
      : base(aParentDimension)
    {
      _converterToDouble = aParentDimension._converterToDouble;
      _binWidth = aParentDimension._binWidth;
      _rootPartitionMin = aParentDimension._rootPartitionMin;

      if (aIsLeftAfterSplit)
      {
        _startBinIndex = aParentDimension._startBinIndex;
        _binCount = aSplitBinIndex;
        // The left child ends at its last bin's upper edge on the grid; the right child keeps the
        // parent's maximum.
        _maxValue = _rootPartitionMin + (_binWidth * (_startBinIndex + _binCount));
      }
      else
      {
        _startBinIndex = aParentDimension._startBinIndex + aSplitBinIndex;
        _binCount = aParentDimension._binCount - aSplitBinIndex;
        _maxValue = aParentDimension._maxValue;
      }

      _minValue = _rootPartitionMin + _binWidth * _startBinIndex;
    }

    #endregion

    #region Public methods
    
    public override int FindSplitIndex(int aObjectsCount, ref bool aIsAmbiguous, EngineEnvironment aEnv)
    {
      int result = -1;
      double bestcriteria = double.MinValue;

      // Maxima at or below half the mean bin count are ignored as peaks: 100 objects over 10 bins
      // give a threshold of 5.
      int thresholdQ = (int)(0.5 * aObjectsCount / Histogram.BinsCount);
      var valleysWithPeaks = Histogram.GetHistogramValleysWithNeighbourPeaks(thresholdQ);

      foreach (var valleyWithPeak in valleysWithPeaks)
      {
        bool isLeftPeakSmaller = valleyWithPeak.LeftPeak < valleyWithPeak.RightPeak;
        int smallerPeak = Math.Min(valleyWithPeak.LeftPeak, valleyWithPeak.RightPeak);
        int biggerPeak = Math.Max(valleyWithPeak.LeftPeak, valleyWithPeak.RightPeak);
        // A valley with one missing neighbour peak is judged against the peak it does have on both
        // sides.
        if (biggerPeak == int.MaxValue)
          biggerPeak = smallerPeak;

        var smallerPeakChi = GetChiForPeak(valleyWithPeak.Value, smallerPeak);
        var biggerPeakChi = GetChiForPeak(valleyWithPeak.Value, biggerPeak);

        // A valley qualifies when even its smaller peak passes the split threshold, and among
        // those the one with the largest bigger-peak statistic wins. The cut keeps the valley bin
        // with the bigger peak: it uses the valley index when the left peak is smaller and the
        // next bin otherwise.
        if (smallerPeakChi > aEnv.ChiSplitThreshold)
          if (biggerPeakChi > bestcriteria)
          {
            bestcriteria = biggerPeakChi;
            result = isLeftPeakSmaller ? valleyWithPeak.Index : (valleyWithPeak.Index + 1);
          }
          else if (smallerPeakChi > aEnv.ChiAmbiguityThreshold)
            aIsAmbiguous = true;
      }

      return result;
    }

    protected override AnalyzedDimension CreateChildDimension(ClusterObject[] aObjects, int aSplitBinIndex, bool aIsLeftAfterSplit)
    {
      return new NumericDimension(this, aSplitBinIndex, aIsLeftAfterSplit);
    }

    protected override Histogram GetHistogram(ClusterObject[] aObjects)
    {
      var result = new Histogram(_binCount);

      // With a single bin every object lands in it, so no values need converting.
      if (_binCount == 1)
        result[0] = aObjects.Length;
      else
        foreach (var clusterObject in aObjects)
        {
          int index = GetIndex(clusterObject);
          result[index]++;
        }

      return result;
    }

    public override VisibleRange GetRange(ClusterObject[] aObjects)
    {
      if (_converterToDouble is ConverterToDoubleDateTime)
        return new DateTimeRange(_visibleName, _seriesId, _isAdditional, _minValue, _maxValue);

      return new NumericRange(_visibleName, _seriesId, _isAdditional, _minValue, _maxValue);
    }

    protected override int GetIndex(ClusterObject aClusterObject)
    {
      // Example: with origin 0 and width 6, the value 13 falls in grid bin 2, which is local bin 0
      // in a right child starting at grid bin 2.
      return (int)((_converterToDouble.ToDouble(aClusterObject[_index]) - _rootPartitionMin) / _binWidth) - _startBinIndex;
    }

    public override object GetAverageValue(ClusterObject[] aObjects)
    {
      if (aObjects.Length == 0)
        return null;

      // Values are averaged as doubles; under the date converter the mean is turned back into a
      // DateTime through FromOADate.
      var dateSum = aObjects.Sum(clusterObject => _converterToDouble.ToDouble(clusterObject[_index]));

      dateSum /= aObjects.Length;

      if (_converterToDouble is ConverterToDoubleDateTime)
        return DateTime.FromOADate(dateSum);

      return dateSum;
    }

    public override void RecalculateBorders(ClusterObject[] aObjects)
    {
      CalculateExtremeValues(aObjects);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Compares the valley with the mean of valley and peak: valley 2 and peak 10 give a mean of 6
    /// and 2·16/6 ≈ 5.33. Larger contrasts give larger values.
    /// </summary>
    private static double GetChiForPeak(int aValley, int aPeakValue)
    {
      double littleChi = (aPeakValue + aValley) / 2.0;
      return 2 * (aValley - littleChi) * (aValley - littleChi) / littleChi;
    }

    /// <summary>
    /// On empty input the minimum stays double.MaxValue and the maximum double.MinValue.
    /// </summary>
    private void CalculateExtremeValues(IEnumerable<ClusterObject> aObjects)
    {
      _minValue = double.MaxValue;
      _maxValue = double.MinValue;

      foreach (ClusterObject clusterObject in aObjects)
      {
        double temp = _converterToDouble.ToDouble((clusterObject[_index]));
        if (temp.CompareTo(_minValue) < 0)
          _minValue = temp;
        if (temp.CompareTo(_maxValue) > 0)
          _maxValue = temp;
      }
    }

    #endregion
  }
}
