/*
 * Builds the query description for a database-mapped record. Each public method creates a new
 * DataRowMapper from the record and storage and asks the mapper's helper to generate queries from
 * the mapping's part descriptions. The first method returns the whole result and turns any failure
 * into a readable error query. The second copies the regenerated text of one part back into a
 * caller's part. The third reads the query template parameters that generation leaves on the
 * mapper. No state is kept between calls except the three constructor arguments.
 */
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.Interfaces;

using System.Collections.Generic;

using log4net;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
    public class RecordQueryGenerator : IDBMappingQueryGenerator
    {
        /// <summary>
        /// Supplies the DBMapping part descriptions and the StoreDataToDatabase flag passed to
        /// every CreateQueries call.
        /// </summary>
        private readonly IDBMappingDocument _record;
        private readonly IDocumentStorage _storage;
        /// <summary>
        /// Supplies the table name for generation: DBName when it is an IDBTable, otherwise Name.
        /// </summary>
        private readonly DocumentBase _document;

        public RecordQueryGenerator(IDBMappingDocument record, IDocumentStorage storage, DocumentBase document)
        {
            _record = record;
            _document = document;
            _storage = storage;
        }

        /// <summary>
        /// On any exception the error is logged, and the method returns a description with one part
        /// whose QueryStr is "Can`t generate query. Reason:" followed by the exception text.
        /// Callers therefore get a displayable result instead of a thrown error.
        /// </summary>
        public QueryDescription GenerateQueryForPart(QueryDescription baseQueryDescription)
        {
            try
            {
                var dataRowMapper = DataRowMapper.Create(_record, _storage);
                var dbMappingQueryDescription = _record.DBMapping.QueryDescription;
                string name = _document.Name;
                // Uses the table's DBName when the document is a table; otherwise the document name.
                if (_document is IDBTable)
                {
                    name = ((IDBTable)_document).DBName;
                }
                return dataRowMapper.Helper.CreateQueries(dataRowMapper, dbMappingQueryDescription.PartDescriptions, name, _record.StoreDataToDatabase, true);
            }
            catch (System.Exception ex)
            {
                _logger.Error("Can`t generate query.", ex);
                var query = new QueryDescription();
                var part = new QueryDescription.PartDescription {QueryStr = "Can`t generate query. Reason: \n " + ex};
                query.PartDescriptions.Add(part);
                return query;
            }
        }

        /// <summary>
        /// Regenerates all parts and stops at the first generated part whose GroupId matches. Its
        /// text replaces the caller's text only when the part is not custom and the two strings
        /// differ. If no GroupId matches, the part is left as it was. Exceptions are not caught
        /// here.
        /// </summary>
        public void GenerateQueryForPart(QueryDescription.PartDescription partDescription)
        {
            var dataRowMapper = DataRowMapper.Create(_record, _storage);
            var dbMappingQueryDescription = _record.DBMapping.QueryDescription;
            var query = dataRowMapper.Helper.CreateQueries(dataRowMapper, dbMappingQueryDescription.PartDescriptions, _document is IDBTable ? ((IDBTable)_document).DBName : _document.Name, _record.StoreDataToDatabase, true);
            foreach (QueryDescription.PartDescription queryDescriptionPartDescription in query.PartDescriptions)
            {
                if (queryDescriptionPartDescription.GroupId == partDescription.GroupId)
                {
                    // Custom parts keep their own QueryStr even when generation produces different
                    // text.
                    if (!partDescription.IsCustom && !partDescription.QueryStr.Equals(queryDescriptionPartDescription.QueryStr))
                    {
                        partDescription.QueryStr = queryDescriptionPartDescription.QueryStr;
                    }
                    break;
                }

            }
        }

        public List<ParameterContainer> GetQueryPartParameters(QueryDescription.PartDescription partDescription)
        {
            var dataRowMapper = DataRowMapper.Create(_record, _storage);
            var dbMappingQueryDescription = _record.DBMapping.QueryDescription;
            // The return value is ignored; the call is made for its effect of filling
            // dataRowMapper.QueryTemplates, which the next line searches. The table name passed
            // here is always _document.Name.
            dataRowMapper.Helper.CreateQueries(dataRowMapper, dbMappingQueryDescription.PartDescriptions, _document.Name, _record.StoreDataToDatabase, true);
            // The match is between the template group's RootTablePath and the part's GroupId.
            // List.Find yields null when nothing matches, and reading Parameters then throws.
            var dataDocumentQueryTemplates = dataRowMapper.QueryTemplates.Find(parts => parts.Group.RootTablePath.Equals(partDescription.GroupId));
            return dataDocumentQueryTemplates.Parameters;
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(RecordQueryGenerator));
    }
}
