/*
 * Builds query descriptions for a DB mapping, as a whole or one part at a time, and lists the
 * parameters a part needs.
 */
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    public interface IDBMappingQueryGenerator
    {
        /// <summary>
        /// The result is marked NotNull; the base description is optional and may be null.
        /// </summary>
        [NotNull]
        QueryDescription GenerateQueryForPart([CanBeNull] QueryDescription baseQueryDescription = null);

        /// <summary>
        /// This overload has no return value and works on the part description passed in.
        /// </summary>
        void GenerateQueryForPart([NotNull] QueryDescription.PartDescription partDescription);

        List<ParameterContainer> GetQueryPartParameters([NotNull] QueryDescription.PartDescription partDescription);
    }
}
