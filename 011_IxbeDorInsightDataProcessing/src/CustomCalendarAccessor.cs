/*
 * Answers which time range of a given day is working time for one custom calendar. The lookup
 * takes the first match among the calendar's per-date exceptions, the temporary schedules covering
 * the date, and the normal per-weekday schedule, and falls back to an empty range. Temporary
 * schedules are first rearranged into a sorted list of non-overlapping ranges. A forward-moving
 * cursor walks that list, so dates must be requested in non-decreasing order.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;


    /* There are three different schedules
     * 1.Exceptions:
     * If it is not empty this custom calendar is used.
     * Otherwise process Temp and Normal schedules .
     * 2.Temp
     * It is sorted by Date.
     * Created from CalendarStart, CalendarEnd and the customer's Temp Schedules.
     * Does not overlap, does not intersect.
     * 3.Normal
     * 7 time ranges, in case a time range is empty - not working day.
     */
    internal sealed class CustomCalendarAccessor
    {
        public CustomCalendarAccessor(CustomCalendar calendar, DateTime calendarStart, DateTime calendarFinish)
        {
            this.Calendar = calendar ?? throw new ArgumentNullException(nameof(calendar));
            this.HasExceptions = this.Calendar.Exceptions.Any();
            this.TempSchedules = new TempSchedulesAccessor(this.Calendar.TempSchedules, calendarStart, calendarFinish);
        }


        private TempSchedulesAccessor TempSchedules { get; }

        private CustomCalendar Calendar { get; }

        private bool HasExceptions { get; }


        public TimeRange GetWorkingTimeRange(DateTime date)
        {
            // A found exception or temp schedule ends the chain even when it holds an empty range,
            // so that date is non-working instead of falling back to the weekly schedule.
            return this.GetFromExceptions(date) ??
                   this.GetFromTempSchedule(date) ??
                   this.GetFromSchedule(date) ?? EmptyTimeRange;
        }

        private TimeRange? GetFromExceptions(DateTime date)
        {
            // A date present with a null value yields an empty range; an absent date yields null,
            // so the next source is tried.
            return this.HasExceptions && this.Calendar.Exceptions.TryGetValue(date, out var result) ?
                        result ?? new TimeRange() : default(TimeRange?);
        }

        private TimeRange? GetFromTempSchedule(DateTime date)
        {
            var tempSchedule = this.TempSchedules.GetTempSchedule(date);
            // Within a temp schedule, a weekday without a range is non-working rather than taken
            // from the normal schedule.
            return tempSchedule != null ? (tempSchedule.Schedule[date.DayOfWeek] ?? new TimeRange()) : default(TimeRange?);
        }

        private TimeRange? GetFromSchedule(DateTime date)
        {
            return this.Calendar.Schedule[date.DayOfWeek];   
        }


        // Cannot be null
        private static readonly TimeRange EmptyTimeRange = new TimeRange();



        private sealed class TempSchedulesAccessor
        {
            public TempSchedulesAccessor(IList<TempSchedule> schedules, DateTime calendarStart, DateTime calendarFinish)
            {
                if (schedules == null)
                {
                    throw new ArgumentNullException(nameof(schedules));
                }

                this.CalendarStart = calendarStart;
                this.CalendarFinish = calendarFinish;

                // Each schedule, in input order, is inserted into every gap between entries
                // already placed, clipped to that gap. Earlier schedules win where ranges overlap,
                // and a later one may be split into several clones. Example: with [10,20) placed,
                // inserting [5,25) adds [5,10) at gap 0 and then [20,25) at the end, giving three
                // entries.
                this.SortedTempSchedule = new List<TempSchedule>();
                foreach (var schedule in schedules)
                {
                    for (int i = 0; i <= this.SortedTempSchedule.Count; i++)
                    {
                        var leftRange = (i - 1 >= 0) ? this.SortedTempSchedule[i - 1].DateRange : default(DateTimeRange?);
                        var rightRange = (i < this.SortedTempSchedule.Count) ? this.SortedTempSchedule[i].DateRange : default(DateTimeRange?);
                        var range = this.GetRange(leftRange, rightRange, schedule.DateRange);
                        if (range != null)
                        {
                            var insertSchedule = schedule.Clone();
                            insertSchedule.DateRange = range.Value;
                            // The extra increment skips the gap right after the inserted piece.
                            // That gap cannot take more of the same schedule, because the piece
                            // already reaches either the schedule's end or the next entry's start.
                            this.SortedTempSchedule.Insert(i++, insertSchedule);
                        }
                    }
                }

                this.HasTempSchedules = this.SortedTempSchedule.Any();
                if (this.HasTempSchedules)
                {
                    this.CurrentTempSchedule = this.SortedTempSchedule[0];
                    this.FirstTempDate = this.SortedTempSchedule[0].DateRange.Left ?? DateTime.MinValue;
                    this.LastTempDate = this.SortedTempSchedule[this.SortedTempSchedule.Count - 1].DateRange.Right ?? DateTime.MaxValue;
                }
            }


            private bool HasTempSchedules { get; }

            private TempSchedule CurrentTempSchedule { get; set; }

            private int CurrentTempScheduleIndex { get; set; }

            private List<TempSchedule> SortedTempSchedule { get; }

            private DateTime FirstTempDate { get; }

            private DateTime LastTempDate { get; }

            private DateTime CalendarStart { get; }

            private DateTime CalendarFinish { get; }


            private DateTimeRange? GetRange(DateTimeRange? leftRange, DateTimeRange? rightRange, DateTimeRange insertRange)
            {
                // Open ends of the inserted range become the calendar bounds. The result is pushed
                // right past the left neighbour's end and cut at the right neighbour's start, and
                // is null when nothing remains.
                var start = insertRange.Left ?? this.CalendarStart;
                var finish = insertRange.Right ?? this.CalendarFinish;
                var left = (leftRange != null && start < leftRange.Value.Right) ?
                           leftRange.Value.Right : start;
                var right = (rightRange != null && finish > rightRange.Value.Left) ?
                           rightRange.Value.Left : finish;
                return (left < right) ? new DateTimeRange(left, right) : default(DateTimeRange?);
            }

            public TempSchedule GetTempSchedule(DateTime date)
            {
                // Dates outside the span from the first entry's start to the last entry's end
                // never match. Ranges are half-open, so the last end itself is excluded.
                if (!this.HasTempSchedules ||
                    date < this.FirstTempDate ||
                    date >= this.LastTempDate ||
                    this.CurrentTempSchedule == null)
                {
                    return null;
                }

                if (date >= (this.CurrentTempSchedule.DateRange.Left ?? date) &&
                    date < (this.CurrentTempSchedule.DateRange.Right ?? date))
                {
                    return this.CurrentTempSchedule;
                }

                // When the date is past the current entry, the cursor advances and retries
                // recursively. A date before the current entry's start returns null without moving
                // the cursor back.
                if (date >= (this.CurrentTempSchedule.DateRange.Right ?? date))
                {
                    if (++this.CurrentTempScheduleIndex < this.SortedTempSchedule.Count)
                    {
                        this.CurrentTempSchedule = this.SortedTempSchedule[this.CurrentTempScheduleIndex];
                        return this.GetTempSchedule(date);
                    }
                }

                return null;
            }
        }
    }
}
