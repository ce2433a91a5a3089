/*
 * Runs on the thread that calls DoTest. ExecuteTest loads the document by ObjectId, builds a
 * DataRowMapper and a generated row mapper from it, lets CreateQuery assemble the query
 * definition, and hands that definition to a BaseExternalDataProvider. Each step the provider
 * reports, and in an advanced test each class the mappers builder reports, goes through AddStep
 * into the base class's queue, where the client picks it up by polling. LoadDocument and
 * CreateQuery are the virtual points a subclass can replace; the metric executer overrides
 * CreateQuery to swap in its own query text.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;
using IxbeDor.Insight.Storage.ExternalData;

namespace IxbeDor.Insight.Storage.TestData
{
    /// <summary>
    /// Tests a document mapped onto source tables: runs its query with testing on and queues the
    /// steps (connection, queries, row transformation, constructed records; in an advanced test
    /// also the generated mapper classes).
    /// </summary>
    public class DBMappingTestExecuterServer<T> : BaseTestExecuterServer where T : IDBMappingDocument
    {
        public DBMappingTestExecuterServer(IDocumentStorage storage, Guid objectId, List<ParameterContainer> parameters, int resultCount, bool isAdvancedTest)
            : base(storage, objectId, parameters, resultCount, isAdvancedTest)
        {
        }

        protected virtual T LoadDocument()
        {
            return Storage.LoadDocument<T>(ObjectId);
        }

        /// <summary>
        /// Parameters and ResultCount come from the constructor, so the query uses the client's
        /// values; only the insert-select flag is read from the document.
        /// </summary>
        protected virtual ExternalQueryDefinition CreateQuery(T document, DataRowMapper dataRowMapper, BaseEventMapperGeneratedClass rowMapper)
        {
            return new ExternalQueryDefinition(dataRowMapper, rowMapper, document.IsInsertSelectQuery)
            {
                Parameters = Parameters,
                ResultCount = ResultCount
            };
        }

        protected override void ExecuteTest()
        {
            T document = LoadDocument();
            DataRowMapper dataRowMapper = DataRowMapper.Create(document, Storage);
            var rowDataMappersBuilder = new RowDataMappersBuilder(Storage);
            if (IsAdvancedTest)
            {
                // Subscribed before CreateRowMapper runs, so generated classes it reports are
                // queued as steps, and only in an advanced test.
                rowDataMappersBuilder.GeneratedClassCreated += AddStep;
            }
            BaseEventMapperGeneratedClass rowMapper = rowDataMappersBuilder.CreateRowMapper(document);
            ExternalQueryDefinition query = CreateQuery(document, dataRowMapper, rowMapper);

            var provider = new BaseExternalDataProvider();
            provider.TestStepPassed += AddStep;
            // The row callback does nothing, so rows reach the client only as steps; any exception
            // thrown here propagates to DoTest, which logs it and queues a "Test failed" step.
            provider.Execute(query, args => { }, true, AddStep, new ExecutionContainer());
        }
    }
}
