/*
 * Supplies the Azure side of settings and service addressing, plus this host's startup.
 * AzureSettingsManager answers setting lookups from the role configuration. ServiceUrl builds WCF
 * data service addresses from the role's internal endpoint on Azure, or reads them from
 * appSettings elsewhere. Global registers whichever settings manager fits the environment.
 */
using System;
using System.Configuration;
using System.Web;

namespace Insight
{
    /// <summary>
    /// Reads each setting straight from the role configuration on every call, with nothing cached
    /// here.
    /// </summary>
    public class AzureSettingsManager : IxbeDor.Insight.Common.ISettingsManager
    {
        public string GetSetting(string name)
        {
            return Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment.GetConfigurationSettingValue(name);
        }

        /// <summary>
        /// lastValue is ignored, so the role configuration value is returned as is.
        /// </summary>
        public string GetSetting(string name, string lastValue)
        {
            return GetSetting(name);
        }

        /// <summary>
        /// The role configuration can't list its keys.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> FindKeys(Func<string, bool> predicate)
        {
            throw new NotSupportedException();
        }

        public bool IsAzure
        {
            get { return true; }
        }
    }

    public static class ServiceUrl
    {
        public static string GetHtmlDataServiceUrl()
        {
            return InternalGetServiceUrl("HtmlDataService", "HtmlServiceUrl");
        }

        public static string GetDataServiceUrl()
        {
            return InternalGetServiceUrl("DataService", "DataServiceUrl");
        }

        /// <summary>
        /// On Azure the address is built as
        /// {protocol}://{address}:{port}/WcfDataService/{serviceName}.svc, so DataService becomes
        /// .../WcfDataService/DataService.svc. Off Azure it is whatever the named appSettings key
        /// holds, or null when the key is absent.
        /// </summary>
        private static string InternalGetServiceUrl(string serviceName, string serviceConfigKey)
        {
            if (RoleEnvironmentIsAvailable)
            {
                // The role must declare an endpoint named InternalHttp1.
                var internalHttp = Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment.CurrentRoleInstance.InstanceEndpoints["InternalHttp1"];
                var endPoint = internalHttp.IPEndpoint;
                return String.Format(@"{0}://{1}:{2}/WcfDataService/{3}.svc", internalHttp.Protocol, endPoint.Address, endPoint.Port, serviceName);
            }
            else
            {
                return ConfigurationManager.AppSettings[serviceConfigKey];
            }
        }

        /// <summary>
        /// Only a probe that throws is remembered, as false; a normal result, true or false, is
        /// fetched again from RoleEnvironment on each call.
        /// </summary>
        public static bool RoleEnvironmentIsAvailable
        {
            get
            {
                if (_roleEnvironmentIsAvailable.HasValue)
                    return _roleEnvironmentIsAvailable.Value;

                try
                {
                    return Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment.IsAvailable;
                }
                catch (Exception)
                {
                    _roleEnvironmentIsAvailable = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// Null until a probe throws; it is never set to true.
        /// </summary>
        private static bool? _roleEnvironmentIsAvailable;
    }

    public class Global : HttpApplication
    {
        void Application_Start(object sender, EventArgs e)
        {
            // As the five sites' Global: log4net, and settings from the file configuration off Azure.
            log4net.Config.XmlConfigurator.Configure();
            IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService(!ServiceUrl.RoleEnvironmentIsAvailable
                ? new IxbeDor.Insight.Common.FileConfigurationSettingsManager() : (IxbeDor.Insight.Common.ISettingsManager)new AzureSettingsManager());
        }

        void Application_End(object sender, EventArgs e)
        {
        }

        void Application_Error(object sender, EventArgs e)
        {
        }
    }
}
