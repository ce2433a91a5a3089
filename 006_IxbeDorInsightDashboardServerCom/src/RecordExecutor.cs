/*
 * Runs one record's external query through a data provider and streams each returned row into the
 * request's record saver. CreateExecutor wires up the provider, the row mappers, an
 * ExecutionContainer for the data connection and a query definition. Execute then fills that query
 * definition from the request and receives a callback for each row. It normalises each row with
 * CheckResult, skips rows whose time value is null, and passes the rest to request.Saver. A second
 * callback sums query time and writes the serialized query into the ProcessingMetadata row named
 * by request.RowId. After the provider finishes, Execute logs one warning per string field that
 * was cut and flushes the saver.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace IxbeDor.Insight.DashboardServer.Common
{
    public class RecordExecutor
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RecordExecutor));

        /// <summary>
        /// Passed to Provider.Execute so the provider can use the external connection and the
        /// DataDBInfo registered by CreateExecutor.
        /// </summary>
        private ExecutionContainer _container;

        public ExternalQueryDefinition QueryDefinition { get; set; }
        public BaseExternalDataProvider Provider { get; set; }
        public IDocumentStorage Repository { get; set; }
        public RowDataMappers RowMappers { get; set; }

        public IDataLoad DataLoadService { get; set; }

        public ExecutionContainer Container { get => _container; set => _container = value; }

        public ExecuteResult Execute(ExecuteRequest request)
        {
            var executeResult = new ExecuteResult();
            var parameters = GetParameters(request);
            var @record = request.Record;

            // A fresh row mapper is generated for every request. The fields below overwrite the
            // shared QueryDefinition, so after a call it holds the settings of the last request.
            var rowMapper = QueryGenerator.GenerateRecordQueries(record, Repository, request.Connection, true, request.OnDemandTables);
            QueryDefinition.EventId = @record.Id;
            QueryDefinition.EventName = @record.Name;
            QueryDefinition.ResultCount = -1;
            QueryDefinition.Parameters = parameters;
            QueryDefinition.DatabaseTimeShift = request.TimeShift;
            QueryDefinition.ShiftRecordTime = @record.DBMapping.GetBaseConnection().ConvertOnlyEventTime;
            QueryDefinition.AdditionFilters = request.Filters;
            RowMappers.SetRowMapperDefinition(rowMapper);
            QueryDefinition.RowMapper = rowMapper;
            QueryDefinition.Mappers = RowMappers;

            // Maps a field's display name to the longest original length seen for that field.
            // CheckResult fills it, and it is reported once the run ends.
            Dictionary<string, int> maximumLimit = new Dictionary<string, int>();

            Provider.Execute(
                QueryDefinition,
                args =>
                {
                    // Rows without a RealEvent are neither saved nor counted.
                    if (args.RealEvent == null) return;

                    // A row is skipped only when CheckResult finds its time value null and the
                    // record's DB mapping has an element for the time dimension. If that mapping
                    // is empty, the row is still saved. In that case CheckResult has returned
                    // early, so the row's strings were not trimmed and its dates were not
                    // converted.
                    if (CheckResult(maximumLimit, args.RealEvent, @record.Items, executeResult, @record.TimeDimensionId) && @record.DBMapping.FindMappedElement(@record.TimeDimensionId).Count > 0)
                    {
                        executeResult.RecordWithNullDateCount++;
                        return;
                    }

                    var sw = Stopwatch.StartNew();

                    Provider.State.CheckResultTick += sw.ElapsedTicks;

                    // Restarting the stopwatch makes AddToSaverTick measure only the saver's
                    // AddEvent call.
                    sw.Restart();

                    // The row data must be an object array. Each row is stamped with the request's
                    // batch id.
                    request.Saver.AddEvent((object[])((IEvent)args.RealEvent).Data, request.BatchId);
                    Provider.State.AddToSaverTick += sw.ElapsedTicks;

                    // TotalCount counts only rows handed to the saver, not skipped or empty ones.
                    executeResult.TotalCount++;
                },
                request.TestingEnabled,
                (TestExecutionArgs args) =>
                {
                    if (args is TestQueryExecutionArgs testArgs)
                    {
                        executeResult.QueryExecutedTime += testArgs.Time;
                    }

                    // On every query start, the query and its parameters are serialized to XML
                    // with DataContractSerializer and stored in the Query column. If several
                    // queries run, the last one to start is what remains.
                    if (args is BeginExecuteQuery beginExecuteQueryArgs)
                    {
                        var parms = beginExecuteQueryArgs.Parameters;
                        QueryInfo queryInfo = new QueryInfo(beginExecuteQueryArgs.Query, parms, true);
                        DataContractSerializer ser = new DataContractSerializer(typeof(QueryInfo));
                        StringWriter sw = new StringWriter();
                        ser.WriteObject(new XmlTextWriter(sw), queryInfo);
                        ColumnValue idValue = new ColumnValue(DbType.Guid, request.RowId, "RowId");
                        var list = new List<ColumnValue>
                        {
                            new ColumnValue(DbType.AnsiStringFixedLength, sw.ToString(), "Query")
                        };

                        DataLoadService.UpdateRow("ProcessingMetadata", list, idValue);
                    }
                }, _container, request.CreateNewConnection);

            // For example, with a field Length of 50, values of 60 and 80 characters give a single
            // warning that suggests 80.
            foreach (KeyValuePair<string, int> pair in maximumLimit)
                DataLoadService.AddServerLog(new LogItem(EMessageLevel.Warning, $"Data in a string field \"{pair.Key}\" is too long and were cut off for entries in the database. Please Increase the parameter \"Length\" to a value of {pair.Value}."));

            // The saver buffers rows, so nothing reaches the target table until this flush after
            // the provider returns.
            request.Saver.Save();
            executeResult.ExecuteState = Provider.State.ToString();
            // When no row passed through the callback, the count reported by the provider is used
            // instead.
            if (executeResult.TotalCount == 0)
            {
                executeResult.TotalCount = Provider.RecordAffected;
            }
            return executeResult;
        }

        private static ExternalQueryDefinition CreateExternalQueryDefinition(
            IDocumentStorage repository,
            RecordDocument @record,
            IOnDemandTables onDemandTables)
        {
            // The generated mapper can be null when none matches the record id. The row mapper is
            // always created.
            var mapper = GetMapperGeneratedClass(repository, @record, onDemandTables, out var rowMapper);

            return new ExternalQueryDefinition(rowMapper, mapper, @record.IsInsertSelectQuery);
        }

        /// <summary>
        /// Builds the record's row mapper through the out parameter and returns the generated
        /// mapper class registered under the record's id, or null if there is none.
        /// </summary>
        private static BaseEventMapperGeneratedClass GetMapperGeneratedClass(
            IDocumentStorage repository,
            RecordDocument realEvent,
            IOnDemandTables onDemandTables,
            out DataRowMapper rowMapper)
        {
            rowMapper = DataRowMapper.Create(realEvent, repository, onDemandTables);

            var manager = new RowDataMappersBuilder(repository);

            var mappers = manager.GetOrGenerateMapper(realEvent);

            if (!mappers.TryGetMapperByIdealId(realEvent.Id, out var mapperClass))
                return null;

            return mapperClass;
        }

        /// <summary>
        /// Checks a row against masterRecord, position by position, so ev.Data needs at least
        /// masterRecord.Count entries. The first pass returns true as soon as the time dimension's
        /// value is null or DBNull, and then the row is left unchanged. The second pass edits
        /// ev.Data in place: it trims strings longer than a positive Length, records the longest
        /// original length in maximumLimit, converts date values to DateTime, and widens
        /// executeResult.Times. The method returns false when no null time value was found.
        /// </summary>
        public static bool CheckResult(Dictionary<string, int> maximumLimit, IEvent ev, DimensionItemCollection masterRecord, ExecuteResult executeResult, string timeDimensionId = null)
        {
            for (int index = 0; index < masterRecord.Count; index++)
            {
                var masterDimension = masterRecord[index];
                var value = ((object[])ev.Data)[index];
                if (value == null || value == DBNull.Value)
                {
                    // Null values in other dimensions, or any null when timeDimensionId is empty,
                    // do not reject the row.
                    if (!string.IsNullOrEmpty(timeDimensionId) && masterDimension.Id.Equals(timeDimensionId))
                    {
                        return true;
                    }
                }
            }

            for (int index = 0; index < masterRecord.Count; index++)
            {
                var masterDimension = masterRecord[index];
                var value = ((object[])ev.Data)[index];
                if (value != null && value != DBNull.Value)
                {
                    if (masterDimension.Type == ETypeKind.String)
                    {
                        string val = ((object[])ev.Data)[index] as string;
                        // A Length of zero or less means the string is never trimmed.
                        if (val != null && masterDimension.Length > 0 && val.Length > masterDimension.Length)
                        {
                            ((object[])ev.Data)[index] = val.Substring(0, masterDimension.Length);
                            if (!maximumLimit.ContainsKey(masterDimension.DisplayName))
                                maximumLimit.Add(masterDimension.DisplayName, 0);
                            if (maximumLimit[masterDimension.DisplayName] < val.Length)
                            {
                                maximumLimit[masterDimension.DisplayName] = val.Length;
                            }
                        }
                    }
                    else if (masterDimension.Type == ETypeKind.DateTime && executeResult != null)
                    {
                        if (!executeResult.Times.ContainsKey(masterDimension.Id))
                        {
                            // Each dimension gets one pair, seeded with InfinityTo and
                            // InfinityFrom. First keeps the earliest value seen and Second the
                            // latest.
                            executeResult.Times.Add(masterDimension.Id, new Pair<DateTime, DateTime>(DateTimeInterval.InfinityTo, DateTimeInterval.InfinityFrom));
                        }

                        var pair = executeResult.Times[masterDimension.Id];
                        // The converted DateTime is written back, so the saver receives a DateTime
                        // even when the source returned a string.
                        var currentTimeValue = ConvertToDatetime(value);

                        ((object[])ev.Data)[index] = currentTimeValue;

                        if (pair.First > currentTimeValue)
                            pair.First = currentTimeValue;
                        if (pair.Second < currentTimeValue)
                            pair.Second = currentTimeValue;
                    }
                }
            }
            return false;
        }

        private static DateTime ConvertToDatetime(object o)
        {
            // Strings are parsed with the current culture. A value that is neither a string nor a
            // DateTime throws InvalidCastException.
            if (o is string)
                return DateTime.Parse(o.ToString());
            else
                return (DateTime)o;
        }

        /// <summary>
        /// Supplies the &lt;FromDate&gt;, &lt;ToDate&gt; and &lt;ConnectionId&gt; placeholders. The
        /// connection id is typed by request.IdType, not by a fixed kind.
        /// </summary>
        private static List<ParameterContainer> GetParameters(ExecuteRequest request) => new List<ParameterContainer>
        {
            new ParameterContainer("<FromDate>", request.Interval.From, ETypeKind.DateTime),
            new ParameterContainer("<ToDate>", request.Interval.To, ETypeKind.DateTime),
            new ParameterContainer("<ConnectionId>", request.ConnectionId, request.IdType),
        };


        /// <summary>
        /// If the data source document fails to load, a warning is logged and DataDBInfo stays
        /// unset, but the executor is still returned. Provider, RowMappers, Container,
        /// DataLoadService and QueryDefinition are all set here, and Execute depends on every one
        /// of them.
        /// </summary>
        public static RecordExecutor CreateExecutor(IDocumentStorage repository, IDataLoad dataLoad, ConnectionInformation dataConnectionInfo, IDbConnection dataConnection, 
            RecordDocument record, Guid batchId, Guid dataConnectionId,  IOnDemandTables onDemandTables)
        {
            var executor = new RecordExecutor();
            executor.Provider = new BaseExternalDataProvider(new DataReadersManager());
            executor.Repository = repository;

            var manager = new RowDataMappersBuilder(repository);
            executor.RowMappers = manager.GetOrGenerateMapper(record);

            var container = new ExecutionContainer {BatchId = batchId};
            container.AddExternalConnection(dataConnectionInfo, dataConnection);
            container.DataDBId = dataConnectionId;

            try
            {
                container.DataDBInfo = repository.LoadDocument<DataSource>(dataConnectionId);
            }
            catch (Exception e)
            {
                _logger.Warn($"Can`t load datasource id={dataConnectionId}",e);
            }

            executor.Container = container;
            executor.DataLoadService = dataLoad;

            executor.QueryDefinition = CreateExternalQueryDefinition(repository, record, onDemandTables);

            return executor;
        }
    }
}
