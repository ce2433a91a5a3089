/*
 * Runs process-calculation tasks one by one. For each task it records a metadata row, works out a
 * date range, calls IDataLoad.CalculateProcess and writes the counts, query summary and timing
 * back to the metadata and the server log. The range starts from the execution settings, may be
 * replaced by a saved history value when a schedule exists, and is then widened to cover record
 * data already produced in the same ExecutionContainer. A failing task is logged and marked in its
 * metadata row. Execution continues with the next task unless the container cancels on any
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using TypeUtils = IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage;
using log4net;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.StateEngine.ProcessScheduler;

namespace IxbeDor.Insight.DashboardServer
{
    internal sealed class ProcessExecutor : MultyDocumentExecuter
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ProcessExecutor));

        public ProcessExecutor(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step = null)
            : base(job, config, adapter, step)
        {

        }

        public override void Execute(ExecutionContainer executionContainer)
        {
            FilterTasks(Tasks);
            foreach (Task task in Tasks )
            {
                // Starts empty so the catch block can still pass an id if AddMetaDataInfo throws
                // before assigning it.
                Guid id = Guid.Empty;
                InfoContainer infoContainer = executionContainer.GetRecordContainer(task.Process.Id, EExecuteObject.Process, true);
                infoContainer.Name = task.Process.Name;
                // Started outside the try so the elapsed time is available to the error path too.
                Stopwatch sw = Stopwatch.StartNew();

                try
                {
                    ProcessLoadResult result;

                    LogItem itemStart = new LogItem( EMessageLevel.Info, $"Begin calculation of process \"{task.Process.Name}\".");
                    ServerLoggerWrap.AddToLog(itemStart);

                    id = NewSQLAdapter.AddMetaDataInfo(executionContainer, infoContainer, Step, null);

                    result = ExecuteTask(executionContainer, task, infoContainer);

                    // Rows the calculation deleted are reported as the overwrite count.
                    infoContainer.OverwriteCount = result.DeletedInstances;

                    sw.Stop();

                    // The number of created instances is stored as the metadata row's result
                    // count.
                    Adapter.UpdateMetadataInfResult(result.CreatedInstances, id);

                    string infoQuery = $"Process {task.Process.Name} calculated: {result.SuccessfulSteps} steps processed ({result.FailedSteps} failed); {result.CreatedInstances} instances added, {result.UpdatedInstances} updated, {result.TimedoutInstances} marked as timed out at {sw.Elapsed}.";

                    Adapter.UpdateMetadataInfQuery(infoQuery, new List<SqlParam>(), id, false);

                    LogItem itemEnd = new LogItem( EMessageLevel.Info, infoQuery);
                    ServerLoggerWrap.AddToLog(itemEnd);
                    LogItem itemTime = new LogItem(EMessageLevel.Info,
                        string.Format(Resource.TaskFinish, string.Empty, Step?.Name, _job.GetTaskInfo(), Environment.MachineName, sw.Elapsed));
                    ServerLoggerWrap.AddToLog(itemTime);
                    NewSQLAdapter.UpdateMetadataInfSuccess(infoContainer, sw.Elapsed, id);
                }
                catch (Exception error)
                {
                    ServerLoggerWrap.AddToLog(EMessageLevel.Error, error.Message, error);
                    NewSQLAdapter.UpdateMetadataInfError(error, id, sw.Elapsed, executionContainer, infoContainer, Step);
                    // Wrapping and rethrowing stops the remaining tasks; otherwise the loop moves
                    // on to the next process.
                    if (executionContainer.CancelExecutionIfAnyStepFails)
                    {
                        throw new ServerException("Cancel execution.", error);
                    }
                }
            }
            
        }

        private ProcessLoadResult ExecuteTask(ExecutionContainer executionContainer, Task task, InfoContainer infoContainer)
        {
            #region check arguments
            if (executionContainer == null)
            {
                throw new ArgumentNullException("executionContainer");
            }

            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            #endregion

            Scheduling scheduling = (executionContainer).ExecutionPlan?.Scheduling;

            DateTime startDate = executionContainer.Settings.StartDate;

            // When the run is scheduled and the process has a saved history value, that value
            // replaces the configured start date.
            if (scheduling != null && Config.HistoryValueExists(task.Process.Id, "Default"))
            {
                startDate = Config.GetHistoryValue(task.Process.Id, executionContainer.Settings.EndDate,
                    executionContainer.ExecutionPlan.Scheduling, "Default");
            }

            DateTime endDate = executionContainer.Settings.EndDate;

            // The overwrite window is fixed here, before widening, so it keeps the configured
            // range while From and To receive the widened one.
            infoContainer.StartOverwriteDate = startDate;
            infoContainer.EndOverwriteDate = endDate;

            bool recordsInTheFuture = false;
            Logger.DebugFormat("Date range: From {0} To {1}", startDate.ToString("dd MMMM yyyy HH:mm:ss"), endDate.ToString("dd MMMM yyyy HH:mm:ss"));
            
            // Dates extension affects on more processed data range.
            foreach (ProcessStep step in task.Process.Steps)
            {
                // For example, with settings Jan 10–Jan 20 and a step record spanning Jan 5–Jan
                // 15, the range becomes Jan 5–Jan 20.
                if (step.Record != null && step.Record.Id != Guid.Empty)
                {
                    InfoContainer recordContainer = executionContainer.GetRecordContainer(step.Record.Id, EExecuteObject.Record, false);
                    // Records that produced no results leave the range unchanged.
                    if (recordContainer.ResultCount > 0)
                    {
                        DateTime minDateTime = recordContainer.MinRecordTime();
                        startDate = new DateTime(Math.Min(minDateTime.Ticks, startDate.Ticks));

                        DateTime maxDateTime = recordContainer.MaxRecordTime();
                        endDate = new DateTime(Math.Max(maxDateTime.Ticks, endDate.Ticks));
                        Logger.DebugFormat("Record \"{2}\" date range: From {0} To {1}", minDateTime.ToString("dd MMMM yyyy HH:mm:ss"), maxDateTime.ToString("dd MMMM yyyy HH:mm:ss"), recordContainer.Name);
                        // The flag stays set once any step's record reports data in the future.
                        recordsInTheFuture = recordsInTheFuture || recordContainer.RecordInTheFuture;
                    }
                }
            }

            infoContainer.From = startDate;
            infoContainer.To = endDate;
            infoContainer.RecordInTheFuture = recordsInTheFuture;

            Logger.InfoFormat("Extended date range: From {0} To {1}", startDate.ToString("dd MMMM yyyy HH:mm:ss"), endDate.ToString("dd MMMM yyyy HH:mm:ss"));
            // This can happen when the history start date lies after the end date. All counts are
            // then returned as zero and no history is saved.
            if (startDate > endDate)
            {
                Logger.Warn("Start date greater than end date. Skip calculate process");
                return new ProcessLoadResult(0, 0, 0, 0, 0, 0);
            }

            var range = new TypeUtils.DateTimeInterval(startDate, endDate);
            var service = GlobalServiceProvider.GetService<IDataLoad>();
            OnDemandTables dynamicDataLoadTables = executionContainer.GetOnDemandTables();

            ProcessLoadResult resultPrgLoad = service.CalculateProcess(range, task.Process, recordsInTheFuture, dynamicDataLoadTables);

            // History is saved only for a planned run with SaveValues on, and it stores the
            // widened end date.
            if (executionContainer.ExecutionPlan != null && executionContainer.Settings.SaveValues)
            {
                Config.SaveHistoryData(task.Process.Id, task.Process.Name, endDate, "Default");
            }
            
            return resultPrgLoad;
        }
    }
}
