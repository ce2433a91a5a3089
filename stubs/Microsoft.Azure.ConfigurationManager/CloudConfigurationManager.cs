// Stand-in for Microsoft.Azure.CloudConfigurationManager (Azure configuration reader). Like the
// real one it asks the role environment first when one is available, then the application's
// appSettings; a setting found in neither gives null.
using System.Configuration;
using System.Diagnostics;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace Microsoft.Azure
{
    public static class CloudConfigurationManager
    {
        public static string GetSetting(string name)
        {
            return GetSetting(name, true);
        }

        public static string GetSetting(string name, bool outputResultsToTrace)
        {
            string value = null;
            string source = null;
            if (RoleEnvironment.IsAvailable)
            {
                value = RoleEnvironment.GetConfigurationSettingValue(name);
                source = "role environment";
            }

            if (value == null)
            {
                value = ConfigurationManager.AppSettings[name];
                source = "appSettings";
            }

            if (outputResultsToTrace)
            {
                Trace.WriteLine(value == null
                    ? $"Getting \"{name}\": not found"
                    : $"Getting \"{name}\" from {source}");
            }

            return value;
        }
    }
}
