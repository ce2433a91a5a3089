/*
 * Holds integer counts per bin and supplies the shape analysis the dimensions split on. Split and
 * the minus operator produce child histograms, and GetMinimalBinIndex serves the nominal sort.
 * GetHistogramValleysWithNeighbourPeaks scans runs of equal counts for valleys and maxima, falls
 * back to CheckForSpecialCases when none are found, and then pairs each valley with its nearest
 * retained maxima.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.ClusterAnalysis;

namespace ScatterClusterAnalysis.Engine.Stuff
{
  internal class Histogram
  {
    #region Private Members

    private readonly int[] _bins;

    #endregion

    #region Public methods and properties

    public Histogram(int aBinCount)
    {
      _bins = new int[aBinCount];
    }

    private Histogram(int[] aBins)
    {
      _bins = aBins;
    }

    /// <summary>
    /// Returns the internal array, so writes through it change this histogram.
    /// </summary>
    public int[] Bins
    {
      get { return _bins; }
    }

    public int this[int aIndex]
    {
      get { return _bins[aIndex]; }
      set { _bins[aIndex] = value; }
    }

    public int BinsCount => _bins.Length;

    /// <summary>
    /// Recomputed by summing every bin on each read.
    /// </summary>
    public int PointsCount => _bins.Sum();

    public void Split(int aBinIndex, out Histogram aLeft, out Histogram aRight)
    {
      aLeft = GetSubhistogram(0, aBinIndex);
      aRight = GetSubhistogram(aBinIndex, _bins.Length);
    }

    public static double GetChi(int aIndex, ClusterConfiguration aConfig)
    {
      // Sensitivity and aIndex together pick an entry, so their sum minus one must lie within the
      // eight entries.
      return ChiTable[(int)aConfig.Sensitivity + aIndex - 1];
    }

    private static readonly double[] ChiTable = {10.828, 7.87944, 6.6349, 5.02389, 3.84146, 2.70554, 1.642, 1.074};

    /// <summary>
    /// For bins [5,1,8,2,9] with threshold 3, the valleys are 1 and 3 and the maxima are 0, 2 and
    /// 4. Valley 1 gets left peak 5 and right peak 8, and valley 3 gets 8 and 9.
    /// </summary>
    public IEnumerable<HistogramValley> GetHistogramValleysWithNeighbourPeaks(int aThresholdQ)
    {
      List<int> maxs;
      var valleys = GetHistogramValleys(aThresholdQ, out maxs);
      var res = new HistogramValley[valleys.Count];
      int iRes = 0;

      foreach (int valley in valleys)
      {
        var hv = new HistogramValley(valley, _bins[valley]);
        
        int rNpIndex = 0;
        // Finds the first retained maximum at or after the valley.
        while (rNpIndex < maxs.Count && valley > maxs[rNpIndex])
          rNpIndex++;

        if (rNpIndex < maxs.Count)
        {
          hv.RightPeak = _bins[maxs[rNpIndex]];
          hv.LeftPeak = rNpIndex == 0 ? int.MaxValue : _bins[maxs[rNpIndex - 1]];
        }
        else
        {
          // A valley past all maximums takes the last one as its left neighbour; with no maximums
          // both sides are reported as int.MaxValue.
          hv.LeftPeak = maxs.Count == 0 ? int.MaxValue : _bins[maxs[maxs.Count - 1]];
          hv.RightPeak = int.MaxValue;
        }

        res[iRes++] = hv;
      }

      return res;
    }

    private List<int> GetHistogramValleys(int aThresholdQ, out List<int> aMaximums)
    {
      var result = new List<int>();
      aMaximums = new List<int>();
      // Runs of equal counts are skipped whole, so a plateau counts as one point. A rising start
      // puts a valley at the last bin of the first run.
      int next = FindFirstNonEqualValue(_bins[0], 1);

      if (next != -1)
      {
        if (_bins[0] < _bins[next])
          result.Add(next - 1);
        else if (_bins[0] > _bins[next])
          AddMaximum(aMaximums, 0, aThresholdQ);

        for (int i = next; i < _bins.Length; i = next)
        {
          next = FindFirstNonEqualValue(_bins[i], i + 1);

          // In the last run, a fall marks a valley at its first bin and a rise marks a maximum.
          if (next == -1)
          {
            if (_bins[i] < _bins[i - 1])
              result.Add(i);
            else if (_bins[i] <= _bins[i - 1])
              break;
            else
              AddMaximum(aMaximums, i, aThresholdQ);
            break;
          }

          // An interior dip run gives a valley at its midpoint: a run from 3 to 5 followed by bin
          // 6 gives (3+6)/2 = 4.
          if (_bins[i] < _bins[i - 1] && _bins[i] < _bins[next])
            result.Add((i + next) / 2);
          else if (_bins[i] > _bins[i - 1] && _bins[i] > _bins[next])
            AddMaximum(aMaximums, i, aThresholdQ);
        }
      }

      CheckForSpecialCases(_bins, aThresholdQ, result);

      return result;
    }

    /// <summary>
    /// Returns the lowest count from aStartIndex, taking the first on ties, or -1 when aStartIndex
    /// is past the end.
    /// </summary>
    public int GetMinimalBinIndex(int aStartIndex = 0)
    {
      int minCount = int.MaxValue;
      int result = -1;

      for (int i = aStartIndex; i < _bins.Length; i++)
      {
        var bin = _bins[i];

        if (bin < minCount)
        {
          minCount = bin;
          result = i;
        }
      }

      return result;
    }

    public override string ToString()
    {
      var result = new StringBuilder();

      foreach (var value in _bins)
      {
        result.Append(value);
        result.Append(" ");
      }

      return result.ToString();
    }

    #endregion

    #region Private methods

    private Histogram GetSubhistogram(int aStartIndex, int aEndIndex)
    {
      var subBins = new int[aEndIndex - aStartIndex];

      for (int i = aStartIndex; i < aEndIndex; i++)
        subBins[i - aStartIndex] = _bins[i];

      return new Histogram(subBins);
    }

    private int FindFirstNonEqualValue(int aValue, int aStartIndex)
    {
      int next = aStartIndex;

      while (next < _bins.Length && aValue == _bins[next])
        next++;

      if (next == _bins.Length)
        return -1;

      return next;
    }

    private void AddMaximum(List<int> aMaximums, int aIndex, int aThresholdQ)
    {
      // Maxima at or below the threshold are dropped, so they never bound a valley.
      if (_bins[aIndex] > aThresholdQ)
        aMaximums.Add(aIndex);
    }

    #endregion

    /// <summary>
    /// Runs only when no valley was found. It finds the lowest leading bin at or below the
    /// threshold, the block of bins at or above it, and the lowest trailing bin after that block,
    /// then lets CheckFound choose. Nothing is added unless there is both a leading low part and a
    /// trailing part.
    /// </summary>
    private static void CheckForSpecialCases(int[] aHistogram, int aThresholdQ, List<int> aResult)
    {
      if (aResult.Count == 0)
      {
        int preStartMinIndex = 0;
        int i = 0;
        for (; i < aHistogram.Length && aHistogram[i] <= aThresholdQ; i++)
        {
          if (aHistogram[i] <= aHistogram[preStartMinIndex])
            preStartMinIndex = i;
        }
        if (i >= 1 && i < aHistogram.Length)
        {
          int leftIndex = i;
          for (; i < aHistogram.Length && aHistogram[i] >= aThresholdQ; i++)
          {
          }
          if (i < aHistogram.Length)
          {
            int rightIndex = i - 1;
            int minIndexOnRight = i;
            for (; i < aHistogram.Length; i++)
            {
              if (aHistogram[i] < aHistogram[minIndexOnRight])
                minIndexOnRight = i;
            }
            CheckFound(aHistogram, preStartMinIndex, minIndexOnRight, leftIndex, rightIndex, aResult);
          }
        }
      }
    }

    private static void CheckFound(int[] aHistogram, int lmin, int rmin, int left, int right, List<int> aResult)
    {
      // Picks the minimum nearer to its edge of the block; at equal distance it picks the lower
      // count, and the right one when the counts tie.
      if (left - lmin < rmin - right)
        aResult.Add(lmin);
      else if (left - lmin > rmin - right)
        aResult.Add(rmin);
      else
      {
        if (aHistogram[lmin] < aHistogram[rmin])
          aResult.Add(lmin);
        else
          aResult.Add(rmin);
      }
    }

    #region Static overloaded operators

    public static Histogram operator -(Histogram aLeft, Histogram aRight)
    {
      // Subtracts bin by bin, which lets the two-array Split derive one child histogram from the
      // parent.
      if (aLeft.BinsCount != aRight.BinsCount)
        throw new ArgumentException("Histograms have to have the same size");

      var result = new int[aLeft.BinsCount];

      for (int i = 0; i < aLeft.BinsCount; i++)
      {
        result[i] = aLeft[i] - aRight[i];
      }

      return new Histogram(result);
    }

    #endregion
  }
}
