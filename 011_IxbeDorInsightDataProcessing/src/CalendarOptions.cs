using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Defines details of the calendar a.k.a. fiscal year configuration.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public readonly struct CalendarOptions : IEquatable<CalendarOptions>
  {
    /// <summary>
    /// The year only exists so YearStart can be a DateTime; only its month is meaningful. Day 1
    /// exists in every month, so every month index builds a valid date.
    /// </summary>
    private const int DefaultYear = 2000;

    /// <summary>
    /// The month is stored zero-based, so default(CalendarOptions) means a January start with
    /// Sunday weeks. The serialized "YearStart" holds 0 to 11, not 1 to 12.
    /// </summary>
    [DataMember(Name = "YearStart")]
    private readonly int monthIndex;
    [DataMember(Name = "FirstDayOfWeek")]
    private readonly DayOfWeek firstDayOfWeek;

    /// <summary>
    /// Creates new instance of the <see cref="CalendarOptions"/> specifying year start and first day of the week.
    /// </summary>
    /// <param name="month">
    /// The month when the year should start <c>1-12</c>. <c>1</c> for January, <c>12</c> is December.
    /// </param>
    /// <param name="firstDayOfWeek">
    /// The day of the week to start the week.
    /// </param>
    public CalendarOptions(int month, DayOfWeek firstDayOfWeek)
    {
      if(month < 1 || month > 12) {
        throw new ArgumentOutOfRangeException(nameof(month), month, $"{nameof(month)} < 1 || {nameof(month)} > 12");
      }

      // DayOfWeek can hold any cast integer, so values such as (DayOfWeek)7 are rejected here.
      if(firstDayOfWeek < DayOfWeek.Sunday || firstDayOfWeek > DayOfWeek.Saturday) {
        throw new ArgumentOutOfRangeException(nameof(firstDayOfWeek), firstDayOfWeek,
          $"{nameof(firstDayOfWeek)} < {nameof(DayOfWeek)}.{nameof(DayOfWeek.Sunday)} || {nameof(firstDayOfWeek)} > {nameof(DayOfWeek)}.{nameof(DayOfWeek.Saturday)}");
      }

      // Stored as 0 to 11 so the all-zero default means January.
      monthIndex = month - 1;
      this.firstDayOfWeek = firstDayOfWeek;
    }

    /// <summary>
    /// Creates new instance of the <see cref="CalendarOptions"/> specifying year start and first day of the week.
    /// </summary>
    /// <param name="yearStart">
    /// The month when the year should start. Only month is significant, year and day are ignored.
    /// </param>
    /// <param name="firstDayOfWeek">
    /// The day of the week to start the week.
    /// </param>
    public CalendarOptions(DateTime yearStart, DayOfWeek firstDayOfWeek) : this(yearStart.Month, firstDayOfWeek)
    {
    }

    /// <summary>
    /// The month to start the year on.
    /// </summary>
    public DateTime YearStart => new DateTime(DefaultYear, YearStartMonth, 1);

    /// <summary>
    /// The month to start the year on representation in <c>1-12</c> format.
    /// <c>1</c> for January, <c>12</c> is December.
    /// </summary>
    public int YearStartMonth => monthIndex + 1;

    /// <summary>
    /// A <see cref="DayOfWeek"/> enumeration value that represents the day of the week
    /// that will be considered the first day of the week for this month.
    /// </summary>
    public DayOfWeek FirstDayOfWeek => firstDayOfWeek;

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      return obj is CalendarOptions calendar && Equals(calendar);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
      // Months 1 to 12 are shifted past the three low bits, which hold days 0 to 6, so all 84
      // combinations hash differently. For example, April with Wednesday gives 32 ^ 3 = 35.
      return (YearStartMonth << 3) ^ FirstDayOfWeek.GetHashCode();
    }

    /// <inheritdoc />
    public override string ToString()
    {
      // With the invariant culture the month prints in English, e.g. "Year: April, Week: Monday".
      return string.Format(CultureInfo.InvariantCulture, "Year: {0:MMMM}, Week: {1}", YearStart, FirstDayOfWeek);
    }

    /// <inheritdoc />
    public bool Equals(CalendarOptions other)
    {
      return other.YearStartMonth == YearStartMonth
        && other.FirstDayOfWeek == FirstDayOfWeek;
    }

    /// <inheritdoc />
    public static bool operator ==(CalendarOptions left, CalendarOptions right)
    {
      return left.Equals(right);
    }

    /// <inheritdoc />
    public static bool operator !=(CalendarOptions left, CalendarOptions right)
    {
      return !(left == right);
    }
  }
}
