/*
 * Runs an external program registered in the configuration as one step of an execution plan and
 * records the run in the metadata tables. Execute resolves the program path, works out the date
 * window passed to the program and adds a metadata entry. It then starts the process and updates
 * that entry with the exit code, and with either success and elapsed time or the error. Plan
 * supplies the scheduling used when the job itself has no date interval.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.DBCore.SqlLayer;

using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DashboardServer
{
    public class RunExternalProgramStepExecutor : Executor
    {
        private readonly RunExternalProgramStep _step;
        /// <summary>
        /// Sortable 24-hour format used for both dates on the command line.
        /// </summary>
        private const string DatetimeFormat = "yyyy-MM-dd HH:mm:ss";

        public ExecutionPlan Plan { get; set; }

        public RunExternalProgramStepExecutor(RunExternalProgramStep step, JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionPlan plan)
            : base(job, config, adapter, step)
        {
            Plan = plan;
            _step = step;
        }

        public override void Execute(ExecutionContainer executionContainer)
        {
            var args = _step.Arguments;

            // A program id missing from Config.ExternalPrograms throws here, before any metadata
            // is written, so this failure leaves the step without a metadata record.
            if (!Config.ExternalPrograms.ContainsKey(_step.Program.Id))
            {
                throw new Exception("Can`t find programm by name " + _step.Program.Name);
            }

            var path = Config.ExternalPrograms[_step.Program.Id].Path;

            // A missing executable only logs a warning and returns, so the step ends with neither
            // a metadata entry nor an exception.
            if (!File.Exists(path) && !File.Exists(path))
            {
                ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Warning, string.Format("The system cannot find the path specified. Path={0} ", path)));
                return;
            }

            var stopwatch = Stopwatch.StartNew();

            var startDate = Job.StartDate;
            var endDate = Job.EndDate;

            // Without an explicit job interval, the start is derived from the plan schedule.
            // Interval schedules move endDate back by the plan's interval, and InTime schedules
            // use exactly one day earlier: an end of 10:00 gives a start of 10:00 on the previous
            // day. Other schedule types keep Job.StartDate.
            if (!Job.DateIntervalIsDefined)
            {
                if (Plan.Scheduling.SheduleType == SchedulingType.Interval)
                {
                    startDate = TimeIntervalUtils.MoveTimeInterval(Plan.Scheduling.IntervalType, Plan.Scheduling.IntervalValue, endDate, false);
                }
                if (Plan.Scheduling.SheduleType == SchedulingType.InTime)
                {
                    startDate = endDate.AddDays(-1);
                }
            }

            var entryInfoContainer = new InfoContainer(EExecuteObject.ExternalProgram, Guid.Empty)
            {
                From = startDate,
                To = endDate,
                Name = _step.Name
            };
            // The metadata row is created before launch; its id links the later result, success
            // and error updates to this run.
            var id = NewSQLAdapter.AddMetaDataInfo(executionContainer, entryInfoContainer, Step);

            // The program receives the step arguments, the batch id and the quoted start and end
            // dates. UseShellExecute false launches the file directly, with the program's own
            // folder as working directory.
            var processStart = new ProcessStartInfo(path)
            {
                Arguments = string.Format("{0} {1} \"{2}\" \"{3} \"", args, executionContainer.BatchId, startDate.ToString(DatetimeFormat),
            Job.EndDate.ToString(DatetimeFormat)),
                WorkingDirectory = Path.GetDirectoryName(path),
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            var info = string.Format("' Run '{0}' with arguments '{1}'", path, processStart.Arguments);
            Adapter.UpdateMetadataInfQuery(info, new List<SqlParam>(), id, false);
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, info));
            try
            {
                var process = Process.Start(processStart);

                var code = 0;
                if (process != null)
                {
                    // Only synchronous steps wait and capture the real exit code. An asynchronous
                    // start is recorded as code 0 while the program may still be running, and the
                    // elapsed time then covers only the launch.
                    if (_step.Sync)
                    {
                        ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, "Waiting while external program finished work"));
                        process.WaitForExit();
                        code = process.ExitCode;
                    }
                    Adapter.UpdateMetadataInfResult(code, id);
                }
                else
                {
                    Adapter.UpdateMetadataInfResult(0, id);
                }

                stopwatch.Stop();
                NewSQLAdapter.UpdateMetadataInfSuccess(entryInfoContainer, stopwatch.Elapsed, id);
            }
            catch (Exception ex)
            {
                // Start failures are recorded in the metadata and logged but not rethrown, so
                // Execute returns normally after a failed start.
                NewSQLAdapter.UpdateMetadataInfError(ex, id, stopwatch.Elapsed, executionContainer, entryInfoContainer, Step);
                ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, "Run external program failed", ex));
            }
        }

        public bool CanAppendTask()
        {
            return true;
        }
    }
}
