/*
 * Runs an external query and turns the rows it returns into events, timing each stage along the
 * way. Execute builds an EventStructureBuilder and asks the DataReadersManager for the main
 * reader. For insert-select documents outside testing it keeps only the affected-row count.
 * Otherwise it loops over the rows through a DataRowProcessor: each row is converted to an
 * ExternalDataRow and handed to the builder, until the result limit is reached or the rows run
 * out. A single ExecuteState per provider is shared with the builder and the reader, so its totals
 * keep adding up across calls. GetRawResults is a separate static path that runs a plain query
 * string on its own connection, and PrintLog writes the query and its parameters to the log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Threading;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.TestData;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using log4net;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;

namespace IxbeDor.Insight.Storage.ExternalData
{
    /// <summary>
    /// Holds running totals for each processing stage: elapsed ticks plus a count of how many times
    /// the stage ran. ToString turns them into averages.
    /// </summary>
    public class ExecuteState
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExecuteState));

        public long ReadTick;
        public long ReadCount;
        public long GetValuesTick;
        public Int32 GetValuesCount;
        public long TransformDataTick;
        public Int32 TransformCount;
        public Int32 RowPerRecord;
        public Int32 RowPerRecordCount;
        public long ExtractDataTick;
        public Int32 ExtractDataCount;
        public long ConstructEventTick;
        public Int32 ConstructEventCount;
        public long CheckResultTick;
        public long AddToSaverTick;
        public Int32 RecordCount;

        public override string ToString()
        {
            var result = new StringBuilder();
            try
            {
                // Each line is written only when its count is nonzero, so nothing is ever divided
                // by zero. For example, ReadTick 3,000,000 over ReadCount 3 gives a TimeSpan of
                // 1,000,000 ticks, which is 100 ms.
                if (ReadCount != 0) result.AppendFormat("\nAverage read from reader={0} count {1} \n", new TimeSpan(ReadTick / ReadCount), ReadCount);
                if (GetValuesCount != 0) result.AppendFormat("Average get values from reader={0} count {1} \n", new TimeSpan(GetValuesTick / GetValuesCount), GetValuesCount);
                if (TransformCount != 0) result.AppendFormat("Average transform data row={0} count {1} \n", new TimeSpan(TransformDataTick / TransformCount), TransformCount);
                // Integer division that prints a plain number rather than a TimeSpan: RowPerRecord
                // 7 over a count of 2 prints 3.
                if (RowPerRecordCount != 0) result.AppendFormat("Average row per record={0} count {1} \n", (RowPerRecord / RowPerRecordCount), RowPerRecordCount);
                if (ExtractDataCount != 0) result.AppendFormat("Average extract data={0} count {1} \n", new TimeSpan(ExtractDataTick / ExtractDataCount), ExtractDataCount);
                if (ConstructEventCount != 0) result.AppendFormat("Average construct record={0} count {1} \n", new TimeSpan(ConstructEventTick / ConstructEventCount), ConstructEventCount);
                // Check-result and add-to-saver times share RecordCount as their divisor.
                if (RecordCount != 0)
                {
                    result.AppendFormat("Average check result={0} count {1} \n", new TimeSpan(CheckResultTick / RecordCount), RecordCount);
                    result.AppendFormat("Average add to saver={0} count {1} \n", new TimeSpan(AddToSaverTick / RecordCount), RecordCount);
                }
            }
            catch (Exception e)
            {
                // A formatting failure is logged, and whatever text was built up to that point is
                // still returned.
                _logger.Error(e);
            }

            return result.ToString();;
        }
    }
    /// <summary>
    /// Executes external queries, feeds the resulting rows to an event builder, and can report each
    /// transformation and each constructed record as a test step.
    /// </summary>
    public class BaseExternalDataProvider
    {
        /// <summary>
        /// Created once per provider and passed to every builder and reader, so the counters
        /// accumulate over repeated Execute calls.
        /// </summary>
        private readonly ExecuteState _state = new ExecuteState();
        private static readonly ILog _logger = LogManager.GetLogger(typeof(BaseExternalDataProvider));

        private readonly DataReadersManager _readersManager;
        /// <summary>
        /// Raised once for each row transformation and, through TestEventCreated, once for each
        /// record the builder constructs while testing.
        /// </summary>
        public event TestExecutionDelegate TestStepPassed;
        public DataReadersManager ReadersManager { get { return _readersManager; } }
        public ExecuteState State { get { return _state; } }
        /// <summary>
        /// The last builder's event name and algorithm state. Set after a completed run or on the
        /// insert-select path; a run that throws leaves the previous value in place.
        /// </summary>
        private Pair<string, EventStructureBuilder.AlgoritmState> _states;
        /// <summary>
        /// Assigned only on the insert-select path; otherwise it keeps its earlier value.
        /// </summary>
        private int _recordAffected;

        public int RecordAffected
        {
            get { return _recordAffected; }
        }

        public Pair<string, EventStructureBuilder.AlgoritmState> States
        {
            get { return _states; }
        }

        public BaseExternalDataProvider()
        {
            _readersManager = new DataReadersManager();
        }

        public BaseExternalDataProvider(DataReadersManager readersManager)
        {
            _readersManager = readersManager;
        }

        /// <summary>
        /// Convenience overload with no execution delegate; it opens no new connection.
        /// </summary>
        public virtual void Execute(ExternalQueryDefinition queries, EventCreatedDelegate eventDelegate, bool testingEnabled,
            ExecutionContainer container)
        {
            Execute(queries, eventDelegate, testingEnabled, null, container);
        }

        /// <summary>
        /// Handlers added to the reader, the readers manager and the builder are removed on both
        /// normal exits; if an exception is thrown, only the readers manager handler is removed and
        /// the error is logged and rethrown.
        /// </summary>
        public virtual void Execute(ExternalQueryDefinition query, EventCreatedDelegate eventDelegate, bool testingEnabled, TestExecutionDelegate executionDelegate, ExecutionContainer container, bool createNewConnection = false)
        {
                try
                {
                    var queryDescription = query.GetQueryDescription();

                    // The builder receives the shared _state, so its stage timings land in the
                    // same totals the provider reports.
                    var builder = new EventStructureBuilder(query, query.DatabaseTimeShift, query.RowMapper.Items, _state);

                    builder.EventCreated += eventDelegate;
                    // In testing mode every record the builder creates is also forwarded to
                    // TestStepPassed as a ConstructRecord step.
                    if (testingEnabled) builder.EventCreated += TestEventCreated;

                    // The using block disposes the reader on every exit, including the early
                    // return and any exception.
                    using (var reader = ReadersManager.CreateMainExternalReader(query, queryDescription, container, testingEnabled, TestEventCreated, createNewConnection))
                    {
                    if (executionDelegate != null)
                    {
                        // The delegate is attached to both the reader and the manager, so either
                        // one can report query execution.
                        reader.ExecuteQuery += executionDelegate;
                        ReadersManager.ExecuteQuery += executionDelegate;
                    }
                        // Init runs before RecordsAffected is read or any row is fetched.
                        reader.Init();
                        // Insert-select documents outside testing read no rows. Only the reader's
                        // affected-row count and the builder's state (never initialised with Init)
                        // are recorded.
                        if (!testingEnabled && query.RowMapper.Document.IsInsertSelectQuery)
                        {
                            _recordAffected = reader.RecordsAffected;
                            _states = new Pair<string, EventStructureBuilder.AlgoritmState>(builder.EventName, builder.State);
                            ReadersManager.Close(reader);
                            builder.EventCreated -= TestEventCreated;
                            if (executionDelegate != null)
                            {
                                reader.ExecuteQuery -= executionDelegate;
                                ReadersManager.ExecuteQuery -= executionDelegate;
                            }
                            return;
                        }
                        // The reader receives the shared state only on the row-reading path.
                        reader.State = _state;
                        // Disposing the processor closes and disposes the reader it wraps.
                        using (var processor = new DataRowProcessor(reader))
                        {
                            builder.Init();
                            foreach (var row in processor.GetRows())
                            {
                                // A negative ResultCount means no limit. With ResultCount 10, the
                                // loop stops once the builder holds 10 events; the row already
                                // fetched for that pass is dropped unprocessed. With ResultCount
                                // 0, the loop breaks on the first row.
                                if (query.ResultCount >= 0 && builder.State.EventsCount >= query.ResultCount)
                                {
                                    break;
                                }

                                // Measured in DateTime ticks, solely for the elapsed time passed
                                // to test listeners.
                                var startProcessTime = DateTime.Now.Ticks;

                                Exception exception = null;
                                ExternalDataRow dataRow = null;
                                var stopwatch = Stopwatch.StartNew();
                                // A conversion failure is caught and stored rather than thrown
                                // right away, so the test step below can still report the raw row
                                // that failed.
                                try
                                {
                                    dataRow = ExternalDataRow.Create(row, query.GeneretedMapper);
                                }
                                catch (Exception e)
                                {
                                    exception = e;
                                    _logger.Error("", e);
                                }
                                stopwatch.Stop();
                                // The transform time and count are recorded even when the
                                // conversion failed.
                                _state.TransformDataTick += stopwatch.ElapsedTicks;
                                _state.TransformCount++;
                                if (TestStepPassed != null)
                                {
                                    if (dataRow == null)
                                        TestStepPassed(new TestTransformExecutionArgs("RowTransformation", exception, row, null, DateTime.Now.Ticks - startProcessTime));
                                    else
                                    {
                                        // Raw values are moved to their record positions and
                                        // trimmed to the converted length, so listeners compare
                                        // matching columns. Six raw values against four converted
                                        // values keep the first four reordered values.
                                        object[] data = ReorderRawData(query, row);
                                        if (data.Length > dataRow.Data.Length)
                                            Array.Resize(ref data, dataRow.Data.Length);
                                        TestStepPassed(new TestTransformExecutionArgs("RowTransformation", exception, data, dataRow.Data, DateTime.Now.Ticks - startProcessTime));
                                    }
                                }
                                if (dataRow != null)
                                {
                                    try
                                    {
                                        // When testing with a SimpleCopyToMapper, the row becomes
                                        // a test event directly; every other case goes through
                                        // normal row transformation.
                                        if (testingEnabled && query.GeneretedMapper is SimpleCopyToMapper)
                                            builder.ConstructTestEvent(dataRow);
                                        else
                                            builder.TransformRow(dataRow);
                                    }
                                    catch (Exception e)
                                    {
                                        _logger.Error("", e);
                                        // The error is logged here, logged again by the outer
                                        // catch, and then propagates to the caller.
                                        throw;
                                    }
                                }

                                // A stored conversion failure ends the whole execution, but only
                                // after it has been reported to listeners.
                                if (exception != null)
                                    throw exception;
                            }
                            // Runs after a normal end or after the result-limit break. The builder
                            // state is captured after this call and before the readers close.
                            builder.Finishexecution();
                        _states = new Pair<string, EventStructureBuilder.AlgoritmState>(builder.EventName, builder.State);
                            // Closes the reader through the processor and then through the
                            // manager; disposal later closes it once more.
                            processor.CloseReaders();
                            ReadersManager.Close(reader);
                        }
                    builder.EventCreated -= TestEventCreated;
                    if (executionDelegate != null)
                    {
                        reader.ExecuteQuery -= executionDelegate;
                        ReadersManager.ExecuteQuery -= executionDelegate;
                    }
                }
                }
                catch (Exception e)
                {
                    if (executionDelegate != null)
                        ReadersManager.ExecuteQuery -= executionDelegate;
                    // The log entry names the document whose query failed and includes the full
                    // exception.
                    _logger.ErrorFormat("Can't execute query for record '{0}'. Error : {1}", query.RowMapper.DocumentName, e);
                    throw;
                }
        }

        /// <summary>
        /// Works on a copy of the raw row. For each mapped item, the value at IndexInQuery is
        /// copied to IndexInRecord; an index that is negative or out of range for either array
        /// skips that item. For example, IndexInQuery 3 and IndexInRecord 0 set result[0] to
        /// rawData[3]. Unmapped positions keep their raw values, and null Mappers returns a plain
        /// copy.
        /// </summary>
        private static object[] ReorderRawData(ExternalQueryDefinition query, object[] rawData)
        {
            var result = (object[]) rawData.Clone();

            if (query.Mappers != null)
            {
                foreach (DataRowMapper dataRowMapper in query.Mappers.MappersDefinitions)
                {
                    foreach (DimensionItem item in dataRowMapper.Items)
                    {
                        var elementMapper = dataRowMapper.FindElementMapper(item);
                        if (result.Length > elementMapper.IndexInRecord && rawData.Length > elementMapper.IndexInQuery &&
                            elementMapper.IndexInRecord >= 0 && elementMapper.IndexInQuery >= 0)
                            result[elementMapper.IndexInRecord] = rawData[elementMapper.IndexInQuery];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Passes the builder's exception, event and time on as a ConstructRecord step, and does
        /// nothing when no one is subscribed.
        /// </summary>
        private void TestEventCreated(EventExecutionArgs args)
        {
            if (TestStepPassed != null)
            {
                TestStepPassed(new TestNewEventExecutionArgs("ConstructRecord", args.Ex, args.RealEvent, args.Time));
            }
        }

        /// <summary>
        /// Opens its own connection and rearranges the parameters for that connection before
        /// running the query. It returns up to count rows as value arrays, where a negative count
        /// means all rows. With count 2, the third successful Read triggers the break; with count
        /// 0, the result is an empty list.
        /// </summary>
        public static List<Object[]> GetRawResults(ConnectionInformation connectionInfo, string queryString,
            List<SQLParameter> parameters, int count = -1)
        {
           
                try
                {
                    using (IDbConnection connection = ConnectionManager.GetDBConnection(connectionInfo))
                    {
                        ConnectionManager.OpenConnection(connection, connectionInfo);

                        // The final query text is read back from this builder after
                        // RearrangeParameters has been given it along with the parameters.
                        var finalQueryString = new StringBuilder(queryString);
                        var paramContainers =
                            QueryUtils.ConvertParamToContainer(QueryUtils.RearrangeParameters(finalQueryString,
                                parameters,
                                connectionInfo));
                        _logger.Info("Executing cache query.");
                        PrintLog(finalQueryString.ToString(), paramContainers, connectionInfo);
                        var reader = QueryUtils.ExecuteReader(connection, connectionInfo, finalQueryString.ToString(),
                            paramContainers);

                        List<Object[]> result = new List<object[]>();
                        int rowsCount = 0;
                        // Each row gets a fresh array sized to the reader's FieldCount.
                        while (reader.Read())
                        {
                            if (count >= 0 && rowsCount == count)
                                break;
                            var values = new object[reader.FieldCount];
                            reader.GetValues(values);
                            result.Add(values);
                            rowsCount++;
                        }
                        // The reader is closed explicitly; the using block disposes the connection
                        // on return.
                        reader.Close();

                        return result;
                    }
                }
                catch (Exception e)
                {
                    // The error is logged with the query text and then propagates to the caller.
                    _logger.Error("Couldn't execute query: {0}" + queryString, e);
                    throw;
                }
        }

        /// <summary>
        /// Wraps a data reader as a lazy sequence of rows, one new object array per row.
        /// </summary>
        protected class DataRowProcessor : IDisposable, IRowProcessor
        {
            readonly IDataReader _dataReader;
            private readonly int _columnsCount;

            internal DataRowProcessor(IDataReader dataReader)
            {
                _dataReader = dataReader;
                // The column count is read once here and reused as the array size for every row.
                _columnsCount = dataReader.FieldCount;
            }

            /// <summary>
            /// The iterator reads only as far as the caller enumerates, so breaking out of a
            /// foreach stops any further reads.
            /// </summary>
            private IEnumerable<object[]> InternalGetEnumerator()
            {
                while (_dataReader.Read())
                {
                    // A fresh array per row keeps earlier rows from being overwritten by later
                    // reads.
                    var values = new Object[_columnsCount];
                    _dataReader.GetValues(values);
                    yield return values;
                }
            }

            public IEnumerable<object[]> GetRows()
            {
                return InternalGetEnumerator();
            }

            public void CloseReaders()
            {
                _dataReader.Close();
            }

            public void Dispose()
            {
                _dataReader.Close();
                _dataReader.Dispose();
            }
        }

        /// <summary>
        /// The same, with the parameters in the SqlLayer form.
        /// </summary>
        public static void PrintLog(string query, List<IxbeDor.Insight.DBCore.SqlLayer.SqlParam> parameters, ConnectionInformation connectionInformation)
        {
            PrintLog(query, QueryUtils.ConvertParamToContainer(parameters), connectionInformation);
        }

        /// <summary>
        /// DateTime parameter values are formatted as "dd MMMM yyyy HH:mm"; all other values use
        /// default formatting. Everything is written as one Info entry together with the connection
        /// information and ConnectionManager.TimeOut.
        /// </summary>
        public static void PrintLog(string query, List<ParameterContainer> parameters, ConnectionInformation connectionInformation)
        {
            StringBuilder strBuilder = new StringBuilder();
            foreach (ParameterContainer parameterContainer in parameters)
            {
                if (parameterContainer.Value is DateTime)
                {
                    DateTime t = (DateTime)parameterContainer.Value;
                    strBuilder.AppendFormat("parameter name: {0}, value: {1} parameter type: {2}; ", parameterContainer.Name, t.ToString("dd MMMM yyyy HH:mm"), parameterContainer.Type);
                }
                else
                {
                    strBuilder.AppendFormat("parameter name: {0}, parameter value: {1} parameter type: {2}; ",
                    parameterContainer.Name, parameterContainer.Value, parameterContainer.Type);
                }
            }
            string tr = string.Format("query: {0}{1}Parameters: {2}{1} Connection string {3} Timeout {4}",
                query
                , Environment.NewLine, strBuilder, connectionInformation, ConnectionManager.TimeOut);

            _logger.Info(tr);
        }
    }
}
