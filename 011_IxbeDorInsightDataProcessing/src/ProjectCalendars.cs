/*
 * Keeps the calculated form of custom calendars for one project database. A cache of summaries
 * keyed by calendar id is filled on demand, either from the stored copy or by recalculating from
 * the calendar provider. Each id has its own lock object, so loading, recalculating and saving one
 * calendar is serialized while different calendars proceed in parallel. A stored copy is reused
 * only when its change stamp equals the provider's. Otherwise the per-day rows are rebuilt over
 * the fixed date span and saved, and only the summary is kept in memory.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DBCore;

    public sealed class ProjectCalendars
    {
        private ProjectCalendars(ICalendarProvider calendarProvider, ConnectionInformation connection, LogWriter log = null)
        {
            this.CalendarProvider = calendarProvider ?? throw new ArgumentNullException(nameof(calendarProvider));
            this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            this.Log = log;
        }


        private ConcurrentDictionary<ObjectId, object> SyncRoots { get; } = new ConcurrentDictionary<ObjectId, object>();

        private ConcurrentDictionary<ObjectId, CalculatedCalendar> Calendars { get; } = new ConcurrentDictionary<ObjectId, CalculatedCalendar>();

        private ICalendarProvider CalendarProvider { get; }

        private ConnectionInformation Connection { get; }

        private LogWriter Log { get; }
        /// <summary>
        /// A null tenant is treated as empty here and in IsFromTenant, so null and empty tenant ids
        /// match.
        /// </summary>
        private string TenantId => this.Connection.TenantId ?? string.Empty;

        private static DateTime CalendarStart { get; } = StorageSchemaDefinition.DatesTimesFirstDate;

        private static DateTime CalendarEnd { get; } = StorageSchemaDefinition.DatesLastDate;

        private static DateTime DateAfterCalendarEnd { get; } = CalendarEnd.AddDays(1);

        /// <summary>
        /// Sentinel non-business row one day past the span, with zero counts. It is the next start
        /// for days after the last business day, and it stands in for the first and last business
        /// day when there is none.
        /// </summary>
        private static CalculatedCalendarRow VirtualDayAfterLastCalendarDay { get; } = new CalculatedCalendarRow(default(DateTime), false, DateAfterCalendarEnd, DateAfterCalendarEnd, DateAfterCalendarEnd, 0, 0, 0, 0);


        public static ProjectCalendars Create(ICalendarProvider provider, Project project, LogWriter log = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            return new ProjectCalendars(provider, project.DeployConnection, log);
        }

        public void UpdateCalendar(ObjectId calendarId)
        {
            lock (this.GetCalendarSyncRoot(calendarId))
            {
                // Removing first makes concurrent GetCalendar calls miss the cache and wait on the
                // same lock until the fresh value is added.
                this.Calendars.TryRemove(calendarId, out var _);
                var calendar = this.LoadOrCalculateCalendar(calendarId);
                this.Calendars.TryAdd(calendarId, calendar);
            }
        }

        public void DeleteCalendar(ObjectId calendarId)
        {
            lock (this.GetCalendarSyncRoot(calendarId))
            {
                this.Calendars.TryRemove(calendarId, out var _);
                CalculatedCalendarDataAccess.DeleteCalculatedCalendar(this.Connection, calendarId, this.Log);
            }
            // The lock object is dropped after the lock is released; a later call for the same id
            // gets a new one.
            this.RemoveCalendarSyncRoot(calendarId);
        }

        public CalculatedCalendar GetCalendar(ObjectId calendarId)
        {
            if (this.Calendars.TryGetValue(calendarId, out var result))
            {
                return result;
            }
   
            lock (this.GetCalendarSyncRoot(calendarId))
            {
                // Check again it it still absent in a critical section
                if (this.Calendars.TryGetValue(calendarId, out result))
                {
                    return result;
                }
                var calendar = this.LoadOrCalculateCalendar(calendarId);
                this.Calendars.TryAdd(calendarId, calendar);
                return calendar;
            }
        }

        private CalculatedCalendar LoadOrCalculateCalendar(ObjectId calendarId)
        {
            var loadedCalendar = CalculatedCalendarDataAccess.LoadCalculatedCalendar(this.Connection, calendarId, this.Log);
            // The provider's stamp is also written into a recalculated summary, so the next load
            // of an unchanged calendar matches and skips recalculation.
            var lastModifiedTime = this.CalendarProvider.GetCalendarLastModifiedTime(calendarId, this.TenantId);
            if (loadedCalendar != null && loadedCalendar.LastModifiedTime == lastModifiedTime)
            {
                return loadedCalendar;
            }
            else
            {
                var (calendar, rows) = CalculateCalendar(this.CalendarProvider.GetCustomCalendar(calendarId, this.TenantId), CalendarStart, CalendarEnd, lastModifiedTime);
                CalculatedCalendarDataAccess.SaveCalculatedCalendar(this.Connection, calendar, rows, this.Log);
                return calendar;
            }
        }

        private static (CalculatedCalendar Calendar, IReadOnlyCollection<CalculatedCalendarRow> Rows) CalculateCalendar(
            CustomCalendar customCalendar, DateTime calendarStart, DateTime calendarFinish, DateTime lastModifiedTime)
        {
            DateTime AddTimeRange(DateTime date, TimeOfDay time) => date.AddHours(time.Hour).AddMinutes(time.Minute);
            var accessor = new CustomCalendarAccessor(customCalendar, calendarStart, calendarFinish);

            // Forward pass over each day from calendarStart up to but not including
            // calendarFinish. The Before fields hold running totals up to the previous day, and
            // the After fields include this day. Example: two business days followed by a
            // non-working day give working days before/after of 0/1, 1/2 and 2/2.
            var rows = new List<CalculatedCalendarRow>((int)(calendarFinish - calendarStart).Days);
            int workingDays = 0;
            int workingMinutes = 0;

            CalculatedCalendarRow firstBusinessDay = null;
            CalculatedCalendarRow lastBusinessDay = null;
            for (var day = calendarStart; day < calendarFinish; day = day.AddDays(1))
            {
                var tr = accessor.GetWorkingTimeRange(day);
                var start = AddTimeRange(day, tr.Left);
                var finish = AddTimeRange(day, tr.Right);
                bool isBusiness = !tr.IsEmpty;
                int nextWorkingDays = isBusiness ? 1 : 0;
                int nextWorkingMinutes = (int)(finish - start).TotalMinutes;
                var row = new CalculatedCalendarRow(day, isBusiness, start, finish, DateTime.MaxValue,
                    workingDays, workingDays + nextWorkingDays, workingMinutes, workingMinutes + nextWorkingMinutes);
                rows.Add(row);

                workingDays += nextWorkingDays;
                workingMinutes += nextWorkingMinutes;

                if (isBusiness)
                {
                    lastBusinessDay = row;
                }
            }
            
            var rowsLastIndex = rows.Count - 1;
            var nextBusinessDay = VirtualDayAfterLastCalendarDay;
            // Backward pass: each row's NextStart becomes the start of the nearest business day
            // strictly after it, because it is set before the current day is considered. After the
            // loop, firstBusinessDay is the earliest business row.
            for (var i = rowsLastIndex; i >= 0; i--)
            {
                var currentDay = rows[i];
                currentDay.NextStart = nextBusinessDay.StartTime;
                if (currentDay.IsBusiness)
                {
                    nextBusinessDay = currentDay;
                    firstBusinessDay = currentDay;
                }
            }

            // This calendar is invalid. Duration should be 0.
            if (firstBusinessDay == null || lastBusinessDay == null)
            {
                // With no business day at all, no day rows are saved. The summary's first start,
                // last start and last end then all fall on the day after the span.
                rows.Clear();
                firstBusinessDay = VirtualDayAfterLastCalendarDay;   
                lastBusinessDay = VirtualDayAfterLastCalendarDay;  
            }

            var calendar = new CalculatedCalendar(customCalendar.ObjectId, lastModifiedTime, firstBusinessDay.StartTime, lastBusinessDay.StartTime, lastBusinessDay.EndTime, workingDays, workingMinutes);
            return (calendar, rows.AsReadOnly());
        }

        public bool IsFromTenant(string tenantId)
        {
            return this.TenantId == (tenantId ?? string.Empty);
        }

        private object GetCalendarSyncRoot(ObjectId id)
        {
            // GetOrAdd returns the stored object when one exists, so every caller for an id locks
            // the same object while it is registered.
            return this.SyncRoots.GetOrAdd(id, new object());
        }

        private void RemoveCalendarSyncRoot(ObjectId id)
        {
            this.SyncRoots.TryRemove(id, out var _);
        }
    }
}
