/*
 * Exposes one log4net logger, created once when the class is initialized, for the alert
 * distribution code to write through.
 */
using log4net;

namespace WcfDataService.Code.AlertsDistribution
{
    public class AlertDistributionLog
    {
        public static ILog Logger
        {
            get { return _logger; }
        }
           private static readonly ILog _logger = LogManager.GetLogger(typeof(AlertDistributionLog));    }
}
