/*
 * Contract for obtaining an endpoint URL, either initially or given the previously used one.
 */
namespace Ixbedor.Insight.DocumentServiceClient
{
    public interface IUrlProvider
    {
        string GetUrl();
        string GetUrl(string lastUrl);
    }
}
