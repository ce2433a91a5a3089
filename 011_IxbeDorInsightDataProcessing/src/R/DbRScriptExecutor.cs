/*
 * Runs an R script produced by an IRScriptBuilder as a series of SQL non-query statements over a
 * database connection. Execute builds the script once for logging when the log is enabled and
 * again for execution. It runs the main scripts, then runs the clean-up scripts in a finally
 * block. The connection context is either the one given to the constructor or one created for the
 * call; only a created one is disposed. Database errors from the main scripts are wrapped in
 * RScriptException, while clean-up errors are only logged.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal sealed class DbRScriptExecutor : IRScriptExecutor
    {
        public DbRScriptExecutor(ConnectionInformation connection, IConnectionContext externalContext = null)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            Connection = connection;
            ExternalContext = externalContext;
        }

        private ConnectionInformation Connection { get; }
        private IConnectionContext ExternalContext { get; }

        public void Execute(IRScriptBuilder builder, LogWriter log = null)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            var parameters = RScriptBuilderParameters.Create(addComments: false);
            if (log.IsEnabled())
            {
                var debugScript = builder.Build(parameters, true, true, null);
                var script = debugScript.Join();
                log.Print($"/* Execute R script:{Environment.NewLine}{script}{Environment.NewLine}*/");
            }

            var rScript = builder.Build(parameters);
            using (log.StartStopwatch("R script execution"))
            {
                // With an external context this expression is null, so the using disposes nothing
                // and the caller's context stays open for its owner.
                using (var externalContext = ExternalContext == null 
                    ? QueryExecution.CreateContext(Connection, log)
                    : null)
                {
                    // Exactly one of the two is non-null here, so context always refers to a
                    // usable connection context.
                    var context = externalContext ?? ExternalContext;

                    try
                    {
                        ExecuteScripts(context, rScript.Scripts);
                    }
                    catch (DbException ex)
                    {
                        // The script is built again so its Scripts can go into the exception
                        // message next to the database error; the DbException is kept as the inner
                        // exception.
                        var errScript = builder.Build(parameters, true, false, null);
                        throw new RScriptException(RScriptException.FormatMessage(ex.Message, errScript.Scripts), ex);
                    }
                    finally
                    {
                        try
                        {
                            // Clean-up runs whether the main scripts succeeded or threw; a
                            // DbException here is only logged, so it cannot replace the exception
                            // from the main scripts.
                            ExecuteScripts(context, rScript.CleanUp);
                        }
                        catch (DbException exCleanUp)
                        {
                            log.PrintException(exCleanUp, "Failed to execute CleenUp scripts for R calculation.");
                        }
                    }
                }
            }
        }

        private static void ExecuteScripts(IConnectionContext context, IEnumerable<string> scripts, LogWriter log = null)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (scripts == null)
                throw new ArgumentNullException(nameof(scripts));

            // Each string runs as its own statement, in order; the first one that throws stops the
            // rest.
            foreach (var script in scripts)
            {
                var query = new SqlDirectQuery(script, context.Value);
                QueryExecution.ExecuteNonQuery(context, query);
            }
        }
    }
}
