/*
 * A filtered report that, for each filter run, asks the service provider to process a cache report
 * instead of fetching and delivering bytes. When dimension values are given and the filter defines
 * a user filter, the value ids are added to a deep copy of the schedule's user properties. Filter
 * dispatch, naming and the per-value loop come from BasicReport.Distribute, since this class
 * overrides only GenerateAndDistribute.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Reports;
using System.Collections.Generic;
using System.Linq;

namespace WcfDataService.Code.ReportGenerator
{
    internal class CacheReport
        : BasicReport
    {
        internal CacheReport(
            IxbeDor.Insight.DataDefs.Reports.ReportSchedule reportSchedule,
            ProjectDefinition projectDefinition,
            AutoSession autoSession,
            ServiceProvider serviceProvider,
            IxbeDor.Insight.DataDefs.ReportEMailNotificationManager 
                reportEmailNotificationManager,
            DistributionOptions distributionOptions)
            : base(reportSchedule, projectDefinition, autoSession, serviceProvider,
                 reportEmailNotificationManager, distributionOptions) { }

        protected override void GenerateAndDistribute(ICollection<DimensionFilterValue> dimensionValues)
        {
            LoginDataMap userProperties = _reportSchedule.UserProperties;
            if (dimensionValues != null
                && _reportSchedule.Report.ReportFilter.UserFilter != null)
            {
                // Cloning keeps the schedule's own properties unchanged. Without it, each table
                // value in Distribute's loop would add its id on top of the ids from earlier runs.
                userProperties = CloneUtils.DeepClone<LoginDataMap>(_reportSchedule.UserProperties);
                // UserFilter.Second is the property name and First the filter id. An existing
                // entry has the ids appended to the list GetValues returns; otherwise a new entry
                // holding only these ids is added.
                if (userProperties.ContainsName(
                    _reportSchedule.Report.ReportFilter.UserFilter.Second))
                {
                    List<string> values = userProperties.GetValues(
                        _reportSchedule.Report.ReportFilter.UserFilter.Second);
                    values.AddRange(dimensionValues.Select(value => value.Id));
                }
                else
                {
                    Filter key = new Filter()
                    {
                        Name = _reportSchedule.Report.ReportFilter.UserFilter.Second,
                        Id = _reportSchedule.Report.ReportFilter.UserFilter.First
                    };
                    userProperties.Map[key] = dimensionValues.Select(
                        value => value.Id).ToList();
                }
            }
            // With no dimension values or no user filter, the schedule's original user properties
            // are passed unchanged.
            ComponentToken token = new ComponentToken(
                _autoSession.SessionId, _projectDefinition.ProjectId);
            _serviceProvider.ProcessCacheReport(
                token, _reportSchedule.Report, null, _autoSession.Session, userProperties);
        }
    }
}
