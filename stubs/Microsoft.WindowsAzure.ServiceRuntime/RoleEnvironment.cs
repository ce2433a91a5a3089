// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment (Azure cloud service role
// runtime). Outside Azure the role environment is not available: IsAvailable is false and every
// other member throws InvalidOperationException, as the real one does off Azure.
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public static class RoleEnvironment
    {
        private const string NotAvailableMessage = "The Azure role environment is not available (not running in an Azure cloud service).";

        public static bool IsAvailable
        {
            get { return false; }
        }

        public static RoleInstance CurrentRoleInstance
        {
            get { throw NotAvailable(); }
        }

        public static string DeploymentId
        {
            get { throw NotAvailable(); }
        }

        public static IDictionary<string, Role> Roles
        {
            get { throw NotAvailable(); }
        }

        public static string GetConfigurationSettingValue(string configurationSettingName)
        {
            throw NotAvailable();
        }

        public static LocalResource GetLocalResource(string localResourceName)
        {
            throw NotAvailable();
        }

        private static InvalidOperationException NotAvailable()
        {
            return new InvalidOperationException(NotAvailableMessage);
        }
    }
}
