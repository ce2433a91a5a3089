/*
 * Loads every AlertOwnerServiceRecord through the login service with the given session and passes
 * them to the AlertOwnerService singleton. Any exception is logged and swallowed, so a failed
 * reload does not stop the calling distribution.
 */
using System;
using IxbeDor.Insight.DataDefs.AlertMessages;
using WcfDataService.Code.ReportGenerator;
using WcfDataService.Code.AlertsDistribution.Code;

namespace WcfDataService.Code.AlertsDistribution.Threads
{
    class AOSRefreshService
    {
        internal static void Refresh(AutoSession session)
        {
            try
            {
                AlertDistributionLog.Logger.Info("Updating AOS table...");
                AlertOwnerService.Instance.Refresh(WebServiceProvider.Instance.LoginService.GetAllObjects<AlertOwnerServiceRecord>(session.SessionId));
                AlertDistributionLog.Logger.Info("AOS table updated.");
            }
            catch (Exception ex)
            {
                AlertDistributionLog.Logger.Error("AOS table update error", ex);
            }
        }
    }
}
