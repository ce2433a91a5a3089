/*
 * Answers named settings for the Azure-hosted service. A few keys get fixed values, the service
 * and viewer URL keys are resolved through RoleEnviromentHelper, and every other key falls through
 * to CloudConfigurationManager; listing keys is not supported and IsAzure always reports true.
 */
using Ixbedor.Insight.AzureCommon;
using IxbeDor.Insight.Common;
using Microsoft.Azure;

namespace AzureDataService
{
    /// <summary>
    /// Provides access to Azure settings.
    /// </summary>
    public class AzureSettingsManager : ISettingsManager
    {
        #region ISettingsManager
        /// <summary>
        /// Gets setting using CloudConfigurationManager methodology
        /// </summary>
        /// <param name="name">The key.</param>
        /// <returns>System.String.</returns>
        public string GetSetting(string name)
        {
            // A C# string switch compares exactly and case-sensitively, so "dataserviceurl" misses
            // the DataServiceUrl case and goes to the default branch.
            switch (name)
            {
                case "Insight.Admin.MasterDBName":
                    return "MS SQL Server";
                case "Insight.Admin.MasterDBProviderName":
                    return "sql";
                case "Insight.DataFileProcessor.UseDataFileProcessorService":
                    // false.ToString() yields "False" and true.ToString() yields "True", both of
                    // which bool.Parse reads back.
                    return false.ToString();
                case "Insight.DataService.LoadBalancerEnabled":
                    return true.ToString();
                case "Insight.DataFileProcessor.DataFileProcessorServiceUrl":
                    return RoleEnviromentHelper.GetDataFileProcessorServiceUrl();                
                case "DataServiceUrl":
                    return RoleEnviromentHelper.GetDataServiceUrl();
                case "ViewerUrl":
                    return RoleEnviromentHelper.GetViewUrl();
                case "StudioUrl":
                    return RoleEnviromentHelper.GetStudioUrl();
                default:
                    return CloudConfigurationManager.GetSetting(name);
            }
        }

        /// <summary>
        /// Gets the setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="lastValue">The last value.</param>
        /// <returns>System.String.</returns>
        public string GetSetting(string name, string lastValue)
        {
            // Only two keys get special handling here. The fixed-value keys of the one-argument
            // overload reach CloudConfigurationManager instead, and lastValue is used only for
            // DataServiceUrl; it is ignored for the data file processor URL.
            switch (name)
            {
                case "Insight.DataFileProcessor.DataFileProcessorServiceUrl":
                    return RoleEnviromentHelper.GetDataFileProcessorServiceUrl();
                case "DataServiceUrl":
                    return RoleEnviromentHelper.GetDataServiceUrl(lastValue);
                default:
                    return CloudConfigurationManager.GetSetting(name);
            }
        }

        /// <summary>
        /// Finds all setting keys
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> FindKeys(System.Func<string, bool> predicate)
        {
            // Every call throws, whatever the predicate, so callers cannot enumerate keys through
            // this manager.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Determines whether [is azure].
        /// </summary>
        /// <value><c>true</c> if [is azure]; otherwise, <c>false</c>.</value>
        public bool IsAzure
        {
            get { return true; }
        }
        #endregion
    }
}
