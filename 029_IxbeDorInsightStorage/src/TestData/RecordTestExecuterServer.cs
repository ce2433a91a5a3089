/*
 * Adds nothing to the generic base, so a record test loads a RecordDocument and queues the same
 * steps as DBMappingTestExecuterServer.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.Storage.TestData
{
    /// <summary>
    /// The test executer for records.
    /// </summary>
    public class RecordTestExecuterServer : DBMappingTestExecuterServer<RecordDocument>
    {
        /// <summary>
        /// Passes every argument through unchanged; BaseTestExecuterServer turns a null parameter
        /// list into an empty one.
        /// </summary>
        public RecordTestExecuterServer(IDocumentStorage storage, Guid objectId, List<ParameterContainer> parameters, int resultCount, bool isAdvancedTest)
            : base(storage, objectId, parameters, resultCount, isAdvancedTest)
        {
        }
    }
}
