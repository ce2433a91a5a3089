/*
 * Builds the row readers behind an external data query. GetBaseTableData runs the root table
 * group's query against a database or web service and stores the reader in readers[0].
 * CreateReader builds a reader for a child table group, using the main reader's current parent-key
 * values as constraint parameters. Both paths merge template and external parameters, pass the
 * query text through QueryUtils.RearrangeParameters and AddFiltersToQuery, and raise ExecuteQuery
 * before and after execution. CreateMainExternalReader passes TestReaderExecution to each new
 * ExternalDataReader, and Close detaches that handler again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DataDefs.WSDataSourceProvider;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;

namespace IxbeDor.Insight.Storage.ExternalData
{
    public class DataReadersManager
    {
        /// <summary>
        /// Set only when GetBaseTableData runs an insert-select document as a non-query outside
        /// testing; every other call leaves the previous count in place, starting from 0.
        /// </summary>
        private int _recordAffected;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(DataReadersManager));

        /// <summary>
        /// Raised when a query is executed, to report the execution to test listeners
        /// </summary>
        public event TestExecutionDelegate ExecuteQuery;

        /// <summary>
        /// get record affected
        /// </summary>
        public int RecordAffected
        {
            get { return _recordAffected; }
        }

        /// <summary>
        /// Finds the field path in the mapper's mapping and builds the parameter name from the
        /// found field and its table. An unknown path yields an empty string rather than null, so
        /// callers get a parameter with an empty name.
        /// </summary>
        public static string ConstructParametersRepresentation(DataRowMapper mapper, FieldKey fieldPath)
        {
            Tuple<IDBField, IDBTable, DBMappingSourceBase> retVal = mapper.Mapping.FindField(fieldPath);
            return retVal != null ? LightQueryUtils.ParameterRepresentation(retVal.Item1, retVal.Item2) : string.Empty;
        }

        /// <summary>
        /// Produces one container per parent group key, in ParentGroupKeys order. Each value is
        /// read from the main reader at the key's IndexInQuery, so the main reader must already be
        /// on a row. The type is left as Unknown.
        /// </summary>
        protected static List<ParameterContainer> CreateContraintsParameters(ExternalDataReader mainReader, QueryParts parts)
        {
            List<ParameterContainer> additionalParameters = new List<ParameterContainer>();
            foreach (ElementMapper element in parts.Group.ParentGroupKeys)
            {
                object valueObject = mainReader.GetValue(element.IndexInQuery);
                ParameterContainer container = new ParameterContainer(
                    ConstructParametersRepresentation(mainReader.Mapper, element.Key), valueObject,
                    ETypeKind.Unknown);
                additionalParameters.Add(container);
            }

            return additionalParameters;
        }

        /// <summary>
        /// Creates a reader for a child table group
        /// </summary>
        /// <param name="query">query</param>
        /// <param name="mainReader">main reader</param>
        /// <param name="part">query part</param>
        /// <param name="parameters">parameters</param>
        /// <param name="connection">connection</param>
        /// <param name="fieldCount">field count</param>
        /// <param name="information">info</param>
        /// <param name="provider">provider</param>
        /// <param name="fakeQuery">query text reported to test listeners</param>
        /// <returns></returns>
        protected virtual IRowReader CreateDatabaseReader(string query, ExternalDataReader mainReader, QueryParts part,
                                                          List<ParameterContainer> parameters, IDbConnection connection,
                                                          int fieldCount,
                                                          DataSource information, DataRowMapper provider, string fakeQuery)
        {
            // Defaults to an empty reader with the group's column count, so a failed execution
            // gives the caller a reader with no rows instead of null. Unlike the main query,
            // failures here are logged and reported but not rethrown.
            IRowReader reader = new EmptyRowReader(fieldCount);
            long ticksToExecute = 0;
            ETestResult result = ETestResult.Passed;
            Exception testException = null;
            if (ExecuteQuery != null)
                ExecuteQuery(new MessageExecutionArgs("BeforeExecuteQuery", null, 0L, true));
            try
            {
                // DateTime ticks are 100 ns each, so a 25 ms execution reports 250,000 ticks.
                long ticksStart = DateTime.Now.Ticks;
                if (information.IsWS)
                {
                    _logger.Info("Read data from web service " + information.Connection.ConnectionString);
                    DBMappingSourceBase source = part.Group.RootTable;

                    // The converted additional parameters are appended to the caller's list
                    // itself, so they also appear in the parameters reported to listeners below.
                    parameters.AddRange(ConvertParameters(source.AdditionalParameters, parameters));
                    // The out argument overwrites query with the text produced by the extractor,
                    // but listeners still receive fakeQuery.
                    List<object[]> wsRows = WSDataExtractor.Extract(mainReader.QueryDefinition.Mappers.Assebmly, information, source, mainReader.Mapper, parameters, out query);
                    _logger.InfoFormat("Read {0} records", wsRows.Count);
                    ticksToExecute = DateTime.Now.Ticks - ticksStart;
                    // Wraps the extracted rows and sizes each row by the group's select-list field
                    // count.
                    reader = new WSExternalReader(wsRows, part.Group.SelectListFieldsCount);
                }
                else
                {
                    BaseExternalDataProvider.PrintLog(query, parameters, information.Connection);
                    reader = new DatabaseRowReader(QueryUtils.ExecuteReader(connection, information.Connection, query, parameters));

                    // Measures only the ExecuteReader call, not the later reading of rows.
                    ticksToExecute = DateTime.Now.Ticks - ticksStart;
                }
            }
            catch (Exception ex)
            {
                result = ETestResult.Failed;
                testException = ex;
                _logger.Error("", ex);
            }

            // Raised on success and on failure; testException stays null when the execution
            // passed.
            if (ExecuteQuery != null)
                ExecuteQuery(new TestQueryExecutionArgs("CreateChildRecord", testException, fakeQuery,
                                                        parameters, result,
                                                        ticksToExecute, true));
            return reader;
        }

        /// <summary>
        /// If any parent key has no reader in the main reader at its position, this returns a
        /// NullRowReader and sends no child query. Otherwise parameters are collected in this
        /// order: template parameters, the main reader's external parameters, then the parent-key
        /// constraints.
        /// </summary>
        public virtual IRowReader CreateReader(ExternalDataReader mainReader, int groupIndex, IDbConnection connection, DataSource information)
        {
            QueryParts parts = mainReader.Mapper.QueryTemplates[groupIndex];
            foreach (ElementMapper groupKey in parts.Group.ParentGroupKeys)
            {
                int index;
                IRowReader parentReader = mainReader.GetDataReaderByFieldPosition(groupKey.IndexInQuery, out index);
                if (parentReader == null)
                    return new NullRowReader();
            }
            // The column count comes from the table group with the same index as the query
            // template.
            int fieldCount = mainReader.Mapper.TableGroups[groupIndex].SelectListFields.Count;
            List<ParameterContainer> additionalParameters = new List<ParameterContainer>(parts.Parameters);

            List<ParameterContainer> contraints = CreateContraintsParameters(mainReader, parts);

            additionalParameters.AddRange(mainReader.ExternalParameters);
            additionalParameters.AddRange(contraints);

            // The builder is handed to RearrangeParameters, and the query text is read from it
            // only after that call, so any change that call makes to the text is kept.
            StringBuilder sb = new StringBuilder(mainReader.QueryDescription.FindQuery(parts.Group).QueryStr);

            List<ParameterContainer> paramTemp = QueryUtils.RearrangeParameters(mainReader.Mapper, sb, parts.Group,
                                                                                additionalParameters);
            string query = sb.ToString();
            // The query is updated by reference with the additional filters. The returned text is
            // what listeners are shown.
            string fakeQuery = QueryUtils.AddFiltersToQuery(information, ref query, mainReader.QueryDefinition.AdditionFilters, true);

            return CreateDatabaseReader(query, mainReader, parts, paramTemp, connection,
                                        fieldCount, information, mainReader.Mapper, fakeQuery);
        }

        /// <summary>
        /// Passes this manager and its TestReaderExecution proxy into the reader.
        /// createNewConnection is handed through unchanged.
        /// </summary>
        public virtual ExternalDataReader CreateMainExternalReader(ExternalQueryDefinition query,
                                                            QueryDescription description, ExecutionContainer container,
                                                            bool testingEnabled, Action<EventExecutionArgs> testEventCreated,
                                                            bool createNewConnection = false)
        {
            return new ExternalDataReader(this, query, description, TestReaderExecution, container,
                                          testingEnabled, testEventCreated, createNewConnection);
        }

        /// <summary>
        /// proxy for RaiseTestEvent
        /// </summary>
        /// <param name="args">test execution arguments</param>
        protected void TestReaderExecution(TestExecutionArgs args)
        {
            // Forwards events raised by an ExternalDataReader to this manager's own ExecuteQuery
            // subscribers.
            if (ExecuteQuery != null)
                ExecuteQuery(args);
        }

        /// <summary>
        /// Only unhooks the event handler and does not close or dispose the reader. A null reader
        /// is ignored.
        /// </summary>
        public void Close(ExternalDataReader reader)
        {
            if (reader == null) return;

            reader.ExecuteQuery -= TestReaderExecution;
        }

        /// <summary>
        /// Returns whether the main reader is positioned on a first row. readers and connections
        /// need at least one slot, because index 0 is written for the reader and read for the
        /// database connection. On failure the exception is reported to listeners and then
        /// rethrown.
        /// </summary>
        public bool GetBaseTableData(DataSource info, DataRowMapper mapper,
                                     ExternalQueryDefinition queryDefinition,
                                     QueryDescription queryDescription,
                                     List<ConnectionContainer> connections,
                                     List<IRowReader> readers,
                                     List<ParameterContainer> externalParameters, Guid batchId, bool testingEnabled,
                                     Action<EventExecutionArgs> testEventCreated)
        {
            bool mainReaderReadStatus;
            string query;
            // Starts empty, so a failure before the filters are applied reports an empty query
            // text.
            string fakeQuery = string.Empty;
            List<ParameterContainer> paramTemp = new List<ParameterContainer>();

            long ticksToExecute = 0;
            ETestResult result = ETestResult.Passed;
            try
            {
                // Template 0 belongs to the root table group, and its connection is used for both
                // the web-service and database paths.
                ConnectionInformation connInfo = mapper.QueryTemplates[0].Group.Connection;

                long ticksStart = DateTime.Now.Ticks;

                // The web-service branch returns early. It appends the converted additional
                // parameters to the caller's externalParameters list.
                if (info.IsWS)
                {
                    _logger.Info("Read data from web service " + connInfo.ConnectionString);
                    DBMappingSourceBase source = mapper.Mapping.RootSources[0];
                    externalParameters.AddRange(ConvertParameters(source.AdditionalParameters, externalParameters));
                    //doesn't use filters and additional filters becauses it's whole data source as one parameter
                    List<object[]> wsRows = WSDataExtractor.Extract(queryDefinition.Mappers.Assebmly, info, source, mapper,
                                                                     externalParameters,
                                                                     out query);

                    // Duplicates are judged only on the fields listed in RealEventBuilderIndex[0],
                    // so rows that differ elsewhere still collapse into one.
                    if (mapper.Mapping.Distinct)
                    {
                        wsRows = wsRows.Distinct(new ObjectArrayComparer(mapper.RealEventBuilderIndex[0].Fields)).ToList();
                    }

                    // Finds the table group that contains the root source, to learn how many
                    // columns each row has.
                    TableGroup tableGroup = mapper.TableGroups.Find(group => group.Tables.Contains(source));

                    readers[0] = new WSExternalReader(wsRows, tableGroup.SelectListFieldsCount);

                    if (ExecuteQuery != null)
                        ExecuteQuery(new MessageExecutionArgs("BeforeExecuteQuery", null, 0L, true));

                    _logger.InfoFormat("Read {0} records", wsRows.Count);
                    ticksToExecute = DateTime.Now.Ticks - ticksStart;

                    // paramTemp is still the empty list here, so listeners receive no parameters
                    // for a web-service read.
                    if (ExecuteQuery != null)
                        ExecuteQuery(new TestQueryExecutionArgs("CreateMainRecord", null,
                                                                query, paramTemp, result,
                                                                ticksToExecute, true));

                    // Moves to the first row. It returns false when the service returned no rows.
                    mainReaderReadStatus = readers[0].Read();

                    return mainReaderReadStatus;
                }

                // An already open connection is reused as is; only a closed one is opened.
                IDbConnection conn = connections[0]._connection;
                if (conn.State == ConnectionState.Closed)
                {
                    ConnectionManager.OpenConnection(connections[0]._connection, connInfo);
                }

                List<ParameterContainer> parameters = new List<ParameterContainer>(mapper.QueryTemplates[0].Parameters);
                // Trigger parameters are numbered after the template parameters. With 3 template
                // parameters the first trigger index is 3, and the ref argument carries the
                // running index through every call below.
                int customTriggerIndex = mapper.QueryTemplates[0].Parameters.Count;
                // For each root source, every derived field's transformation expression is added
                // first (flag true), then the source's time filter (flag false).
                foreach (DBMappingSourceBase root in mapper.Mapping.RootSources)
                {
                    foreach (DerivedField derivedField in root.DerivedFields)
                    {
                        parameters.AddRange(mapper.Helper.GetTriggerParameter(connInfo, ref customTriggerIndex,
                                                                              derivedField
                                                                                  .TransformationExpression, true));
                    }
                    parameters.AddRange(mapper.Helper.GetTriggerParameter(connInfo, ref customTriggerIndex,
                                                                          root.TimeFilter, false));
                }
                // External parameters override same-named ones. If the template has "@from" and
                // the caller supplies "@from", only the caller's container is kept, and it is
                // appended at the end.
                parameters.RemoveAll(container => externalParameters.Find(
                    parameterContainer => parameterContainer.Name.Equals(container.Name)) != null);
                parameters.AddRange(externalParameters);

                StringBuilder sb = new StringBuilder(
                    queryDescription.FindQuery(mapper.TableGroups[0]).QueryStr);

                // The connection id is not sent as a bound parameter. It is removed from the list
                // here and later written into the SQL text as a literal constant.
                string connName = "<ConnectionId>";
                ParameterContainer connectionIdParameter = parameters.Find(container => container.Name == connName);
                if (connectionIdParameter != null)
                {
                    parameters.Remove(connectionIdParameter);
                }

                paramTemp = QueryUtils.RearrangeParameters(mapper, sb, mapper.TableGroups[0], parameters);

                query = sb.ToString();
                // The connection-filtered list parameterTemps is what gets executed, while
                // paramTemp is what is logged and reported to listeners.
                List<ParameterContainer> parameterTemps = QueryUtils.ConvertParamToContainer(ConnectionManager.FilterParameters(connInfo,
                    QueryUtils.ConvertParamFromContainer(paramTemp)));

                fakeQuery = QueryUtils.AddFiltersToQuery(info, ref query, queryDefinition.AdditionFilters, true);
                // The batch Guid, wrapped in single quotes, replaces the placeholder in both the
                // executed text and the reported text.
                query = query.Replace("<BATCHID>", string.Format("'{0}'", batchId));
                fakeQuery = fakeQuery.Replace("<BATCHID>", string.Format("'{0}'", batchId));

                if (connectionIdParameter != null)
                {
                    // Renders the connection id value as a SQL literal of the converted database
                    // type for this connection.
                    query = query.Replace(connName, new SQLConstant(TypeConversion.ConvertToDbType(connectionIdParameter.Type), connectionIdParameter.Value)
                                                        .GetSQL(new QueryEnvironment(connInfo, false)));
                    fakeQuery = fakeQuery.Replace(connName, new SQLConstant(TypeConversion.ConvertToDbType(connectionIdParameter.Type), connectionIdParameter.Value)
                                                        .GetSQL(new QueryEnvironment(connInfo, false)));
                }

                BaseExternalDataProvider.PrintLog(query, paramTemp, connInfo);

                if (ExecuteQuery != null)
                {
                    ExecuteQuery(new MessageExecutionArgs("BeforeExecuteQuery", null, 0L, true));
                    ExecuteQuery(new BeginExecuteQuery(fakeQuery, paramTemp));
                }

                // There are three outcomes. A normal document runs as a reader. An insert-select
                // document also runs as a reader when testing is enabled. Otherwise it runs as a
                // non-query that returns no rows.
                if (!mapper.Document.IsInsertSelectQuery)
                {
                    IDataReader dataReader = QueryUtils.ExecuteReader(conn, connInfo, query, parameterTemps);

                    readers[0] = new DatabaseRowReader(dataReader);
                    // Read is called on the underlying data reader, so the wrapper stores a reader
                    // that is already on its first row.
                    mainReaderReadStatus = dataReader.Read();
                }
                else
                {
                    if (testingEnabled)
                    {
                        IDataReader dataReader = QueryUtils.ExecuteReader(conn, connInfo, query, parameterTemps);

                        readers[0] = new DatabaseRowReader(dataReader);
                        mainReaderReadStatus = dataReader.Read();
                    }
                    else
                    {
                        // The affected-row count is kept for RecordAffected. The method then
                        // returns false, and readers[0] is left as it was.
                        _recordAffected = QueryUtils.ExecuteNonQuery(conn,
                                                                     connInfo, query,
                                                                     parameterTemps);

                        mainReaderReadStatus = false;
                    }
                }

                // Covers everything from the connection open through execution and the first Read.
                ticksToExecute = DateTime.Now.Ticks - ticksStart;
            }
            catch (Exception ex)
            {
                // The failure event passes Debug as its final flag where the other events pass
                // true. A bare throw then rethrows the original exception.
                result = ETestResult.Failed;
                _logger.Error("Cannot execute main reader.", ex);
                if (ExecuteQuery != null)
                    ExecuteQuery(new TestQueryExecutionArgs("CreateMainRecord", ex, fakeQuery,
                                                            paramTemp, result,
                                                            ticksToExecute, Debug));

                throw;
            }

            if (ExecuteQuery != null)
                ExecuteQuery(new TestQueryExecutionArgs("CreateMainRecord", null, fakeQuery,
                                                        paramTemp, result,
                                                        ticksToExecute, true));

            return mainReaderReadStatus;
        }

        /// <summary>
        /// Read only when the failure event of the main query is built.
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// Handles only MathExpression parameters; any other expression is skipped. The first
        /// Constant element supplies the value and type. Without one, the first
        /// CustomQueryParameterOperand is matched by its Representation against external parameter
        /// names. When neither element is present, or no external parameter matches, the additional
        /// parameter is dropped.
        /// </summary>
        private List<ParameterContainer> ConvertParameters(List<AdditionalParameters> additionParameters,
                                                           List<ParameterContainer> externalParameters)
        {
            List<ParameterContainer> parameters = new List<ParameterContainer>();
            foreach (AdditionalParameters additionalParameter in additionParameters)
            {
                if (additionalParameter.Expression is MathExpression)
                {
                    Constant constant =
                        (Constant)
                        ((MathExpression)additionalParameter.Expression).ExpressionElements.ToList().Find(
                            element => element is Constant);
                    if (constant != null)
                    {
                        parameters.Add(new ParameterContainer(additionalParameter.Name, constant.GetValue(),
                                                              constant.ValueType));
                    }
                    else
                    {
                        CustomQueryParameterOperand parameter =
                            (CustomQueryParameterOperand)((MathExpression)additionalParameter.Expression).ExpressionElements.ToList()
                                                                                  .Find(
                                                                                      element =>
                                                                                      element is CustomQueryParameterOperand);
                        if (parameter != null)
                        {
                            ParameterContainer container =
                                externalParameters.Find(
                                    container1 =>
                                    container1.Name.Equals(parameter.Representation));
                            if (container != null)
                            {
                                // The value and type are copied from the matching external
                                // parameter, under the additional parameter's own name.
                                parameters.Add(new ParameterContainer(additionalParameter.Name,
                                                                      container.Value,
                                                                      container.Type));
                            }
                        }
                    }
                }
            }
            return parameters;
        }
    }
}
