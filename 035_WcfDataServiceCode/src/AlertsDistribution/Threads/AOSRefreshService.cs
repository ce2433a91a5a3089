/*
 * Reloads every alert owner service record through the login service and passes them to
 * AlertOwnerService.Instance.Refresh, whose table the alert code queries for e-mail recipients.
 * Errors are logged and not rethrown, and when loading fails Refresh is not called.
 */
namespace WcfDataService.Code.AlertsDistribution.Threads
{
    using System;
    using IxbeDor.Insight.DataDefs.AlertMessages;
    using WcfDataService.Code.AlertsDistribution.Code;
    using WcfDataService.Code.ReportGenerator;

    internal class AOSRefreshService
    {
        internal static void Refresh(AutoSession session)
        {
            try
            {
                AlertDistributionLog.Logger.Info("Updating AOS table...");
                var aosRecords = ServiceProvider.Instance.LoginService.GetAllObjects<AlertOwnerServiceRecord>(session.SessionId);
                AlertOwnerService.Instance.Refresh(aosRecords);
                AlertDistributionLog.Logger.Info("AOS table updated.");
            }
            catch (Exception ex)
            {
                AlertDistributionLog.Logger.Error(
                    "AOS table update error", ex);
            }
        }
    }
}
