/*
 * Stores and removes R objects in an Oracle database by running fixed anonymous PL/SQL blocks.
 * Each public method turns a Guid into an object name and passes one block to Execute. Execute
 * opens its own connection, binds :name and, only when saving, :script, and runs the block. The
 * instance holds nothing but the log, so the methods need no call order.
 */
using System;
using System.Data;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DBCore;
using log4net;

namespace IxbeDor.Insight.DataProcessing.R
{
    /// <summary>
    /// Keeps R functions' scripts in an Oracle database's R script repository and drops models'
    /// datastores, through Oracle R Enterprise's SQL API (sys.rqScriptCreate / rqScriptDrop /
    /// rqDropDataStore). Names are made from the document ids.
    /// </summary>
    public sealed class OracleRStorage : IOracleRStorage
    {
        public OracleRStorage(ILog log)
        {
            Log = log ?? throw new ArgumentNullException(nameof(log));
        }

        private ILog Log { get; }

        /// <summary>
        /// Format "N" writes the Guid as 32 hex digits without hyphens, so the name is the prefix
        /// followed by those digits. GetModelName builds its names the same way with its own
        /// prefix, which keeps script names and model names apart.
        /// </summary>
        public static string GetScriptName(Guid functionId) => "RFunction_" + functionId.ToString("N");

        public static string GetModelName(Guid modelId) => "RModel_" + modelId.ToString("N");

        public void SaveScript(RFunction function, ConnectionInformation connectionInformation)
        {
            if (function == null)
                throw new ArgumentNullException(nameof(function));

            // The script is replaced when one of that name exists already.
            Execute(connectionInformation, "BEGIN sys.rqScriptCreate(:name, :script, FALSE, TRUE); END;",
                GetScriptName(function.Id), function.Script ?? string.Empty);
        }

        public void DropModel(Guid modelId, ConnectionInformation connectionInformation)
        {
            Execute(connectionInformation, "BEGIN sys.rqDropDataStore(:name); END;", GetModelName(modelId), null);
        }

        public void DropScript(Guid functionId, ConnectionInformation connectionInformation)
        {
            Execute(connectionInformation, "BEGIN sys.rqScriptDrop(:name); END;", GetScriptName(functionId), null);
        }

        private void Execute(ConnectionInformation connectionInformation, string sql, string name, string script)
        {
            if (connectionInformation == null)
                throw new ArgumentNullException(nameof(connectionInformation));

            Log.DebugFormat("Oracle R storage: {0} ({1})", sql, name);
            // Each call opens and disposes its own connection. The log line carries the SQL and
            // the name, never the script text.
            using (var connection = ConnectionManager.GetDBConnection(connectionInformation))
            {
                ConnectionManager.OpenConnection(connection, connectionInformation);
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    ConnectionManager.AddParameter("name", name, DbType.String, command, connectionInformation);
                    // Only SaveScript passes a script, and it turns a null script into an empty
                    // string. The drop blocks name only :name, so they get exactly one bound
                    // parameter.
                    if (script != null)
                    {
                        ConnectionManager.AddParameter("script", script, DbType.String, command, connectionInformation);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
