/*
 * Adds process-specific storage to the shared alert-message repository. SaveNew lets the base
 * write the common alert row. It then inserts a PROCESSALERTMESSAGES row with the message id,
 * process instance id, process id, and the Fields list serialized to binary. Create calls
 * base.Create and reads those columns back in the same order, so the column array, the insert and
 * the reads must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    class ProcessAlertMessageRepository : BaseAlertMessageRepository<ProcessAlertMessage>
    {
        #region Constants
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ProcessAlertMessageRepository));

        public const string PROCESS_ALERT_MESSAGES_TABLE = "PROCESSALERTMESSAGES";
        /// <summary>
        /// Create reads the last three columns by position, after the common ones.
        /// </summary>
        private static readonly string[] PROCESS_ALERT_MESSAGES_TABLE_COLUMNS = { "ALERTMESSAGEID", "PROCESSINSTANCEID", "PROCESSID", "PROCESSVARIABLES"};
        private const string PROCESS_INSTANCE_ID_COLUMN = "PROCESSINSTANCEID";
        private const string PROCESS_ID_COLUMN = "PROCESSID";
        private const string FIELDS_COLUMN = "PROCESSVARIABLES";

        protected override string AlertMessageTable
        {
            get { return PROCESS_ALERT_MESSAGES_TABLE; }
        }

        protected override IEnumerable<string> AlertMessageTableColumns
        {
            get { return PROCESS_ALERT_MESSAGES_TABLE_COLUMNS; }
        } 
        #endregion

        protected override void SaveNew(ConnectionInformation connectionInfo, BaseAlertMessage alertMessage, IDbTransaction transaction)
        {
            base.SaveNew(connectionInfo, alertMessage, transaction);

            // Throws InvalidCastException for any other alert type.
            ProcessAlertMessage processAlertMessage = (ProcessAlertMessage)(object)alertMessage;

            Insert insert = new Insert(PROCESS_ALERT_MESSAGES_TABLE, PROCESS_ALERT_MESSAGES_TABLE_COLUMNS);
            insert.Values.Add(new SQLConstant(processAlertMessage.Id));
            insert.Values.Add(new SQLConstant(processAlertMessage.ProcessInstanceId));
            insert.Values.Add(new SQLConstant(processAlertMessage.ProcessId));
            // Fields is always serialized, even when the list is empty. So rows written here never
            // leave PROCESSVARIABLES NULL.
            insert.Values.Add(new SQLParameter(DbType.Binary, TypeConversion.Serialize(processAlertMessage.Fields, true)));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
        }

        protected override ProcessAlertMessage Create(ReaderWrapper rdr)
        {
            ProcessAlertMessage processAlertMessage = base.Create(rdr);

            Guid processInstanceId = Guid.Empty;
            rdr.GetNextColumnValue(ref processInstanceId);
            processAlertMessage.ProcessInstanceId = processInstanceId;

            Guid processId = Guid.Empty;
            rdr.GetNextColumnValue(ref processId);
            processAlertMessage.ProcessId = processId;

            // Unlike the metric repository, the reader's return value is ignored, and whatever
            // fields holds afterwards goes straight to Deserialize.
            byte[] fields = null;
            rdr.GetNextColumnValue(ref fields);
            processAlertMessage.Fields = TypeConversion.Deserialize<List<AlertMessageField>>(fields);

            return processAlertMessage;
        }

    }
}
