/*
 * Exposes scheduler settings through getters: port, logging flags, credentials, data service URL,
 * timeout, execution interval, file storage, high-availability check interval, machine, alert
 * limit and tenant, plus one settable Azure flag.
 */
using IxbeDor.Insight.DataDefs.FileStorage;

namespace IxbeDor.Insight.Scheduler
{
    public interface ISchedulerParameters
    {
         int GetSchedulerPort();
         bool GetAdvancedLog();
         string GetLogin();
         string GetPassword();
         string GetDataServiceUrl(string lastUrl = null);
         int GetTimeout();
         string GetExecutionInterval();
         IFileStorageProvider GetFileProvider();
         bool IsAzureConfiguration { get; set; }
         bool GetLogQuery();

         int GetHACheckInterval();
         string GetMachineName();
         int GetMaxConcurrentAlerts();
         string GetTenantId();
    }
}
