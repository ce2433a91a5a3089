/*
 * Runs analysis queries on the project's deploy connection with a fixed command timeout and
 * streams the result rows. GetRows is an iterator, so the query only executes when enumeration
 * starts. Every yielded record is the same open reader, so its values are valid only until the
 * next row is read.
 */
using System.Collections.Generic;
using System.Data;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
    internal sealed class OptimizationExecutor
    {
        public OptimizationExecutor(Project project, int commandTimeout)
        {
            Project = project;
            CommandTimeOut = commandTimeout;
        }

        private Project Project { get; }

        private int CommandTimeOut { get; }

        public IEnumerable<IDataRecord> GetRows(ISqlQuery query, LogWriter log = null)
        {
            if (log.IsVerboseEnabled())
            {
                log.PrintQuery(query, Project.DeployConnection);
            }

            var context = new SqlExecutionContext(Project.DeployConnection, query)
            {
                Timeout = CommandTimeOut
            };

            // Disposing the enumerator, including by breaking out of a foreach, closes this
            // reader.
            using (var reader = SqlQueryExecutor.ExecuteReader(context))
            {
                while (reader.Read())
                {
                    yield return reader;
                }
            }
        }
    }
}
