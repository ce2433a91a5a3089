/*
 * Runs an advanced report whose output goes to the service's report cache instead of being
 * delivered. Generate reads the request's filter group and splits it two ways. The global date
 * dimension stays on the report as its only group filter. Every other dimension is merged into a
 * cloned login map of the schedule's user properties. The report and that map are then passed to
 * ProcessCacheReport, and Distribute does nothing.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WcfDataService.Code.ReportGenerator
{
    internal class AdvancedCacheReport : AdvancedReport
    {
        /// <summary>
        /// Recipient data is passed to the base constructor as null, so the inherited AllEmails
        /// holds only subscription addresses.
        /// </summary>
        internal AdvancedCacheReport(ReportSchedule reportSchedule,
                                     ProjectDefinition projectDefinition,
                                     AutoSession autoSession,
                                     WebServiceProvider serviceProvider,
                                     ReportEMailNotificationManager reportEmailNotificationManager,
                                     IFilePathSettings filePathSettings,
                                     RequestRecordsData requestRecordData)
            : base(reportSchedule, projectDefinition, autoSession, serviceProvider, reportEmailNotificationManager, filePathSettings,
                   requestRecordData, null)
        {
        }

        /// <summary>
        /// Generates AdvancedCacheReport into the cache.
        /// </summary>
        protected override void Generate()
        {
            ReportDistributionLogger.Debug("Generating advanced report '{0}'/'{1}' for project = '{2}'.", Name, ID, _projectDefinition.Name);
            GroupFilter receivedFilter = _requestData.GetReportFilters();

            //Move received filter values into the user properties; keep the global date filter as a group filter.
            LoginDataMap loginDataMap = _reportSchedule.UserProperties.DeepClone();
            // Existing report filters are dropped first, so the report keeps no filters unless a
            // date dimension arrives with a non-empty group name.
            _reportSchedule.Report.Filters = new List<GroupFilter>();
            foreach (DimensionFilterValues dimensionValues in receivedFilter.DimensionValues)
            {
                // Date values are not merged into the login map. If several date entries arrive,
                // each one replaces the list, so the last one wins.
                if (dimensionValues.DimensionId == "Global DateTime")
                {
                    // With an empty group name the date values are skipped entirely and Filters
                    // stays an empty list.
                    if (!string.IsNullOrEmpty(receivedFilter.GroupName))
                    {
                        GroupFilter groupFilter = new GroupFilter(receivedFilter.GroupName);
                        groupFilter.DimensionValues.Add(dimensionValues);

                        _reportSchedule.Report.Filters = new List<GroupFilter> { groupFilter };
                    }
                    continue;
                }

                // Values for a dimension already in the map are appended to its list, for example
                // an existing Region [A] plus received {B, C} gives [A, B, C]. Unknown dimensions
                // get a new entry holding only the received value ids.
                if (loginDataMap.ContainsName(dimensionValues.DimensionId))
                {
                    loginDataMap.GetValues(dimensionValues.DimensionId).AddRange(dimensionValues.Values.Select(value => value.Id));
                }
                else
                {
                    loginDataMap.Map[new Filter { Name = dimensionValues.DimensionId }] = dimensionValues.Values.Select(value => value.Id).ToList();
                }
            }

            ComponentToken componentToken = new ComponentToken(_autoSession.SessionId, _projectDefinition.ProjectId);
            // The merged login map is passed instead of the schedule's own UserProperties, and the
            // report carries the filters set above.
            _serviceProvider.ProcessCacheReport(componentToken, _reportSchedule.Report, null, _autoSession.Session, loginDataMap);
        }

        /// <summary>
        /// Nothing to delivery.
        /// </summary>
        protected override void Distribute()
        {
        }
    }
}
