/*
 * Derives calendar components from a date dimension. Hour, day of month and week number are
 * numeric values through NumericTimeGridDimension, and day of week is a set of categories. Each
 * fills one extra column of TimeGridExpandedDimension.
 */
using System;
using IxbeDor.Insight.DataProcessing;
using ScatterClusterAnalysis.Engine.AnalyzedDimensions;

namespace ScatterClusterAnalysis.Engine.ExpandedDimensions.TimeGridDimensions
{
  internal class HourTimeGridDimension : NumericTimeGridDimension
  {
    public HourTimeGridDimension(Dimension aOriginalDimension) : base(aOriginalDimension, "Hour")
    {
    }

    protected override object GetValue(DateTime aDateTime)
    {
      return aDateTime.Hour;
    }
  }

  internal class DateTimeGridDimension : NumericTimeGridDimension
  {
    public DateTimeGridDimension(Dimension aOriginalDimension) : base(aOriginalDimension, "Date")
    {
    }

    protected override object GetValue(DateTime aDateTime)
    {
      // Day of the month, from 1 to 31.
      return aDateTime.Day;
    }
  }

  internal class DayOfWeekTimeGridDimension : AdditionalDimension, IAdditionalDimension
  {
    public DayOfWeekTimeGridDimension(Dimension aOriginalDimension) : base(aOriginalDimension, "Day of Week")
    {
    }

    public object GetValue(ResultRow aRealObject)
    {
      // Stored as an int, with Sunday as 0, so it becomes a nominal category.
      return (int) DateTimeExpandedDimension.GetDateTimeValue(_dimension, aRealObject).DayOfWeek;
    }

    public AnalyzedDimension CreateAnalyzedDimension(ClusterObject[] aObjects, int aIndex)
    {
      return new NominalDimension(aObjects, aIndex, _visibleName, _dimension.SeriesId, true);
    }
  }

  internal class WeekOfYearTimeGridDimension : NumericTimeGridDimension
  {
    public WeekOfYearTimeGridDimension(Dimension aOriginalDimension) : base(aOriginalDimension, "Week of Year")
    {
    }

    protected override object GetValue(DateTime aDateTime)
    {
      // Integer division: days 1 to 6 give 0, day 7 gives 1 and day 365 gives 52.
      return aDateTime.DayOfYear / 7;
    }
  }
}
