/*
 * Lists and drops dataload tables for a project. Each call first resolves the project's data
 * connection from the token through the provider's document provider, then hands the work to
 * DataLoadTableProvider. StartDropDataLoadTables runs its drops on a background task and returns
 * before they finish.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DashboardServer.Common;

namespace WcfDataService.Code
{
    public partial class DataLoadProvider
    {
        public DataLoadProvider(WebServiceProvider provider)
        {
            _provider = provider;
        }

        public List<DataLoadTable> GetExistingDataLoadTables(ComponentToken token)
        {
            var dataConnection = _provider.DocumentProvider.GetDataConnection(token);
            return DataLoadTableProvider.GetExistingDataLoadTables(dataConnection);
        }

        public void DropDataLoadTable(ComponentToken token, DataLoadTable table)
        {
            var dataConnection = _provider.DocumentProvider.GetDataConnection(token);
            DataLoadTableProvider.DropDataLoadTable(table, dataConnection);
        }

        /// <summary>
        /// Initiates background drop of dataload tables. Will do nothing if <paramref name="tables"/> is empty.
        /// </summary>
        /// <param name="token">Token to project.</param>
        /// <param name="tables">Names of dataload tables to drop.</param>
        /// <param name="log">Log to write logs about the process to.</param>
        public void StartDropDataLoadTables(ComponentToken token, string[] tables, LogWriter log = null)
        {
            if (token == null)
            {
                throw new System.ArgumentNullException(nameof(token));
            }
            if (tables == null)
            {
                throw new System.ArgumentNullException(nameof(tables));
            }
            if (tables.Length == 0)
            {
                return;
            }

            // The connection is resolved on the caller's thread, so a lookup failure throws to the
            // caller instead of inside the task.
            var dataConnection = _provider.DocumentProvider.GetDataConnection(token);
            // The task is neither awaited nor returned, so callers cannot observe completion or
            // drop failures except through the log.
            Task.Run(() =>
            {
                using (log.Begin($"Drop {tables.Length} temp dataload tables from project {token.ProjectId}."))
                {
                    foreach (var table in tables)
                    {
                        // Each drop has its own try, so one failing table is logged and the
                        // remaining tables are still dropped.
                        try
                        {
                            DataLoadTableProvider.DropDataLoadTable(table, dataConnection);
                        }
                        catch (System.Exception exception)
                        {
                            log.PrintException(exception, $"Failed to remove dataload table: {table}.");
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Set only by the constructor and used by every method to reach the document provider.
        /// </summary>
        private WebServiceProvider _provider;
    }
}
