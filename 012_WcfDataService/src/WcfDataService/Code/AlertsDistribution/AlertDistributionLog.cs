/*
 * Holds the single log4net logger that AlertDistributor and AOSRefreshService write through; its
 * full type name also names the distributor's automatic session.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using log4net;
using IxbeDor.Insight.DataDefs;
using WcfDataService.Code.ReportGenerator;
using System.Web;
using IxbeDor.Insight.Common.Logs;
using IxbeDor.Insight.DataDefs.AlertMessages;

namespace WcfDataService.Code.AlertsDistribution
{
    public class AlertDistributionLog
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AlertDistributionLog));

        public static ILog Logger => _logger;
    }
}
