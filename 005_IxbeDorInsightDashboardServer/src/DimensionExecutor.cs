/*
 * Loads translation-table (dimension) data for each task and merges it into the dimension store.
 * Execute keeps the execution container, filters the tasks and hands all of them to the base
 * extractor loop as one group. ExecuteInner wraps a single task in a metadata record and calls
 * DataLoad. DataLoad builds its from/to parameters with GetParameters, fetches the events, reports
 * over-long strings, records the counts and merges the events, and can also save the last event
 * time. ExecuteInner, DataLoad and GetParameters read the container stored by Execute, so Execute
 * must run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.SqlTypes;
using System.Linq;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using log4net;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DashboardServer.WinApp;

namespace IxbeDor.Insight.DashboardServer
{
    public class DimensionExecutor : MultyDocumentExecuter
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof (DimensionExecutor));
        /// <summary>
        /// Set in Execute and read by ExecuteInner, DataLoad and GetParameters; it stays null until
        /// Execute has run.
        /// </summary>
        private ExecutionContainer _container;

        public DimensionExecutor(JobSettings job, SQLConfig config, NewSQLAdapter adapter,
            ExecutionStep step)
            : base (job, config, adapter, step)
        {
        }

        public override void Execute(ExecutionContainer executionContainer)
        {
            _container = executionContainer;

            FilterTasks(Tasks);

            var tasksWithPriority = new List<SortedResultItem>();
            // All tasks go into one group with priority 0, so they are not ordered by priority.
            tasksWithPriority.Add(new SortedResultItem(0, Tasks));
            RunExtractors(tasksWithPriority);
        }


        public override void ExecuteInner(Task task)
        {
            var container = _container.GetRecordContainer(task.Event, EExecuteObject.TT);
            var timer = Stopwatch.StartNew();

            var table = task.TranslationTable;

            container.Name = table.Name;

            // The metadata record is created before loading so that the returned id can be marked
            // as success or error afterwards.
            Guid recordId = NewSQLAdapter.AddMetaDataInfo(_container, container, Step, null);
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, "Begin extracting Translation Table: " + table.Name));

            try
            {
                DataLoad(task, table, container, recordId);
                NewSQLAdapter.UpdateMetadataInfSuccess(container, timer.Elapsed, recordId);
            }
            catch (Exception ex)
            {
                ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, "Error while extracting Translation Table: " + table.Name, ex));
                NewSQLAdapter.UpdateMetadataInfError(ex, recordId, timer.Elapsed, _container, container, Step);

                // With this flag set the failure is rethrown as a ServerException; otherwise the
                // error is stored on the record container and the method returns normally.
                if (_container.CancelExecutionIfAnyStepFails)
                    throw new ServerException("Cancel execution.", ex);
                container.Error = ex;

            }

        }

        private void DataLoad(Task task, TranslationTable table, InfoContainer container, Guid recordId)
        {
            var events = GlobalServiceProvider.GetService<IDataLoad>().
                DataLoadForDimension(Config.Repository, table, GetParameters(task, container),
                                                _container, _job.Filters, recordId);

            // CheckResult fills this with field names and values; each entry is reported below as
            // a field name and a suggested Length.
            var resultDictionary = new Dictionary<string, int>();
            foreach (var eventItem in events)
            {
                RecordExecutor.CheckResult(resultDictionary, eventItem, table.Items, null);
            }

            foreach (var item in resultDictionary)
            {
                ServerLoggerWrap.AddToLog(EMessageLevel.Warning, string.Format("Data in a string field \"{0}\" is too long and were cut off for entries in the database. Please Increase the parameter \"Length\" to a value of {1}.", item.Key, item.Value));
            }

            container.ResultCount = events.Length;
            Adapter.UpdateMetadataInfResult(events.Length, container.MinRecordTime(), container.MaxRecordTime(), recordId);
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, "Extracting " + events.Length + " Translation Table elements."));

            // The document is loaded only so its name can appear in the debug messages.
            var tTable = Config.Repository.LoadDocument<TranslationTable>(task.Event);
            _logger.DebugFormat("Begin process dimension. name={1} Count={0}", events.Length, tTable.Name);

            GlobalServiceProvider.GetService<IDataLoad>().MergeDimension(task.Event, events);
            _logger.DebugFormat("End process dimension. name={1} Count={0}", events.Length, tTable.Name);
            // Сохраняем значения LastEventTime.
            if (_job.SaveValues)
            {
                // The pair joins the task's event id with the end of its time interval, and
                // FillData is called for the "Default" key.
                var params_container = new Pair<Guid, DateTime?>(task.Event, task.TimeInterval.Second);
                Utils.FillData(Config, params_container, task.TimeInterval.Second, "Default", _container.SaveLastEventTimeAsFrom);
            }
        }

        /// <summary>
        /// Возвращает параметры для задачи
        /// </summary>
        /// <param name="task">Задача и её параметры</param>
        protected List<ParameterContainer> GetParameters(Task task, InfoContainer container)
        {
            var parameters = new List<ParameterContainer>();
            DateTime from;

            // If no start date has been set yet, the history date is used when UseHistoryDate is
            // on or no date interval is defined; in every other case Settings.StartDate is used.
            if (!_container.StartDateAllreadySet)
            {
                if (_container.Settings.UseHistoryDate || !_container.Settings.DateIntervalIsDefined)
                    from = Adapter.Config.GetHistoryValue(task.Event, DateTime.Now, _container.ExecutionPlan?.Scheduling);
                else
                    from = _container.Settings.StartDate;
            }
            else
                from = _container.Settings.StartDate;
            parameters.Add(new ParameterContainer("<FromDate>", from, ETypeKind.DateTime));
            container.From = from;
            container.TimeFieldName = task.EventName;

            DateTime to;
            // The end of the interval is moved back by TimeShift hours; for example, an end of
            // 12:00 with TimeShift 3 gives 09:00.
            to = task.TimeInterval.Second.AddHours(-task.TimeShift);
            // The value is raised to at least the smallest SQL Server datetime so that it stays
            // valid as a SQL parameter.
            to = new DateTime(Math.Max(to.Ticks, SqlDateTime.MinValue.Value.Ticks));
            parameters.Add(new ParameterContainer("<ToDate>", to, ETypeKind.DateTime));
            container.To = to;
            container.RecordTimes.Add(task.EventName, new Pair<DateTime, DateTime>(from, to));
            return parameters;
        }
    }
}
