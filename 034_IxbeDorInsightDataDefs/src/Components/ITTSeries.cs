/*
 * Gives a series a translation table reference plus an attribute name, both of which can be set.
 */
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    public interface ITTSeries
    {
        DocumentReference<TranslationTable> TranslationTable { get; set; }
        string TTAttributeName { get; set; }
    }
}
