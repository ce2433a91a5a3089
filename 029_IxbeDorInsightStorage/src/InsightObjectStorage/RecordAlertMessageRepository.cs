/*
 * Persists record alert messages on top of the shared alert message handling in the base
 * repository. This subclass adds a row in RECORDALERTMESSAGES that holds the binary-serialized
 * fields, the record time and a key field string. SaveNew lets the base write its part first and
 * then inserts this row in the same transaction. Create lets the base build the message from the
 * reader and then continues reading the fields, the time and the key from the same row in that
 * order.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    internal class RecordAlertMessageRepository : BaseAlertMessageRepository<RecordAlertMessage>
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RecordAlertMessageRepository));

        private static readonly string[] RECORD_ALERT_MESSAGES_TABLE_COLUMNS = new string[] { "ALERTMESSAGEID", "RECORDFIELDS", "RECORDTIME", "KEYFIELD" };

        public const string RECORD_ALERT_MESSAGES_TABLE = "RECORDALERTMESSAGES";

        private const string RECORD_TIME_COLUMN = "RECORDTIME";
        private const string FIELDS_COLUMN = "RECORDFIELDS";
        private const string KEY_FIELD_COLUMN = "KEYFIELD";

        protected override string AlertMessageTable
        {
            get { return RECORD_ALERT_MESSAGES_TABLE; }
        }

        protected override IEnumerable<string> AlertMessageTableColumns
        {
            get { return RECORD_ALERT_MESSAGES_TABLE_COLUMNS; }
        }

        protected override void SaveNew(ConnectionInformation connectionInfo, BaseAlertMessage alertMessage, IDbTransaction transaction)
        {
            base.SaveNew(connectionInfo, alertMessage, transaction);
            RecordAlertMessage recAlertMessage = (RecordAlertMessage)alertMessage;
            Insert statement = new Insert(RECORD_ALERT_MESSAGES_TABLE, RECORD_ALERT_MESSAGES_TABLE_COLUMNS);            
            statement.Values.Add(new SQLConstant(recAlertMessage.Id));
            // The field list is serialized to bytes and sent as a binary parameter rather than as
            // a constant.
            statement.Values.Add(new SQLParameter(DbType.Binary, Common.TypeUtils.TypeConversion.Serialize(recAlertMessage.Fields,true)));
            statement.Values.Add(new SQLConstant(recAlertMessage.RecordTime));
            string keyFieldString = null;
            // A key string is stored only when exactly one field is marked as key; with none or
            // with two or more, the column gets null.
            if (recAlertMessage.Fields.Count(field => field.IsKeyField) == 1)
            {
                AlertMessageField keyField = recAlertMessage.Fields.FirstOrDefault(field => field.IsKeyField);
                if (keyField != null)
                    keyFieldString = keyField.GetStringRepresentation();
            }
            statement.Values.Add(new SQLConstant(keyFieldString));
            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, statement, transaction);
        }

        protected override RecordAlertMessage Create(ReaderWrapper rdr)
        {
            RecordAlertMessage recAlertMessage = base.Create(rdr);
            byte [] fields = null;
            rdr.GetNextColumnValue(ref fields);
            // The bytes are deserialized back into a list of fields, mirroring the serialization
            // in SaveNew.
            recAlertMessage.Fields = Common.TypeUtils.TypeConversion.Deserialize<List<AlertMessageField>>(fields);
            // DateTime.Now is only the starting value handed to the reader for the time column.
            var datetime = DateTime.Now;
            rdr.GetNextColumnValue(ref datetime);
            recAlertMessage.RecordTime = datetime;
            string key = null;
            rdr.GetNextColumnValue(ref key);
            return recAlertMessage;
        }
    }
}
