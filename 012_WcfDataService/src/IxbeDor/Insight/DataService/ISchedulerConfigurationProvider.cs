/*
 * Declares one lookup that gives scheduler settings for a component token from the given document
 * storage.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.Storage;

namespace IxbeDor.Insight.DataService
{
    public interface ISchedulerConfigurationProvider
    {
        SchedulerSettings GetSchedulerSettings(ComponentToken token, IDocumentStorage storage);
    }
}
