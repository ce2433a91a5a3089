/*
 * Runs a plan step's SQL query on the step's connection only to learn whether it yields a row.
 * When the step is marked FailedIfNull, an empty result becomes a deliberate stop that carries the
 * step's notification type.
 */
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.Storage;

namespace IxbeDor.Insight.DashboardServer
{
    /// <summary>
    /// Step that runs the step's SQL query on its data source. With FailedIfNull, a query that
    /// returns no row stops the plan's run with the step's notification.
    /// </summary>
    public class QueryStepExecutor : Executor
    {
        private readonly QueryExecutionStep _step;

        public QueryStepExecutor(QueryExecutionStep step, JobSettings job, SQLConfig config, NewSQLAdapter adapter)
            : base(job, config, adapter, step)
        {
            _step = step;
        }

        public override void Execute(ExecutionContainer executionContainer)
        {
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, Resource.ExecuteStepQuery));
            DataSource dataSource;
            // The connection is looked up by id, while the error message names the step and its
            // connection by name for the log.
            if (!Config.Connections.TryGetValue(_step.ConnectionId, out dataSource))
            {
                throw new ServerException($"Data source \"{_step.ConnectionName}\" of step \"{_step.Name}\" not found.");
            }

            bool hasRows;
            // Only the first Read is needed, so the reader is disposed right after it and no
            // further rows are fetched.
            using (var reader = SQLQueryExecutor.ExecuteReader(dataSource.Connection, _step.Query))
            {
                hasRows = reader.Read();
            }

            // Without FailedIfNull, an empty result still lets the step complete normally.
            if (_step.FailedIfNull && !hasRows)
            {
                throw new StopExecutionException($"Query of step \"{_step.Name}\" returned no rows.", _step.NotificationType);
            }
        }
    }
}
