/*
 * Converts a calendar object from the authentication core data into a CustomCalendar. Its main
 * schedule and its temporary schedules become per-weekday time ranges, and its exceptions become
 * date-to-range pairs. ToCustomCalendar drives the conversion, GetSchedule maps each weekday
 * interval through GetTimeRange, and GetTimeOfDay turns seconds from midnight into hours and
 * minutes.
 */
using IxbeDor.Insight.Common;
using AC = IxbeDor.Insight.DataDefs.AuthenticationCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public static class CustomCalendarConverter
    {
        private const int SecondsPerDay = 24 * 60 * 60;

        public static CustomCalendar ToCustomCalendar(this AC.CalendarObject source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            // A closed exception day maps to a null range. An open day whose interval is null also
            // maps to null, because GetTimeRange returns null for it.
            return new CustomCalendar(ObjectId.Create(source, ObjectType.CustomCalendar), null)
            {
                Schedule =
                {
                    GetSchedule(source.MainSchedule)
                },
                TempSchedules =
                {
                    source.TempSchedules.Select(item => new
                        {
                            item,
                            bms = GetSchedule(item)
                        })
                        .Select(a => new
                        {
                            a.item,
                            schedule = a.bms,
                            range = new DateTimeRange(a.item.From, a.item.To)
                        })
                        .Select(a => new TempSchedule(a.range, a.schedule))
                },
                Exceptions =
                {
                    source.Exceptions.Select(item => new
                        {
                            item,
                            schedule = item.Closed ? null : GetTimeRange(item.TimeInterval)
                        })
                        .Select(a => Pair.Create(a.item.Date, a.schedule))
                },
                LastModificationDate = source.LastModificationDate
            };

        }

        private static IEnumerable<KeyValuePair<DayOfWeek, TimeRange?>> GetSchedule(AC.CalendarSchedule schedule)
        {
            // A null main schedule or a null temporary schedule makes the whole conversion throw.
            if (schedule == null)
                throw new ArgumentNullException(nameof(schedule));
            return Pair.ChangeValueType(
                schedule.DayOfWeekIntervals,
                GetTimeRange);
        }

        private static TimeRange? GetTimeRange(AC.TimeInterval interval)
        {
            if (interval == null)
                return null;
            // A missing From means midnight. A missing To means 86399 seconds, which becomes 23:59
            // once the seconds are dropped.
            return new TimeRange(
                GetTimeOfDay(interval.From ?? 0),
                GetTimeOfDay(interval.To ?? SecondsPerDay - 1));
        }

        private static TimeOfDay GetTimeOfDay(int seconds)
        {
            var timeSpan = TimeSpan.FromSeconds(seconds);
            // Seconds are truncated. Values of a day or more wrap, so 90000 seconds (one day and
            // one hour) gives 01:00.
            return new TimeOfDay(timeSpan.Hours, timeSpan.Minutes);
        }
    }
}
