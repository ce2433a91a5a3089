/*
 * A calendar lookup contract: calendars per project, and a custom calendar or its last-modified
 * time by id and tenant.
 */
using System;

namespace IxbeDor.Insight.DataProcessing
{
	public interface ICalendarProvider
	{
		ProjectCalendars GetProjectCalendars(Project project);
		DateTime GetCalendarLastModifiedTime(ObjectId calendarId, string tenantId);
		CustomCalendar GetCustomCalendar(ObjectId calendarId, string tenantId);
	}
}
