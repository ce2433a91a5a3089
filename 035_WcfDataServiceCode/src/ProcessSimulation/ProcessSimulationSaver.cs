/*
 * Writes a batch of simulated process instances and their steps into two tables and can later
 * remove the temporary form of those tables. Save either empties both tables or creates empty
 * temporary copies of them on the given connection. It then builds each instance, passes it and
 * its steps to two fast savers, and flushes instances before steps. It returns a result holding
 * the table names, the temporary flag and the counts. DropTemporaryTables takes that result and
 * must get the same connection, because local temporary tables exist only on the connection that
 * created them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.StateEngine.ProcessScheduler;

namespace WcfDataService.Code.ProcessSimulation
{
    /// <summary>
    /// Writes simulated instances into the process's simulation tables (DBNameSim, StepDBNameSim),
    /// or into local temporary copies of them that live on the given connection.
    /// </summary>
    internal class ProcessSimulationSaver
    {
        /// <summary>
        /// The log may be null; Save then skips its summary line.
        /// </summary>
        internal ProcessSimulationSaver(IxbeDor.Insight.DataDefs.Process.Process process, ConnectionInformation connectionInformation, LogWriter log)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            if (connectionInformation == null)
                throw new ArgumentNullException(nameof(connectionInformation));

            Process = process;
            ConnectionInformation = connectionInformation;
            Log = log;
        }

        private IxbeDor.Insight.DataDefs.Process.Process Process { get; set; }

        private ConnectionInformation ConnectionInformation { get; set; }

        private LogWriter Log { get; set; }

        /// <summary>
        /// A kept save replaces the previous simulation in the simulation tables. applyTolerance is
        /// not read here: nothing in the engine shows what it changes in the saved rows.
        /// </summary>
        public ProcessSimulationSaveResult Save(IEnumerable<ProcessInstanceBuilder> instances, bool temporary, bool applyTolerance, IDbConnection connection)
        {
            if (instances == null)
                throw new ArgumentNullException(nameof(instances));

            // The names are fixed in the result before any SQL runs, so DropTemporaryTables later
            // targets exactly the tables this call created.
            var result = new ProcessSimulationSaveResult
            {
                ProcessTableName = Process.ProcessDbName(true),
                StepsTableName = Process.StepsDbName(true),
                IsTemporary = temporary
            };

            // A kept save deletes every existing row, so earlier simulation output is lost. A
            // temporary save leaves the real tables untouched and adds empty copies on this
            // connection.
            foreach (var table in new[] { result.ProcessTableName, result.StepsTableName })
            {
                if (temporary)
                    SQLQueryExecutor.DirectExecuteNonQuery(ConnectionInformation, GetCreateTemporaryTableSql(table), connection);
                else
                    SQLQueryExecutor.DirectExecuteNonQuery(ConnectionInformation, "DELETE FROM " + Quote(table), connection);
            }

            // Both savers get the table name and temporary flag from this call, so they write to
            // the same tables that were just prepared.
            var processSaver = new FastProcessInstanceSaver(Process, ConnectionInformation, null, connection, result.ProcessTableName, temporary);
            var stepSaver = new FastProcessStateSaver(Process, ConnectionInformation, null, connection, result.StepsTableName, temporary);
            foreach (var builder in instances)
            {
                var instance = builder.Build();
                processSaver.Add(instance, builder.IsNew);
                // Counts grow as rows are added. For example, three builders with 2, 0 and 4 steps
                // give InstanceCount 3 and StepCount 6.
                result.InstanceCount++;
                foreach (var step in instance.Steps)
                {
                    stepSaver.AddStep(step);
                    result.StepCount++;
                }
            }
            // Instances are saved before steps, as the scheduler does.
            processSaver.Save();
            stepSaver.Save();

            if (Log != null)
                Log.Print("/* Simulation saved: {0} instances, {1} steps into {2}, {3}{4} */", result.InstanceCount, result.StepCount,
                    result.ProcessTableName, result.StepsTableName, temporary ? " (temporary)" : string.Empty);

            return result;
        }

        public void DropTemporaryTables(ProcessSimulationSaveResult saveResult, IDbConnection connection)
        {
            if (saveResult == null)
                throw new ArgumentNullException(nameof(saveResult));
            // For a kept save there is nothing to drop, so the call returns without running SQL.
            if (!saveResult.IsTemporary)
                return;

            // The steps table is dropped before the process table, the reverse of the creation
            // order.
            foreach (var table in new[] { saveResult.StepsTableName, saveResult.ProcessTableName })
            {
                // The SQL Server name must carry the same prefix used at creation. MySQL's DROP
                // TEMPORARY TABLE drops only a temporary table, never the real one it hides.
                var sql = IsMsSql
                    ? "DROP TABLE " + Quote(SqlLayerConstants.MsSqlLocalTempTablePrefix + table)
                    : "DROP TEMPORARY TABLE " + Quote(table);
                SQLQueryExecutor.DirectExecuteNonQuery(ConnectionInformation, sql, connection);
            }
        }

        private bool IsMsSql
        {
            get { return ConnectionInformation.DatabaseType == EDatabaseType.MS_SQL_Server; }
        }

        /// <summary>
        /// An empty copy of the table's columns under the name the fast insert uses for a local
        /// temporary table (SQL Server: the # prefix; MySQL: the same name, which hides the real
        /// table on this connection).
        /// </summary>
        private string GetCreateTemporaryTableSql(string table)
        {
            switch (ConnectionInformation.DatabaseType)
            {
                case EDatabaseType.MS_SQL_Server:
                    // WHERE 1 = 0 copies the column definitions but no rows.
                    return string.Format("SELECT * INTO {0} FROM {1} WHERE 1 = 0", Quote(SqlLayerConstants.MsSqlLocalTempTablePrefix + table), Quote(table));
                case EDatabaseType.MySql:
                case EDatabaseType.MySql4:
                case EDatabaseType.MySql5:
                    return string.Format("CREATE TEMPORARY TABLE {0} LIKE {0}", Quote(table));
                // Other database types throw while the first table's SQL is being built, before
                // any statement runs or any row is written.
                default:
                    throw new NotSupportedException(string.Format("Temporary simulation tables are not supported for {0}.", ConnectionInformation.DatabaseType));
            }
        }

        private string Quote(string name)
        {
            return ConnectionManager.QuoteParam(name, ConnectionInformation);
        }
    }
}
