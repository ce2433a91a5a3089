/*
 * Runs a pause step of an execution plan: Execute logs the configured sleep time and then blocks
 * the calling thread for that time, doing no other work.
 */
using System.Threading;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.Storage;

namespace IxbeDor.Insight.DashboardServer
{
    public class CodeStepExecutor : Executor
    {
        private readonly CodeExecutionStep _step;

        public CodeStepExecutor(CodeExecutionStep step, JobSettings job, SQLConfig config, NewSQLAdapter adapter)
            : base(job, config, adapter, step)
        {
            _step = step;
        }

        public override void Execute(ExecutionContainer executionContainer)
        {
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, string.Format(Resource.ExecuteSleepQuery, _step.SleepTime)));
            Thread.Sleep(_step.SleepTime);
        }

        /// <summary>
        /// Returns true unconditionally, so callers never get a refusal from this executor.
        /// </summary>
        public bool CanAppendTask()
        {
            return true;
        }
    }
}
