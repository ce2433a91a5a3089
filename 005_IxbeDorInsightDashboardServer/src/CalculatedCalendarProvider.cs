/*
 * Serves calendar data through ICalendarProvider from a fixed set of custom calendars given at
 * construction and keyed by their ObjectId. Project calendars are built once per project id and
 * cached in a concurrent dictionary. Custom calendar lookups ignore the tenant id.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DashboardServer
{
    internal sealed class CalculatedCalendarProvider : ICalendarProvider
    {
        public CalculatedCalendarProvider(IEnumerable<CustomCalendar> customCalendars)
        {
            // ToDictionary throws on two calendars with the same ObjectId, so ids must be unique.
            CustomCalendars = customCalendars.ToDictionary(calendar => calendar.ObjectId);
        }

        private LogWriter Log { get; } = LogWriter.Create(typeof(DataLoad), false);

        private ConcurrentDictionary<Guid, ProjectCalendars> Calendars { get; } = new ConcurrentDictionary<Guid, ProjectCalendars>();

        private Dictionary<ObjectId, CustomCalendar> CustomCalendars { get; }

        public ProjectCalendars GetProjectCalendars(Project project)
        {
            if(project is null)
                throw new ArgumentNullException(nameof(project));
            // Under concurrent calls GetOrAdd may run the factory more than once, but only one
            // result is stored and returned for the id.
            return Calendars.GetOrAdd(project.Id, id => ProjectCalendars.Create(this, project, Log));
        }

        public DateTime GetCalendarLastModifiedTime(ObjectId calendarId, string tenantId)
        {
            // An unknown calendar id yields DateTime.MinValue.
            return CustomCalendars.GetValueOrDefault(calendarId)?.LastModificationDate ?? DateTime.MinValue;
        }

        public CustomCalendar GetCustomCalendar(ObjectId calendarId, string tenantId)
        {
            return CustomCalendars.GetValueOrDefault(calendarId);
        }
    }
}
