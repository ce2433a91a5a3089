/*
 * Adapts IDocumentStorage to IDocumentLoader, passing document loads straight through to storage.
 * It loads the SolutionConfiguration, creating it if needed, on the first request and keeps it for
 * the life of the instance.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DashboardServer.Common
{
    public class RepositoryDocumentLoader : IDocumentLoader
    {
        private readonly IDocumentStorage _storage;
        private SolutionConfiguration _configuration;

        public RepositoryDocumentLoader(IDocumentStorage storage)
        {
            _storage = storage;
        }

        public T LoadDocument<T>(System.Guid id) where T : class, IIdentifiable
        {
            return _storage.LoadDocument<T>(id);
        }

        public SolutionConfiguration GetConfiguration()
        {
            // After the first call, later changes to the stored configuration are not seen through
            // this instance.
            return _configuration ?? (_configuration = _storage.LoadOrCreateDocument<SolutionConfiguration>());
        }
    }
}
