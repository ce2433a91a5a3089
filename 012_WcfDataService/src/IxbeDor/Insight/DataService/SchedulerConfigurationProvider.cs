/*
 * Builds scheduler settings from the Scheduler section of the solution configuration, adding the
 * main scheduler's host and port from server properties when high availability is on. Properties
 * are read through the tenant admin connection in multi-tenant mode, otherwise through the
 * connection of the token's session.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using WcfDataService;
using WcfDataService.Code;

namespace IxbeDor.Insight.DataService
{
    public class SchedulerConfigurationProvider : ISchedulerConfigurationProvider
    {
        public SchedulerSettings GetSchedulerSettings(ComponentToken token, IDocumentStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            var solutionConfiguration = storage.LoadOrCreateDocument<SolutionConfiguration>();
            var insightServiceProvider = WebServiceProvider.Instance.LoginService;
            var connection = insightServiceProvider.IsMultiTenantMode ?
                    insightServiceProvider.TenantAdminConnection :
                    insightServiceProvider.GetConnectionFromSession(token.SessionId);
            var properties = PropertyManager.GetProperties(connection);

            string host = null;
            // Without high availability the host stays null and the port stays 0.
            var port = default(int);
            if (IsHighAvailabilityEnabled(token))
            {
                host = properties["HAMainSchedulerHost"];
                // int.Parse throws if the stored port is not a whole number.
                port = int.Parse(properties["HAMainSchedulerPort"]);
            }
            return new SchedulerSettings(solutionConfiguration.Scheduler, host, port);
        }

        /// <summary>
        /// Virtual so a subclass can replace the high availability check.
        /// </summary>
        protected virtual bool IsHighAvailabilityEnabled(ComponentToken token)
        {
            return WebServiceProvider.Instance.LoginService.HighAvailabilityEnabled();
        }
    }
}
