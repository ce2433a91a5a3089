/*
 * Reads translation-table rows in two ways. ReadDimensionEvents selects the stored rows of a
 * table, or of an override table name, ordered by __Name then __ItemId, and wraps each row as an
 * Event for the record's document; a missing table yields no events. ReadMappingEvents instead
 * runs the table's database mapping as an external query through BaseExternalDataProvider and
 * collects the events it produces. It also writes each started query as XML into the
 * ProcessingMetadata row identified by rowId.
 */
using IxbeDor.Insight.DataDefs.TranslationTables;

namespace IxbeDor.Insight.Storage.TranslationTablesStorage
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataBaseManager;
    using IxbeDor.Insight.DatabaseManager;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.Adapter;
    using IxbeDor.Insight.DataDefs.DataBaseMappingCodeGeneration;
    using IxbeDor.Insight.DataDefs.DataLoad;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
    using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;
    using IxbeDor.Insight.DataDefs.ExternalTestExecution;
    using IxbeDor.Insight.DataDefs.Process;
    using IxbeDor.Insight.DataDefs.Process.Interfaces;
    using IxbeDor.Insight.DataDefs.TranslationTables;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DBCore.SQLLayer;
    using IxbeDor.Insight.Storage.ExternalData;

    public class TranslationTablesReader
    {
        public static IEnumerable<Event> ReadDimensionEvents(ConnectionInformation dataConnection, IDBTable record, IDbTransaction transaction = null, string tableName = null)
        {
            string recordTable = record.DBName;
            if (!string.IsNullOrEmpty(tableName))
            {
                recordTable = tableName;
            }

            TranslationTableTableDescriptor descriptor = TranslationTableTableDescriptor.CreateRecordTableDescriptor(record, recordTable);

            // A missing table is not an error: control falls through to the empty result at the
            // end.
            if (ConnectionManager.IsTableExist(dataConnection, recordTable, null, transaction))
            {
                try
                {
                    Select sel = new Select(recordTable, descriptor.SelectionList);
                    sel.AddOrderByColumn("__Name");
                    sel.AddOrderByColumn("__ItemId");
                    IDataReader reader = null;
                    try
                    {
                        // With a transaction the query runs on it; without one,
                        // ExecuteReaderWithCloseConnection is used, and the reader is closed in
                        // the finally block either way.
                        if (transaction != null)
                        {
                            reader = SQLQueryExecutor.ExecuteReader(dataConnection, sel, transaction);
                        }
                        else
                        {
                            reader = SQLQueryExecutor.ExecuteReaderWithCloseConnection(dataConnection, sel);
                        }

                        List<object[]> retrieveList = new List<object[]>();
                        while (reader.Read())
                        {
                            // A new array is needed for each row because every array is kept in
                            // the list; GetValues fills it in the descriptor's column order.
                            object[] rowTemplate = descriptor.CreateRowTemplate();
                            reader.GetValues(rowTemplate);
                            retrieveList.Add(rowTemplate);
                        }

                        // Events are built here, before the finally closes the reader, so the
                        // returned array does not depend on the reader.
                        return retrieveList.Select(efd => new Event(record.DocumentId, efd)).ToArray();
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while querying or reading is rethrown as ApplicationException,
                    // with the original kept as the inner exception.
                    throw new ApplicationException("Can't get data rows", e);
                }
            }

            return Enumerable.Empty<Event>();
        }

        public static IEvent[] ReadMappingEvents(IDocumentStorage storage, TranslationTable definition, List<ParameterContainer> parameters, ExecutionContainer container, List<DataLoadFilter> filters, Guid rowId, IUpdateRow service)
        {
            DataRowMapper dataRowMapper = DataRowMapper.Create(definition, storage);
            RowDataMappersBuilder rowDataMappersBuilder = new RowDataMappersBuilder(storage);
            BaseEventMapperGeneratedClass rowMapper = rowDataMappersBuilder.CreateRowMapper(definition);
            ExternalQueryDefinition queryDefinition = new ExternalQueryDefinition(dataRowMapper, rowMapper, definition.IsInsertSelectQuery);
            queryDefinition.Parameters = parameters;
            queryDefinition.FilterEventWithNullDate = false;
            queryDefinition.AdditionFilters = filters;
            // Walks the root sources and their joined sources recursively; if any source's data
            // source has IsWS set, a generated row mapper is added and the query gets its own
            // mappers.
            if (definition.DBMapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources).Any(sourceBase => sourceBase.GetDataSource().IsWS))
            {
                rowDataMappersBuilder.AddRowMapper(new GeneratedRowMapperDefinition(dataRowMapper), definition);
                queryDefinition.Mappers = rowDataMappersBuilder.CreateMappers();
            }

            BaseExternalDataProvider provider = new BaseExternalDataProvider();

            List<IEvent> dimensionEvents = ExecuteDimensions(queryDefinition, provider, false, container, rowId, service);
            return dimensionEvents.ToArray();
        }

        private static List<IEvent> ExecuteDimensions(ExternalQueryDefinition queryDefinition, BaseExternalDataProvider provider, bool testingEnabled, ExecutionContainer container, Guid rowId, IUpdateRow service)
        {
            List<IEvent> events = new List<IEvent>();
            provider.Execute(
                queryDefinition,
                args =>
                    {
                        // Every event the provider emits is collected in order of arrival; the
                        // list is returned once Execute returns.
                        events.Add(args.RealEvent);
                    },
                testingEnabled,
                args =>
                    {
                        // Only BeginExecuteQuery notifications are handled. The query and its
                        // parameters are serialized as a QueryInfo with DataContractSerializer and
                        // written to the Query column of the ProcessingMetadata row whose RowId is
                        // rowId, so each later query start overwrites the previous one.
                        if (args is BeginExecuteQuery)
                        {
                            List<ParameterContainer> parameters = ((QueryExecutionArgs)args).Parameters;
                            QueryInfo info = new QueryInfo(((QueryExecutionArgs)args).Query, parameters, isMain: true);
                            DataContractSerializer serializer = new DataContractSerializer(typeof(QueryInfo));
                            StringWriter objectXML = new StringWriter();
                            serializer.WriteObject(new XmlTextWriter(objectXML), info);

                            ColumnValue retrieveColumnValue = new ColumnValue(DbType.Guid, rowId, "RowId", false);

                            List<ColumnValue> valuesList = new List<ColumnValue> { new ColumnValue(DbType.AnsiStringFixedLength, objectXML.ToString(), "Query", false) };

                            service.UpdateRow("ProcessingMetadata", valuesList, retrieveColumnValue);
                        }
                    },
                container,
                false);

            return events;
        }
    }
}
