using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage;

namespace IxbeDor.Insight.DashboardServer.Common
{
    public static class Utils
    {
        /// <summary>
        /// Save period (seconds) and row limit come from configuration.Engine; a null configuration
        /// throws NullReferenceException rather than ArgumentNullException.
        /// </summary>
        public static DBItemsSaver CreateDBItemsSaver(SolutionConfiguration configuration)
        {
            return new DBItemsSaver(configuration.Engine.DBItemsSavePeriodInSeconds,
                configuration.Engine.RowsCountLimit);
        }

        /// <summary>
        /// Arguments are checked before ConnectionManager is reached, so bad input never touches
        /// the connection. An empty tableName also throws ArgumentNullException. onException may be
        /// null, and then a failure to switch is ignored.
        /// </summary>
        public static void SwitchExistIndexes(string tableName, IEnumerable<string> indexNames, bool isActiveState, ConnectionInformation connectionInformation, IDbConnection connection, Action<string, Exception> onException = null)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            if (indexNames == null)
            {
                throw new ArgumentNullException(nameof(indexNames));
            }

            if (connectionInformation == null)
            {
                throw new ArgumentNullException(nameof(connectionInformation));
            }

            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // Only the named indexes are switched; a failure goes to onException, as in SwitchIndex.
            try
            {
                if (isActiveState)
                {
                    ConnectionManager.IndexOn(indexNames, tableName, connectionInformation, connection);
                }
                else
                {
                    ConnectionManager.IndexOff(indexNames, tableName, connectionInformation, connection);
                }
            }
            catch (Exception exception)
            {
                onException?.Invoke(string.Format("Can`t disable index for table \"{0}\"", tableName), exception);
            }
        }
    }
}
