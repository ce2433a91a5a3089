/*
 * Hands out one cached ProjectCalendars per project id, created on the first request, and gives
 * them access to custom calendars and their last-modified times in each tenant's storage. Storage
 * is reached through an InsightServiceProvider resolved from the WebServiceProvider on first use.
 * Update and delete notifications return at once. On a background task the calendar's descriptor
 * is looked up, and the change is applied in parallel to every cached ProjectCalendars of the same
 * tenant.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxbeDor.Insight.DataService.Code.InsightService;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using System.Collections.Concurrent;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using WcfDataService.Code;

namespace IxbeDor.Insight.DataService.Code
{
	/// <summary>
	/// Provides all calendars used in project,
	/// loads calendar from storage on demand and caches it.
	/// If calendar is updated in storage, it updates cached value automatically.
	/// </summary>
	internal sealed class CalculatedCalendarProvider : ICalendarProvider, ICalculatedCalendarUpdater
	{
		private LogWriter Log { get; } = LogWriter.Create(DataProcessingModel.LoggerType, false);

		private ConcurrentDictionary<Guid, ProjectCalendars> Calendars { get; } = new ConcurrentDictionary<Guid, ProjectCalendars>();

		public CalculatedCalendarProvider(WebServiceProvider services)
		{
			Services = services ?? throw new ArgumentNullException(nameof(services));
			// Deferred so the InsightServiceProvider is resolved from Services only when storage
			// is first needed, not while this provider is being constructed.
			ServiceProviderLazy = Lazy.Create(() => Services.GetRequiredService<InsightServiceProvider>());
		}

		public WebServiceProvider Services { get; }

		private Lazy<InsightServiceProvider> ServiceProviderLazy { get; }

		private InsightServiceProvider ServiceProvider => ServiceProviderLazy.Value;

		public ProjectCalendars GetProjectCalendars(Project project)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}
			// The first call for a project id builds its ProjectCalendars with this provider as
			// its calendar source; later calls with the same id reuse that entry.
			return Calendars.GetOrAdd(project.Id, () => ProjectCalendars.Create(this, project, Log));
		}

		public DateTime GetCalendarLastModifiedTime(ObjectId calendarId, string tenantId)
		{
			return ServiceProvider.GetStorage(tenantId).GetLastModifiedTime( calendarId.Id, "Calendar");
		}

		public CustomCalendar GetCustomCalendar(ObjectId calendarId, string tenantId)
		{
			var calendarObject = ServiceProvider.GetStorage(tenantId)
				.LoadDocument<CalendarObject>(calendarId.Id, calendarId.Name);
			return CustomCalendarConverter.ToCustomCalendar(calendarObject);
		}

		public void UpdateCalendar(Guid id, string tenantId)
		{
			RunForAllCalendars(id, tenantId, (calendars, objectId) => calendars.UpdateCalendar(objectId));
		}

		public void DeleteCalendar(Guid id, string tenantId)
		{
			RunForAllCalendars(id, tenantId, (calendars, objectId) => calendars.DeleteCalendar(objectId));
		}

		private void RunForAllCalendars(Guid id, string tenantId, Action<ProjectCalendars, ObjectId> action)
		{
			Task.Run(() =>
			{
				try
				{
					var descripor = ServiceProvider.GetStorage(tenantId).GetDescriptor(id);
					var objectId = ObjectId.CustomCalendar(descripor.Id, descripor.Name);
					// The tenant's cached calendars are copied to a list before the parallel loop
					// runs, and each one receives the same ObjectId built from the storage
					// descriptor.
					Parallel.ForEach(Calendars.Values.Where(item => item.IsFromTenant(tenantId)).ToReadOnlyList(), (calendar) => action(calendar, objectId));
				}
				catch (Exception exception) when (!CriticalExceptions.IsCriticalException(exception))
				{
					Log.PrintException(exception);
				}
			});
		}
	}
}
