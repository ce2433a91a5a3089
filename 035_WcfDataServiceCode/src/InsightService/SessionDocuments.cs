/*
 * Bundles a session with settings drawn from the service cache when it is built: the user's
 * dashboard theme and default date-time format, plus lists of the cached formats and driver
 * groups.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code.InsightService
{
    public class SessionDocuments
    {
        public SessionDocuments(Session session, InsightServiceCache cache)
        {
            Session = session;
            Theme = session.User.GetTheme(cache.DashboardThemes);
            DateTimeFormat = session.User.GetDefaultDateTimeFormat(cache.DateTimeFormats.Values.ToList());
            // These lists are built once here, so entries added to or removed from the cache
            // afterwards do not show up in them.
            Formats = cache.Formats.Values.ToList();
            DriverGroups = cache.DriverGroups.Values.ToList();
        }

        public Session Session { get; private set; }
        public DashboardTheme Theme { get; private set; }
        public IxbeDor.Insight.DataDefs.AuthenticationCore.DateTimeFormat DateTimeFormat { get; private set; }
        public List<IxbeDor.Insight.DataDefs.AuthenticationCore.Format> Formats { get; private set; }
        public List<GlobalDriverGroup> DriverGroups { get; private set; }
    }
}
