/*
 * Exposes data sources and stored constants through get-only properties whose ICollection values
 * can still be changed.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    public interface IMappingDocumentsCache
    {
        ICollection<DataSource> DataSources { get; }

        ICollection<ConstantDocument> StoredConstants { get; }
    }
}
