/*
 * Binds the generic database mapping test executer to OnDemandMetric, adding no logic of its own.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.Storage.TestData
{
    /// <summary>
    /// Only the type argument is chosen here; behavior comes from the base class.
    /// </summary>
    public class OnDemandMetricTestExecuterServer : DBMappingTestExecuterServer<OnDemandMetric>
    {
        /// <summary>
        /// Forwards every argument unchanged to the base constructor, without storing or checking
        /// any.
        /// </summary>
        public OnDemandMetricTestExecuterServer(IDocumentStorage storage, Guid objectId, List<ParameterContainer> parameters, int resultCount, bool isAdvancedTest)
            : base(storage, objectId, parameters, resultCount, isAdvancedTest)
        {
        }
    }
}
