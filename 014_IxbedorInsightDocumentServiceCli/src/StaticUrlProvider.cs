/*
 * Returns the one URL fixed at construction for every request, so reconnects after failures always
 * reuse the same endpoint.
 */
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.DocumentServiceClient
{
    public class StaticUrlProvider : IUrlProvider
    {
        private string _url;

        public StaticUrlProvider(string url)
        {
            _url = url;
        }

        public string GetUrl()
        {
            return _url;
        }

        public string GetUrl(string lastUrl)
        {
            return _url;
        }
    }
}
