/*
 * Counts and shifts business time against named custom calendars. Each calendar is expanded once,
 * over the half-open window Start to End, into a time-ordered array of working windows, one per
 * day that has working time. Every window carries running totals of earlier business days, earlier
 * working time and non-business gap minutes. Expanded calendars are cached in a case-insensitive
 * dictionary keyed by name. The cache is filled from the constructor's list or on first use by the
 * methods that take a CustomCalendar, while the name-based range queries only read it. Queries
 * find a row by binary search (by start, by end or by running business time) and answer by
 * subtracting or offsetting the running totals, with no day-by-day walk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class CustomCalendarCalculation
    {
        /// <summary>
        /// Fills the type-wide data once: the frequencies Calculate and AddBusinessInterval accept,
        /// the error text listing them, and the default window bounds taken from the storage
        /// schema's first and last dates.
        /// </summary>
        static CustomCalendarCalculation()
        {
            SupportedFrequencies = new ReadOnlyHashSet<Frequency>(new[] { Frequency.Minutes, Frequency.Hours, Frequency.Days });
            SupportedFrequenciesMessage = $@"Supported values {string.Join(",", SupportedFrequencies)}";
            DefaultStart = StorageSchemaDefinition.DatesTimesFirstDate;
            DefaultEnd = StorageSchemaDefinition.DatesLastDate;
        }

        /// <summary>
        /// Expands calendars over the storage schema's full default date range.
        /// </summary>
        public CustomCalendarCalculation()
            : this(DefaultStart, DefaultEnd)
        {
        }

        /// <summary>
        /// Both bounds are cut to midnight, and End is moved one day past the given end, so the
        /// whole end day is included; e.g. start day 3 at 14:00 and end day 5 at 08:00 give Start
        /// day 3 00:00 and End day 6 00:00.
        /// </summary>
        public CustomCalendarCalculation(DateTime? start, DateTime? end, IEnumerable<CustomCalendar> calendars = null)
        {
            Start = (start ?? DefaultStart).Date;
            End = (end ?? DefaultEnd).Date.AddDays(1);
            Calendars = new Dictionary<string, CalculatedCalendar>(StringComparer.InvariantCultureIgnoreCase);
            if (calendars != null)
            {
                foreach (var calendar in calendars)
                {
                    var calculatedCalendar = CalculateCalendar(calendar);
                    // Dictionary.Add throws on a second calendar with the same name (ignoring
                    // case), so names in the list must be unique; a calendar with no working day
                    // is stored as null.
                    Calendars.Add(calendar.Name, calculatedCalendar);
                }
            }
        }

        private static ReadOnlyHashSet<Frequency> SupportedFrequencies { get; }

        private static string SupportedFrequenciesMessage { get; }

        public static DateTime DefaultStart { get; }

        public static DateTime DefaultEnd { get; }

        public DateTime Start { get; }

        /// <summary>
        /// Exclusive bound: the midnight after the last included day.
        /// </summary>
        public DateTime End { get; }
        /// <summary>
        /// A null value marks a calendar with no working day in the window; it is reused as null
        /// rather than recomputed.
        /// </summary>
        private IDictionary<string, CalculatedCalendar> Calendars { get; }

        public double Calculate(DateTime fromDate, DateTime toDate, Frequency frequency, CustomCalendar customCalendar)
        {
            if (!IsFrequencyWithinRange(frequency))
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), SupportedFrequenciesMessage);
            }
            if (customCalendar == null)
            {
                throw new ArgumentNullException(nameof(customCalendar));
            }

            var calendar = GetCalculatedCalendar(customCalendar);
            if (calendar == null)
            {
                return 0;
            }
            
            if (frequency == Frequency.Days)
            {
                var fromRow = GetRowByEnd(calendar, fromDate);
                var toRow = GetRowByEnd(calendar, toDate);
                return GetBusinessDays(fromRow, toRow);
            }

            // Clamping into the calendar's span keeps time before the first window or after the
            // last one out of the count.
            fromDate = NormalizeDate(calendar, fromDate);
            toDate = NormalizeDate(calendar, toDate);
            // Both ends are cut to whole minutes before counting, so seconds and ticks never
            // contribute.
            var truncFromDate = TruncToMinutes(fromDate);
            var truncToDate = TruncToMinutes(toDate);
            // The row found is the window that starts at or before the date together with the gap
            // that follows it.
            var startRow = GetRow(calendar, truncFromDate);
            var endRow = GetRow(calendar, truncToDate);
            var minutes = GetWorkingMinutes(truncFromDate, truncToDate, startRow, endRow);
            // Hours are the minute count divided by 60, e.g. 90 minutes give 1.5.
            return frequency == Frequency.Minutes ? minutes : minutes / 60.0;
        }

        /// <summary>
        /// Drops seconds and ticks, e.g. 10:15:42.5 becomes 10:15:00.
        /// </summary>
        private static DateTime TruncToMinutes(DateTime dateTime)
        {
            return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerMinute));
        }

        private static bool IsFrequencyWithinRange(Frequency frequency)
        {
            return SupportedFrequencies.Contains(frequency);
        }

        private DateTime NormalizeDate(CalculatedCalendar calendar, DateTime date)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }
            
            if (date <= calendar.StartTime)
            {
                return calendar.StartTime;
            }

            if (date >= calendar.EndTime)
            {
                return calendar.EndTime;
            }

            return date;
        }

        /// <summary>
        /// Expands and caches a calendar the first time its name is seen. Later calls with any
        /// calendar object of that name, in any case, reuse the first expansion, including a cached
        /// null.
        /// </summary>
        private CalculatedCalendar GetCalculatedCalendar(CustomCalendar calendar)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }
            if (!Calendars.TryGetValue(calendar.Name, out var calculatedCalendar))
            {
                calculatedCalendar = CalculateCalendar(calendar);
                Calendars.Add(calendar.Name, calculatedCalendar);
            }
            return calculatedCalendar;
        }

        /// <summary>
        /// Reads only the cache and never expands. The calendar must have been passed to the
        /// constructor or used earlier through a method taking a CustomCalendar; an unknown name
        /// throws.
        /// </summary>
        private CalculatedCalendar GetCalculatedCalendar(string calendarName)
        {
            if (!Calendars.TryGetValue(calendarName, out var calculatedCalendar))
            {
                throw new ArgumentException($@"Calendar ""{calendarName}"" not found.");
            }

            return calculatedCalendar;
        }

        /// <summary>
        /// Dates before the first window fall back to the first row. Because the last row's
        /// NextStart is DateTime.MaxValue, any date from the last window's start onward is found by
        /// the search itself.
        /// </summary>
        private static CalendarRow GetRow(CalculatedCalendar calendar, DateTime date)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }
            
            var index = GetRowIndex(calendar, date);
            return index >= 0 ? calendar.Rows[index] : GetNearestRow(calendar, date);
        }

        /// <summary>
        /// Binary search over the time-ordered rows for the one with StartTime &lt;= date &lt;
        /// NextStart; it returns -1 when the date precedes the first window. The seekIndex test in
        /// the loop condition makes the body run at least once, so a one-row calendar is still
        /// probed.
        /// </summary>
        private static int GetRowIndex(CalculatedCalendar calendar, DateTime date)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }

            var leftCalendarRowIndex = calendar.StartIndex;
            var rightCalendarRowIndex = calendar.EndIndex;
            var seekIndex = -1;
            while (leftCalendarRowIndex != rightCalendarRowIndex || seekIndex == -1)
            {
                var middleCalendarRowIndex = leftCalendarRowIndex + (rightCalendarRowIndex - leftCalendarRowIndex) / 2;
                // Bounds move onto the midpoint, not past it, so when they are one apart the
                // midpoint would repeat. Probing the other bound instead keeps the search moving
                // and lets it reach the right bound.
                if (middleCalendarRowIndex == seekIndex)
                {
                    middleCalendarRowIndex = middleCalendarRowIndex == leftCalendarRowIndex ? rightCalendarRowIndex : leftCalendarRowIndex;
                }
                seekIndex = middleCalendarRowIndex;
                if (date < calendar.Rows[middleCalendarRowIndex].StartTime)
                {
                    rightCalendarRowIndex = middleCalendarRowIndex;
                }
                else if (date >= calendar.Rows[middleCalendarRowIndex].NextStart)
                {
                    leftCalendarRowIndex = middleCalendarRowIndex;
                }
                else
                {
                    return middleCalendarRowIndex;
                }
            }
            
            return -1;
        }

        private static CalendarRow GetRowByEnd(CalculatedCalendar calendar, DateTime date)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }
            
            var index = GetRowIndexByEnd(calendar, date);
            return index >= 0 ? calendar.Rows[index] : GenerateFakeRow(calendar, date);
        }

        private static CalendarRow GenerateFakeRow(CalculatedCalendar calendar, DateTime date)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }

            var firstRow = calendar.StartRow;
            var lastRow = calendar.EndRow;
            if (date <= firstRow.EndTime)
            {
                return new CalendarRow(DateTime.MinValue, DateTime.MinValue, firstRow.StartTime, firstRow.EndTime, 0, firstRow.BusinessDays - 1, TimeSpan.Zero);
            }
            if (date > lastRow.EndTime)
            {
                return lastRow;
            }

            return null;
        }

        /// <summary>
        /// Same search as GetRowIndex but keyed on EndTime &lt;= date &lt; NextEnd. The loop does
        /// not run when the calendar has one row, so -1 is returned and callers take their
        /// fallback.
        /// </summary>
        private static int GetRowIndexByEnd(CalculatedCalendar calendar, DateTime date)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }

            var leftCalendarRowIndex = calendar.StartIndex;
            var rightCalendarRowIndex = calendar.EndIndex;
            var seekIndex = -1;
            while (leftCalendarRowIndex != rightCalendarRowIndex)
            {
                var middleCalendarRowIndex = leftCalendarRowIndex + (rightCalendarRowIndex - leftCalendarRowIndex) / 2;
                if (middleCalendarRowIndex == seekIndex)
                {
                    middleCalendarRowIndex = middleCalendarRowIndex == leftCalendarRowIndex ? rightCalendarRowIndex : leftCalendarRowIndex;
                }
                seekIndex = middleCalendarRowIndex;
                if (date < calendar.Rows[middleCalendarRowIndex].EndTime)
                {
                    rightCalendarRowIndex = middleCalendarRowIndex;
                }
                else if (date >= calendar.Rows[middleCalendarRowIndex].NextEnd)
                {
                    leftCalendarRowIndex = middleCalendarRowIndex;
                }
                else
                {
                    return middleCalendarRowIndex;
                }
            }

            return -1;
        }

        private static CalendarRow GetNearestRow(CalculatedCalendar calendar, DateTime date)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }
            
            if (date <= calendar.StartTime)
            {
                return calendar.StartRow;
            }

            if (date > calendar.EndTime)
            {
                return calendar.EndRow;
            }

            return null;
        }

        /// <summary>
        /// Elapsed minutes minus the gap minutes booked between the two rows' windows. Any part of
        /// toDate past its row's end is subtracted, and any part of fromDate past its row's end is
        /// added back, since that gap is not yet in the row's running total. E.g. Mon 9-17 (0) and
        /// Tue 9-17 (960): Mon 16:00 to Tue 10:00 gives 1080 - 960 = 120; Mon 18:00 to Tue 10:00
        /// gives 960 - 960 + 60 = 60.
        /// </summary>
        private static double GetWorkingMinutes(DateTime fromDate, DateTime toDate, CalendarRow startRow, CalendarRow endRow)
        {
            if (startRow == null)
            {
                throw new ArgumentNullException(nameof(startRow));
            }
            if (endRow == null)
            {
                throw new ArgumentNullException(nameof(endRow));
            }
            return (toDate - fromDate).TotalMinutes
                   - (endRow.NonBusinessMinutes - startRow.NonBusinessMinutes)
                   - (toDate > endRow.EndTime ? (toDate - endRow.EndTime).TotalMinutes : 0)
                   + (fromDate > startRow.EndTime ? (fromDate - startRow.EndTime).TotalMinutes : 0);
        }

        /// <summary>
        /// BusinessDays equals the row's index, so the difference counts the windows that end after
        /// the from-point and at or before the to-point.
        /// </summary>
        private static int GetBusinessDays(CalendarRow startRow, CalendarRow endRow)
        {
            if (startRow == null)
            {
                throw new ArgumentNullException(nameof(startRow));
            }
            if (endRow == null)
            {
                throw new ArgumentNullException(nameof(endRow));
            }

            return endRow.BusinessDays - startRow.BusinessDays;
        }

        /// <summary>
        /// Walks every day of [Start, End) and asks the accessor for that day's working time range,
        /// skipping days where it is empty. Each kept day becomes a row whose totals cover only the
        /// earlier rows.
        /// </summary>
        private CalculatedCalendar CalculateCalendar(CustomCalendar calendar)
        {
            DateTime AddTimeRange(DateTime date, TimeOfDay time)
            {
                return date.AddHours(time.Hour).AddMinutes(time.Minute);
            }

            var accessor = new CustomCalendarAccessor(calendar, Start, End);
            // The number of days in the window is an upper bound on the number of rows.
            var rows = new List<CalendarRow>((End - Start).Days);
            // Sums minutes: the gaps from each window's end to the next window's start.
            var totalNonBusinessHours = 0;
            CalendarRow previousRow = null;
            var businessDays = 0;
            var businessTime = TimeSpan.Zero;
            for (var currentDate = Start; currentDate < End; currentDate = currentDate.AddDays(1))
            {
                var timeRange = accessor.GetWorkingTimeRange(currentDate);
                if (!timeRange.IsEmpty)
                {
                    var startTime = AddTimeRange(currentDate, timeRange.Left);
                    var endTime = AddTimeRange(currentDate, timeRange.Right);
                    if (previousRow != null)
                    {
                        // The gap is booked on the new row, so a row's NonBusinessMinutes is all
                        // gap time before its start; e.g. Mon 9-17 followed by Tue 9-17 gives Tue
                        // 960.
                        totalNonBusinessHours += (int)(startTime - previousRow.EndTime).TotalMinutes;
                        // Back-filling the previous row links neighbours for the searches. The
                        // last row keeps DateTime.MaxValue in both fields, so the searches treat
                        // it as open-ended.
                        previousRow.NextStart = startTime;
                        previousRow.NextEnd = endTime;
                    }
                    // BusinessDays and BusinessTime are taken before they are incremented, so they
                    // equal the row's index and the working time of all earlier rows.
                    var row = new CalendarRow(startTime, endTime, DateTime.MaxValue, DateTime.MaxValue, totalNonBusinessHours, businessDays, businessTime);
                    rows.Add(row);
                    previousRow = row;
                    ++businessDays;
                    businessTime += endTime - startTime;
                }
            }
            
            // A calendar with no working day yields null, because CalculatedCalendar rejects an
            // empty row list.
            return rows.Count == 0 ? null : new CalculatedCalendar(rows);
        }

        /// <summary>
        /// The name lookup runs at call time and can throw there. The ranges themselves are
        /// produced lazily, newest first.
        /// </summary>
        public IEnumerable<DateTimeRange> GetLastWorkingRanges(string calendarName, DateTime lastDate)
        {
            var calendar = GetCalculatedCalendar(calendarName);
            return calendar == null ? Enumerable.Empty<DateTimeRange>() : GetLastWorkingRangesIterator(lastDate, calendar);
        }

        private static IEnumerable<DateTimeRange> GetLastWorkingRangesIterator(DateTime lastDate, CalculatedCalendar calendar)
        {
            if (calendar == null)
            {
                yield break;
            }

            var rowIndex = GetRowIndex(calendar, lastDate);
            if (rowIndex < 0)
            {
                if (lastDate < calendar.StartTime)
                {
                    yield break;
                }
                rowIndex = calendar.EndIndex;
            }

            var lastIndexedRow = calendar.Rows[rowIndex];
            // The newest window is cut at lastDate when lastDate falls inside it; when lastDate is
            // in the gap after it, the full window is returned.
            var lastWorkingTime = lastIndexedRow.EndTime > lastDate ? lastDate : lastIndexedRow.EndTime;
            // The walk goes back to row 0, so an enumeration that is never stopped yields every
            // earlier window.
            for (var index = rowIndex; index >= 0; --index)
            {
                var row = calendar.Rows[index];
                var endTime = index == rowIndex ? lastWorkingTime : row.EndTime;
                yield return new DateTimeRange(row.StartTime, endTime);
            }
        }

        /// <summary>
        /// Consumes the newest-first ranges, clipping the one that straddles fromDate and stopping
        /// at the first that ends at or before it. The list is then reversed to oldest-first.
        /// </summary>
        public ReadOnlyCollection<DateTimeRange> GetWorkingRanges(string calendarName, DateTime fromDate, DateTime toDate)
        {
            var result = new List<DateTimeRange>();
            foreach (var range in GetLastWorkingRanges(calendarName, toDate))
            {
                if (range.Left > fromDate)
                {
                    result.Add(range);
                }
                else if (range.Right > fromDate)
                {
                    result.Add(new DateTimeRange(fromDate, range.Right));
                }
                else
                {
                    break;
                }
            }

            result.Reverse();
            return result.AsReadOnly();
        }

        /// <summary>
        /// Midnight lands in the row of the latest window starting at or before it, so the day
        /// counts if that window starts on it or the next one does. E.g. Tue 00:00 finds Monday's
        /// row, whose NextStart of Tue 09:00 is on Tuesday.
        /// </summary>
        public bool IsBusinessDay(DateTime time, CustomCalendar customCalendar)
        {
            if (customCalendar == null)
            {
                throw new ArgumentNullException(nameof(customCalendar));
            }
            var calculatedCalendar = GetCalculatedCalendar(customCalendar);
            if (calculatedCalendar == null)
            {
                return false;
            }
            var date = time.Date;
            var range = GetRow(calculatedCalendar, date);
            return range.StartTime.Date == date || range.NextStart.Date == date;
        }

        /// <summary>
        /// True only inside a window's [StartTime, EndTime); a time in the gap after a window, or
        /// before the first window, gives false.
        /// </summary>
        public bool IsBusinessTime(DateTime time, CustomCalendar customCalendar)
        {
            if (customCalendar == null)
            {
                throw new ArgumentNullException(nameof(customCalendar));
            }
            var calculatedCalendar = GetCalculatedCalendar(customCalendar);
            if (calculatedCalendar == null)
            {
                return false;
            }
            var range = GetRow(calculatedCalendar, time);
            return range.StartTime <= time && time < range.EndTime;
        }

        public DateTime AddBusinessInterval(DateTime date, DateTimePeriod interval, CustomCalendar calendar)
        {
            return AddBusinessInterval(date, interval.Frequency, interval.Length, calendar);
        }

        /// <summary>
        /// A date at or after the last window's end returns that window's start, whatever the sign
        /// of value. Days shift whole business days and keep the time of day, while Minutes and
        /// Hours shift by business time.
        /// </summary>
        public DateTime AddBusinessInterval(DateTime date, Frequency frequency, int value, CustomCalendar customCalendar)
        {
            if (!IsFrequencyWithinRange(frequency))
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), SupportedFrequenciesMessage);
            }
            if (customCalendar == null)
            {
                throw new ArgumentNullException(nameof(customCalendar));
            }
            var calendar = GetCalculatedCalendar(customCalendar);
            if (calendar == null)
            {
                return date;
            }

            if (date >= calendar.EndTime)
            {
                return calendar.EndRow.StartTime;
            }

            return frequency == Frequency.Days ? AddBusinessDays(date, value, calendar) : AddBusinessTime(date, GetTimeSpan(frequency, value), calendar);
        }

        /// <summary>
        /// E.g. rows Mon, Tue, Wed at 9-17: Mon 10:00 plus 2 takes reference Tue 00:00, finds row 0
        /// (Mon ended before it), then 0 + 2 gives Wed 10:00.
        /// </summary>
        private DateTime AddBusinessDays(DateTime date, int days, CalculatedCalendar calendar)
        {
            if (days == 0)
            {
                return date;
            }
            
            // A forward move counts from the next midnight, so the current day's window is not
            // counted as one of the added days.
            var referenceDate = days > 0 ? date.Date.AddDays(1) : date.Date;
            var startIndex = GetRowIndexByEnd(calendar, referenceDate);
            // With days < 0, the +1 starts the count from the day's own row, the first one ending
            // after midnight; e.g. Wed 10:00 minus 1 finds Tue's row (1), steps to 2, then to 1,
            // giving Tue 10:00.
            var dataIndex = startIndex >= calendar.EndIndex ? calendar.EndIndex : startIndex + (days < 0 ? 1 : 0);
            dataIndex += days;
            CalendarRow newRow;
            // Targets past either end are clamped to the first or last row.
            if (dataIndex > calendar.EndIndex)
            {
                newRow = calendar.EndRow;
            }
            else if (dataIndex < calendar.StartIndex)
            {
                newRow = calendar.StartRow;
            }
            else
            {
                newRow = calendar.Rows[dataIndex];
            }

            // The input's time of day is kept on the target row's date, even if it falls outside
            // that day's window.
            return newRow.StartTime.Date + date.TimeOfDay;
        }

        /// <summary>
        /// Moves the date to the next window's start if it sits in a gap, turns it into a position
        /// on the running business-time line, adds time, and finds the row holding the new
        /// position. E.g. Mon 9-17 and Tue 9-17: Mon 15:00 plus 4 h gives 6 h + 4 h = 10 h, which
        /// falls in Tue's row (from 8 h), so the result is Tue 11:00.
        /// </summary>
        private DateTime AddBusinessTime(DateTime date, TimeSpan time, CalculatedCalendar calendar)
        {
            var currentIndex = GetRowIndexByEnd(calendar, date);
            // currentIndex is the last window ended at or before date, or -1, so startIndex is the
            // first window not yet ended.
            var startIndex = currentIndex >= calendar.EndIndex ? calendar.EndIndex : currentIndex + 1;
            var startTime = calendar.Rows[startIndex].StartTime;
            var effectiveCurrentTime = startTime < date ? date : startTime;
            CalendarRow actualRow;
            TimeSpan calculatedActualTimeSpan;
            if (time == TimeSpan.Zero)
            {
                actualRow = calendar.Rows[startIndex];
                // A zero span only snaps the date to working time: a date inside a window is kept,
                // and a date in a gap moves to the next window's start.
                calculatedActualTimeSpan = effectiveCurrentTime.TimeOfDay - actualRow.StartTime.TimeOfDay; 
            }
            else
            {
                var timeMax = calendar.Rows[startIndex].BusinessTime + (effectiveCurrentTime - startTime) + time;
                // Forward moves search from the starting row onward; backward moves search from
                // the first row up to it.
                var leftRowIndex = time > TimeSpan.Zero ? startIndex : calendar.StartIndex;
                var rightRowIndex = time < TimeSpan.Zero ? startIndex : calendar.EndIndex;
                var actualRowIndex = GetRowIndexByBusinessTime(calendar, timeMax, leftRowIndex, rightRowIndex);
                actualRow = calendar.Rows[actualRowIndex];
                calculatedActualTimeSpan = timeMax - actualRow.BusinessTime;
            }

            var newDate = actualRow.StartTime.Add(calculatedActualTimeSpan);
            // Clamping keeps the result inside the found window, so overshooting the last window
            // gives its end and undershooting the first gives its start.
            if (newDate <= actualRow.StartTime)
            {
                return actualRow.StartTime;
            }

            if (newDate >= actualRow.EndTime)
            {
                return actualRow.EndTime;
            }

            return newDate;
        }

        /// <summary>
        /// Binary search, within the given bounds clipped to the array, for the row whose running
        /// BusinessTime is at most span while the next row's exceeds it. The last row takes every
        /// larger span. When nothing matches, e.g. for a negative span, the calendar's first index
        /// is returned.
        /// </summary>
        private static int GetRowIndexByBusinessTime(CalculatedCalendar calendar, TimeSpan span, int leftBoundary = -1,
            int rightBoundary = Int32.MaxValue)
        {
            if (calendar == null)
            {
                throw new ArgumentNullException(nameof(calendar));
            }

            var leftCalendarRowIndex = leftBoundary > calendar.StartIndex ? leftBoundary : calendar.StartIndex;
            var rightCalendarRowIndex = rightBoundary < calendar.EndIndex ? rightBoundary : calendar.EndIndex;
            var seekIndex = -1;
            do
            {
                var middleCalendarRowIndex = leftCalendarRowIndex + (rightCalendarRowIndex - leftCalendarRowIndex) / 2;
                if (middleCalendarRowIndex == seekIndex)
                {
                    middleCalendarRowIndex = middleCalendarRowIndex == leftCalendarRowIndex ? rightCalendarRowIndex : leftCalendarRowIndex;
                }

                seekIndex = middleCalendarRowIndex;
                if (span >= calendar.Rows[middleCalendarRowIndex].BusinessTime)
                {
                    if (middleCalendarRowIndex == calendar.EndIndex
                        || span < calendar.Rows[middleCalendarRowIndex + 1].BusinessTime)
                    {
                        return middleCalendarRowIndex;
                    }
                    leftCalendarRowIndex = middleCalendarRowIndex;
                }
                else
                {
                    rightCalendarRowIndex = middleCalendarRowIndex;
                }
            } while (leftCalendarRowIndex != rightCalendarRowIndex);

            return calendar.StartIndex;
        }

        /// <summary>
        /// TimeSpan constructors carry over a unit that overflows, e.g. 90 minutes become 1 h 30
        /// min; negative values give negative spans.
        /// </summary>
        private TimeSpan GetTimeSpan(Frequency frequency, int value)
        {
            switch (frequency)
            {
                case Frequency.Seconds:
                    return new TimeSpan(0, 0, value);
                case Frequency.Minutes:
                    return new TimeSpan(0, value, 0);
                case Frequency.Hours:
                    return new TimeSpan(value, 0, 0);
                case Frequency.Days:
                    return new TimeSpan(value, 0, 0, 0);
                default:
                    throw new InvalidOperationException($"Unsupported frequency: {frequency}.");
            }
        }

        /// <summary>
        /// One working window per business day. NextStart and NextEnd copy the following row's
        /// window and stay DateTime.MaxValue on the last row. The remaining fields are running
        /// totals, up to this row's start, of gap minutes, earlier windows and earlier working
        /// time.
        /// </summary>
        private sealed class CalendarRow
        {
            public CalendarRow(DateTime startTime, DateTime endTime, DateTime nextStart, DateTime nextEnd, int nonBusinessMinutes, int businessDays, TimeSpan businessTime)
            {
                StartTime = startTime;
                EndTime = endTime;
                NextStart = nextStart;
                NextEnd = nextEnd;
                NonBusinessMinutes = nonBusinessMinutes;
                BusinessDays = businessDays;
                BusinessTime = businessTime;
            }

            public DateTime StartTime { get; }
            public DateTime EndTime { get; }
            public DateTime NextStart { get; set; }
            public DateTime NextEnd { get; set; }
            public int NonBusinessMinutes { get; }
            public int BusinessDays { get; }
            public TimeSpan BusinessTime { get; }
        }

        /// <summary>
        /// Holds a non-empty, time-ordered copy of the rows and caches the first and last rows.
        /// StartTime is the first window's start and EndTime is the last window's end.
        /// </summary>
        private sealed class CalculatedCalendar
        {
            public CalculatedCalendar(ICollection<CalendarRow> rows)
            {
                if (rows == null)
                {
                    throw new ArgumentNullException(nameof(rows));
                }
                if (rows.Count == 0)
                {
                    throw new ArgumentException(@"Collection is empty.", nameof(rows));
                }

                Rows = rows.ToArray();
                StartIndex = 0;
                EndIndex = Rows.Length - 1;
                StartRow = Rows[StartIndex];
                EndRow = Rows[EndIndex];
            }

            public CalendarRow[] Rows { get; }
            public int StartIndex { get; }
            public int EndIndex { get; }
            public CalendarRow StartRow { get; }
            public CalendarRow EndRow { get; }
            public DateTime StartTime => StartRow.StartTime;
            public DateTime EndTime => EndRow.EndTime;
        }
    }
}
