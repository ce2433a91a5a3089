/*
 * Supplies the data file processor service URL from settings, ignoring the previous URL when asked
 * for a replacement.
 */
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.DocumentServiceClient
{
    internal class DataFileProcessorUrlProvider : IUrlProvider
    {
        public string GetUrl()
        {
            return SettingsManager.GetSetting("Insight.DataFileProcessor.DataFileProcessorServiceUrl");
        }

        public string GetUrl(string lastUrl)
        {
            return GetUrl();
        }
    }
}
