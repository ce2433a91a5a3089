/*
 * Reads the data service URL from the globally registered settings manager; the reconnect overload
 * also passes the previous URL as an extra argument.
 */
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.DocumentServiceClient
{
    public class SettingsUrlProvider : IUrlProvider
    {
        public string GetUrl()
        {
            return GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("DataServiceUrl");
        }

        public string GetUrl(string lastUrl)
        {
            return GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("DataServiceUrl", lastUrl);
        }
    }
}
