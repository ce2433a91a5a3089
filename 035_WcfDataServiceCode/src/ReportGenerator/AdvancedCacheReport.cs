/*
 * Runs a cache-type advanced report. Generate turns the request's filter values into a per-report
 * login data map and a date-range group filter. It then hands both, with the report and the
 * session, to the service provider's ProcessCacheReport. The filters come from the
 * RequestRecordsData passed to the base constructor and are read through _requestData. The map
 * starts as a deep clone of the schedule's UserProperties. Distribute has no body, so all the work
 * for this report happens in Generate.
 */
namespace WcfDataService.Code.ReportGenerator
{
    using System.Linq;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.Reports;
    using System.Collections.Generic;

    internal class AdvancedCacheReport : AdvancedReport
    {
        #region Constructors

        internal AdvancedCacheReport(ReportSchedule reportSchedule, ProjectDefinition projectDefinition,
                                     AutoSession autoSession, ServiceProvider serviceProvider,
                                     ReportEMailNotificationManager reportEmailNotificationManager,
                                     DistributionOptions distributionOptions, RequestRecordsData requestRecordData)
            : base(reportSchedule, projectDefinition, autoSession, serviceProvider, reportEmailNotificationManager,
                   distributionOptions, requestRecordData, null)
        {
        }

        #endregion

        #region Overridden Methods

        protected override void Generate()
        {
            ReportDistributionLogger.Debug("Generating advanced report '{0}'/'{1}' for project = '{2}'.", Name, ID,
                                      _projectDefinition.Name);

            var dimensionFilter = _requestData.GetReportFilters();

            // Request filter values are merged into the map returned by CloneUtils.DeepClone, not
            // into _reportSchedule.UserProperties itself.
            LoginDataMap reportLoginDataMap = CloneUtils.DeepClone<LoginDataMap>(_reportSchedule.UserProperties);

            // Report filters are cleared first, so the report carries no group filter unless a
            // "Global DateTime" value and a non-empty group name are found below.
            _reportSchedule.Report.Filters = new List<GroupFilter>();

            foreach (DimensionFilterValues dimensionFilterValues in dimensionFilter.DimensionValues)
            {
                // The date range built by RequestRecordsData.GetReportFilters goes into the
                // report's group filter, and every other dimension goes into the login map. Each
                // match replaces Filters with a one-item list.
                if (dimensionFilterValues.DimensionId == "Global DateTime")
                {
                    if (!string.IsNullOrEmpty(dimensionFilter.GroupName))
                    {
                        var groupFilter = new GroupFilter(dimensionFilter.GroupName);
                        groupFilter.DimensionValues.Add(dimensionFilterValues);
                        _reportSchedule.Report.Filters = new List<GroupFilter> { groupFilter };
                    }
                }
                else if (reportLoginDataMap.ContainsName(dimensionFilterValues.DimensionId))
                {
                    // An existing entry keeps its values and gains the request's ids in the list
                    // that GetValues returns; for example, Region [A] plus request values [B, C]
                    // gives [A, B, C].
                    var values = reportLoginDataMap.GetValues(dimensionFilterValues.DimensionId);
                    values.AddRange(dimensionFilterValues.Values.Select(value => value.Id));
                }
                else
                {
                    // A dimension not yet in the map is added as a new Filter named by its id,
                    // with the request's value ids as its list.
                    reportLoginDataMap.Map[new Filter() { Name = dimensionFilterValues.DimensionId }] =
                     dimensionFilterValues.Values.Select(value => value.Id).ToList();
                }
            }

            var reportToken = new ComponentToken(_autoSession.SessionId, _projectDefinition.ProjectId);

            _serviceProvider.ProcessCacheReport(reportToken, _reportSchedule.Report, null, _autoSession.Session,
                                                reportLoginDataMap);
        }

        protected override void Distribute()
        {
        }

        #endregion
    }
}
