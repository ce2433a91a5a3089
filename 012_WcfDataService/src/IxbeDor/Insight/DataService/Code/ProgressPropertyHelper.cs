/*
 * Records which project update is running as three database properties: the progress id, the
 * status name and an owner id. Updates are serialized within this process by a static lock and
 * written inside a retried transaction. BeginUpdateProgress first flags the document provider as
 * updating and then claims the properties. EndUpdateProgress clears the flag and deletes the
 * properties. A claim made while this process already owns a different progress id is refused with
 * a ProjectUpdatingExceptionFault.
 */
using System;
using System.Data;
using log4net;
using System.ServiceModel;
using WcfDataService.Code;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;

namespace IxbeDor.Insight.DataService.Code
{
    public static class ProgressPropertyHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ProgressPropertyHelper));

        private static object _setPropertyLock = new object();
        /// <summary>
        /// A new owner id is generated each time the type loads. After a restart, properties left
        /// behind by the previous run no longer match it and can therefore be overwritten.
        /// </summary>
        static Guid CurrentUpdateOwnerId = Guid.NewGuid();
        static string CurrentUpdateOwnerKeyName = "CurrentUpdateOwner";


        public static void BeginUpdateProgress(ComponentToken token, DocumentProvider originalHolder, ConnectionInformation connectionInfo, Guid progressId, EProjectUpdatingStatus status)
        {
            originalHolder.SetIsUpdate(token, true, status, progressId);
            SetProgressProperty(connectionInfo, progressId, status, false);
        }

        public static void EndUpdateProgress(ComponentToken token, DocumentProvider originalHolder, ConnectionInformation connectionInfo, Guid progressId)
        {
            originalHolder.SetIsUpdate(token, false);
            // The status passed here is ignored, because the finishing branch only deletes
            // properties.
            SetProgressProperty(connectionInfo, progressId, default(EProjectUpdatingStatus), isFinish: true);
        }

        private static void SetProgressProperty(ConnectionInformation connectionInfo, Guid progressId, EProjectUpdatingStatus status, bool isFinish)
        {
            lock (_setPropertyLock)
            {
                // With no progress id or no connection there is nothing to track. The method
                // returns without touching the database, although BeginUpdateProgress or
                // EndUpdateProgress has already changed the update flag on the document provider.
                if ((progressId == Guid.Empty) || (connectionInfo == null))
                {
                    return;
                }

                string propValue = progressId.ToString("N");
                using (var metaConnection = ConnectionManager.GetDBConnection(connectionInfo))
                {
                    SqlQueryExecutor.Retry(connectionInfo, transaction =>
                    {
                        string id = PropertyManager.GetProperty("CurrentUpdateProgressId", connectionInfo, transaction);
                        string st = PropertyManager.GetProperty("CurrentUpdateStatus", connectionInfo, transaction);
                        // The write proceeds when the stored id equals this progress, no id is
                        // stored, or the stored owner is not this process. For example, if stored
                        // id A has owner X and this process has owner Y, a new progress B
                        // overwrites it. If the owner is Y, B is refused.
                        if (id == propValue || string.IsNullOrEmpty(id) || !CheckProgressOwner(connectionInfo, transaction))
                        {
                            if (isFinish)
                            {
                                PropertyManager.DeleteProperty(connectionInfo, transaction, "CurrentUpdateProgressId");
                                PropertyManager.DeleteProperty(connectionInfo, transaction, "CurrentUpdateStatus");
                                PropertyManager.DeleteProperty(connectionInfo, transaction, CurrentUpdateOwnerKeyName);
                            }
                            else
                            {
                                PropertyManager.SetProperty("CurrentUpdateProgressId", propValue, connectionInfo, transaction);
                                PropertyManager.SetProperty("CurrentUpdateStatus", Enum.GetName(typeof(EProjectUpdatingStatus), status), connectionInfo, transaction);
                                PropertyManager.SetProperty(CurrentUpdateOwnerKeyName, CurrentUpdateOwnerId.ToString("N"), connectionInfo, transaction);
                            }

                            // The commit happens only in the success branch. The refusal path
                            // throws instead, leaving the transaction uncommitted.
                            transaction.Commit();
                        }
                        else
                        {
                            _logger.Warn($"The project is in the {st} process. Connectionstring={connectionInfo}");
                            throw CreateProjectUpdatingException(st, id);
                        }
                    }, metaConnection);
                }
            }
        }

        static Exception CreateProjectUpdatingException(string currentStatus, string currentProgressId)
        {
            // On unparsable stored values, TryParse leaves Guid.Empty and the default status, so
            // the fault is still built.
            Guid.TryParse(currentProgressId, out var progressId);
            Enum.TryParse(currentStatus, out EProjectUpdatingStatus status);
            return CreateProjectUpdatingException(status, progressId);
        }

        public static Exception CreateProjectUpdatingException(EProjectUpdatingStatus status, Guid progressId)
        {
            var fault = new ProjectUpdatingExceptionFault(status, progressId);
            return new FaultException<ProjectUpdatingExceptionFault>(fault, new FaultReason(fault.Message));
        }

        static Boolean CheckProgressOwner(ConnectionInformation connectioninfo, IDbTransaction transaction = null)
        {
            var id = PropertyManager.GetProperty(CurrentUpdateOwnerKeyName, connectioninfo, transaction);
            return id == CurrentUpdateOwnerId.ToString("N");
        }

        public static Guid GetProgressProperty(ConnectionInformation metaConnection)
        {
            // When another process or a previous run owns the record, this process reports no
            // update in progress.
            if (!CheckProgressOwner(metaConnection))
            {
                return Guid.Empty;
            }
            var value = Guid.Empty;
            var property = PropertyManager.GetProperty("CurrentUpdateProgressId", metaConnection);
            Guid.TryParse(property, out value);
            return value;
        }

        public static EProjectUpdatingStatus GetStatusProperty(ConnectionInformation metaConnection)
        {
            // Unlike GetProgressProperty, this does not check the owner. A missing or unparsable
            // status gives the enum default.
            var value = default(EProjectUpdatingStatus);
            var property = PropertyManager.GetProperty("CurrentUpdateStatus", metaConnection);
            Enum.TryParse(property, out value);
            return value;
        }

    }
}
