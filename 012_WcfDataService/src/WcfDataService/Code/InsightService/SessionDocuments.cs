/*
 * Holds a per-session snapshot of the tenant documents needed to build a project. The constructor
 * reads everything once from the given storage: themes keyed by id, the user's theme, date-time
 * format, formats, driver groups and financial-year start months. Formats are reduced to one per
 * name. UpdateTheme can later switch the theme, using only the themes cached here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using log4net;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.InsightService
{
	using Code.InsightService;

	/// <summary>
	/// Class stores all user's documents which needed to create project.
	/// </summary>
	public sealed class SessionDocuments
	{
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SessionDocuments));
		private readonly Dictionary<Guid, DashboardTheme> _userThemes;

		public SessionDocuments(Session session, IReadDocumentStorage cache)
		{
			if (cache == null)
				throw new ArgumentNullException("cache");
			Session = session;
			// ToDictionary throws if two themes share an id.
			_userThemes = cache.GetAllDocuments<DashboardTheme>().ToDictionary(d => d.Id);
			Theme = session.User.GetTheme(_userThemes);
			DateTimeFormat = session.User.GetDefaultDateTimeFormat(cache.GetAllDocuments<DateTimeFormat>().ToList());
			Formats = GetFormats(cache);
			DriverGroups = cache.GetAllDocuments<GlobalDriverGroup>().ToList();

			var financialYear = cache.LoadOrCreateDocument<FinancialYear>();
			 
			// Maps calendar id to start month; duplicate calendar ids throw here.
			var dict = financialYear.YearsStarts.ToDictionary(item => item.CalendarId, item => item.Month);
			// A start month supplied by the query is added under its own fixed key; Add throws if
			// that key is already present.
			if (session.User.FinancialYearStartFromQuery is { } queryStartMonth)
				dict.Add(FinancialYear.FinancialYearStartQueryId, queryStartMonth);
			FinancialYearStarts = dict.AsReadOnly();

			// Falls back to the built-in default when the configured default calendar id has no
			// entry.
			DefaultFinancialYearStart = FinancialYearStarts.TryGetValue(financialYear.DefaultFinanicalYearStartId, out var defaultStart) 
					? defaultStart : FinancialYear.DefaultFinancialYearStart;
		}

		public Session Session { get; }

		public DashboardTheme Theme { get; set; }

		public DateTimeFormat DateTimeFormat { get; }

		public FormatCollection Formats { get; }

		public List<GlobalDriverGroup> DriverGroups { get; }

		public IReadOnlyDictionary<Guid, int> FinancialYearStarts { get; }

		public int DefaultFinancialYearStart { get; }


		/// <summary>
		/// Checks if there are documents with repeated name.
		/// If yes the first one will be returned to user.
		/// </summary>
		private static FormatCollection GetFormats(IReadDocumentStorage storage)
		{
            if (storage == null)
				throw new ArgumentNullException("storage");

			////group documents by the name
			var groupedFormats = storage.GetAllDocuments<Format>().GroupBy(format => format.Name);

			// Each name group gives up only its first format; for example, three formats named
			// "Money" become one.
			return new FormatCollection(groupedFormats.SelectMany(grouping => TakeFirstFormat(grouping)));
		}

		private static IEnumerable<Format> TakeFirstFormat(IGrouping<string, Format> grouping)
		{
			var isFirst = true;
			foreach (var format in grouping)
			{
				if (isFirst)
				{
					isFirst = false;
					yield return format;
				}
				else
				{
                    _logger.WarnFormat("There are several formats with the same name: {0}. First one was selected.",
						grouping.Key);
					// Stops after the second item, so each duplicated name logs one warning no
					// matter how many copies it has.
					break;
				}
			}
		}

		public void UpdateTheme(ProjectStorageHolder project)
		{
			// Reads the project's theme stored under the Guid.Empty key. The theme changes only if
			// that id is one of the cached user themes; otherwise the current theme is kept.
			if (project.Work.LoadOrCreateDocument<IxbeDor.Insight.DataDefs.DocumentModels.Configuration.SolutionConfiguration>().Configuration.ProjectThemes
					.TryGetValue(Guid.Empty, out var newThemeId))
			{
				if (_userThemes.ContainsKey(newThemeId))
				{
					Theme = Session.User.GetTheme(_userThemes, newThemeId);
				}
			}
		}
	}
}
