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
    /// The test executer for standard metrics. When Sql is given (the query of a metric pool the
    /// metric belongs to), it replaces the main query of the metric's mapping.
    /// </summary>
    public class StandardMetricTestExecuterServer : DBMappingTestExecuterServer<StandardMetric>
    {
        public StandardMetricTestExecuterServer(IDocumentStorage storage, Guid objectId, List<ParameterContainer> parameters, int resultCount, bool isAdvancedTest)
            : base(storage, objectId, parameters, resultCount, isAdvancedTest)
        {
        }

        public string Sql { get; set; }

        protected override ExternalQueryDefinition CreateQuery(StandardMetric document, DataRowMapper dataRowMapper, BaseEventMapperGeneratedClass rowMapper)
        {
            ExternalQueryDefinition query = base.CreateQuery(document, dataRowMapper, rowMapper);
            if (!string.IsNullOrEmpty(Sql))
            {
                query.GetQueryDescription().FindQuery(dataRowMapper.TableGroups[0]).QueryStr = Sql;
            }
            return query;
        }
    }
}
