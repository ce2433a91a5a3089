/*
 * Replaces the file-and-mail step of BasicReport with a cache refresh. For each filter set chosen
 * by the inherited Distribute, it passes the schedule's report and user properties to
 * ProcessCacheReport under the auto session. When dimension values and a user filter are both
 * present, the values' ids are added to a cloned user-property map under the user filter's name.
 * Unlike the base version, it doesn't set Report.Filters or call base.Distribute.
 */
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;


namespace WcfDataService.Code.ReportGenerator
{
    internal class CacheReport : BasicReport
    {
        internal CacheReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition, AutoSession autoSession, WebServiceProvider serviceProvider, ReportEMailNotificationManager reportEmailNotificationManager, IFilePathSettings filePathSettings)
            : base(reportSchedule, projectDefinition, autoSession, serviceProvider, reportEmailNotificationManager, filePathSettings)
        {
        }
        protected override void GenerateAndDistribute(ICollection<DimensionFilterValue> dimensionValues)
        {
            LoginDataMap userProperties = _reportSchedule.UserProperties;

            if (dimensionValues != null && _reportSchedule.Report.ReportFilter.UserFilter != null)
            {
                // Deep-cloned so ids added for one value don't stay in the schedule's own map and
                // carry into the next call.
                userProperties = CloneUtils.DeepClone(_reportSchedule.UserProperties);

                // An existing entry named by the filter's Second gets the ids appended; otherwise
                // a new Filter is keyed by that name with First as its Id.
                if (userProperties.ContainsName(_reportSchedule.Report.ReportFilter.UserFilter.Second))
                {
                    userProperties.GetValues(_reportSchedule.Report.ReportFilter.UserFilter.Second).AddRange(dimensionValues.Select(value => value.Id));
                }
                else
                {
                    Filter filter = new Filter { Name = _reportSchedule.Report.ReportFilter.UserFilter.Second, Id = _reportSchedule.Report.ReportFilter.UserFilter.First };
                    userProperties.Map[filter] = dimensionValues.Select(value => value.Id).ToList();
                }
            }

            ComponentToken cmpToken = new ComponentToken(_autoSession.SessionId, _projectDefinition.ProjectId);

            _serviceProvider.ProcessCacheReport(cmpToken, _reportSchedule.Report, null, _autoSession.Session, userProperties);
        }
    }
}
