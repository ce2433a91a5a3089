/*
 * Stops or restarts Windows services by name through ServiceController, waiting for each state
 * change to finish. Both methods send Stop under the same conditions. Both log failures rather
 * than rethrow them, so an unknown service name or missing rights ends only in a log entry.
 */
using System;
using System.ServiceProcess;
using log4net;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class ServiceManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConfigManager));

        /// <summary>
        /// Stop is requested from Running, StartPending, Paused or PausePending; the wait has no timeout and blocks
        /// until Stopped. Errors are logged and swallowed.
        /// </summary>
        public static void StopService(string serviceName)
        {
            _logger.Info($"Stopping {serviceName}");
            try
            {
                var svc = new ServiceController(serviceName);
                if (svc.Status.Equals(ServiceControllerStatus.Running)
                    ||
                    svc.Status.Equals(ServiceControllerStatus.StartPending)
                    ||
                    svc.Status.Equals(ServiceControllerStatus.Paused)
                    ||
                    svc.Status.Equals(ServiceControllerStatus.PausePending))
                {
                    svc.Stop();
                }
                // A service already Stopped passes at once. One in StopPending is not sent Stop
                // but is still waited for.
                svc.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            catch (Exception e)
            {
                _logger.Error($"Stopping {serviceName}", e);
            }
        }

        /// <summary>
        /// Stops under the same conditions as StopService and waits for Stopped. It then starts the
        /// service and blocks with no timeout until Running, so a service that was already stopped
        /// is simply started.
        /// </summary>
        public static void RestartService(string serviceName)
        {
            _logger.Info($"Restarting {serviceName}");
            try
            {
                var svc = new ServiceController(serviceName);
                if (svc.Status.Equals(ServiceControllerStatus.Running)
                    ||
                    svc.Status.Equals(ServiceControllerStatus.StartPending)
                    ||
                    svc.Status.Equals(ServiceControllerStatus.Paused)
                    ||
                    svc.Status.Equals(ServiceControllerStatus.PausePending))
                {
                    svc.Stop();
                }
                svc.WaitForStatus(ServiceControllerStatus.Stopped);
                svc.Start();
                svc.WaitForStatus(ServiceControllerStatus.Running);
            }
            catch (Exception e)
            {
                _logger.Error($"Restarting {serviceName}", e);
            }
        }
    }
}
