/*
 * Wraps a service channel that ProxyFactory creates for the given URL and exposes one remote call,
 * asking the service whether it runs in multi-tenant mode.
 */
using Ixbedor.Insight.DocumentServiceClient;
using WcfDataService;

namespace Ixbedor.Insight.InstallManager.Common
{
    public  class InsightApiClient
    {
        private readonly IInsightApi _insightApi;

        public InsightApiClient(string url)
        {
            _insightApi = ProxyFactory.CreateClientChannel<IInsightApi>(url, 300);
        }

        public bool IsMultiTenantMode()
        {
            return _insightApi.IsMultiTenantMode();
        }
    }
}
