/*
 * Maps a source dimension onto one or more consecutive ClusterObject columns starting at
 * _startIndex. A plain ExpandedDimension fills one column with the raw value and builds one
 * analyzed dimension for it. TimeGridExpandedDimension fills the date itself plus each enabled
 * calendar component in the following columns. GetAnalyzedDimensionCount reports how many columns
 * are taken.
 */
using IxbeDor.Insight.DataProcessing;
using ScatterClusterAnalysis.Engine.AnalyzedDimensions;
using ScatterClusterAnalysis.Engine.ExpandedDimensions.TimeGridDimensions;

namespace ScatterClusterAnalysis.Engine.ExpandedDimensions
{
  internal class ExpandedDimension : IExpandedDimension
  {
    protected readonly Dimension _dimension;
    protected readonly int _startIndex;

    public ExpandedDimension(Dimension aDimension, int aStartIndex)
    {
      _dimension = aDimension;
      _startIndex = aStartIndex;
    }

    public virtual int GetAnalyzedDimensionCount()
    {
      return 1;
    }

    public virtual ClusterObject[] FillClusterObject(ClusterObject aClusterObject)
    {
      aClusterObject[_startIndex] = _dimension.GetValue(aClusterObject.RealObject);
      // The array result of FillClusterObject is null in both classes here.
      return null;
    }

    public virtual void FillAnalyzedDimensions(AnalyzedDimension[] aAnalyzedDimensions, ClusterObject[] aObjects)
    {
      aAnalyzedDimensions[_startIndex] = AnalyzedDimension.CreateAnalyzedDimension(_dimension, aObjects, _startIndex);
    }
  }

  internal class TimeGridExpandedDimension : ExpandedDimension, IAdditionalDimension
  {
    /// <summary>
    /// Column order: the date itself first, then hour, date, day of week and week of year, each
    /// only when its flag is enabled.
    /// </summary>
    private readonly System.Collections.Generic.List<IAdditionalDimension> _timeDimensions = new System.Collections.Generic.List<IAdditionalDimension>();

    public TimeGridExpandedDimension(Dimension aOriginalDimension, int aStartIndex) : base(aOriginalDimension, aStartIndex)
    {
      // Adds itself so the raw date is handled as one more component at _startIndex.
      _timeDimensions.Add(this);

      if (aOriginalDimension.TimeGridHours)
        _timeDimensions.Add(new HourTimeGridDimension(aOriginalDimension));

      if (aOriginalDimension.TimeGridDate)
        _timeDimensions.Add(new DateTimeGridDimension(aOriginalDimension));

      if (aOriginalDimension.TimeGridDayOfWeek)
        _timeDimensions.Add(new DayOfWeekTimeGridDimension(aOriginalDimension));

      if (aOriginalDimension.TimeGridWeekOfYear)
        _timeDimensions.Add(new WeekOfYearTimeGridDimension(aOriginalDimension));
    }

    public override int GetAnalyzedDimensionCount()
    {
      return _timeDimensions.Count;
    }

    public override ClusterObject[] FillClusterObject(ClusterObject aClusterObject)
    {
      int index = _startIndex;
      // Walks the same list in the same order as FillAnalyzedDimensions, so column k holds the
      // value its analyzed dimension expects.
      foreach (IAdditionalDimension timeDimension in _timeDimensions)
      {
        aClusterObject[index] = timeDimension.GetValue(aClusterObject.RealObject);
        index++;
      }
      return null;
    }

    public override void FillAnalyzedDimensions(AnalyzedDimension[] aAnalyzedDimensions, ClusterObject[] aObjects)
    {
      int index = _startIndex;
      foreach (IAdditionalDimension timeDimension in _timeDimensions)
      {
        aAnalyzedDimensions[index] = timeDimension.CreateAnalyzedDimension(aObjects, index);
        index++;
      }
    }

    public object GetValue(ResultRow aRealObject)
    {
      return DateTimeExpandedDimension.GetDateTimeValue(_dimension, aRealObject);
    }

    public AnalyzedDimension CreateAnalyzedDimension(ClusterObject[] aObjects, int aIndex)
    {
      // The raw date is always binned numerically, never as categories.
      return new NumericDimension(aObjects, aIndex, _dimension.ToString(), _dimension.SeriesId, false, Stuff.ConverterToDouble.DateTimeConverter);
    }
  }
}
