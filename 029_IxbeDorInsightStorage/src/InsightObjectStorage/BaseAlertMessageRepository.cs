/*
 * Persists alert messages of one derived kind in the shared BASEALERTMESSAGES table and a per-kind
 * table named by the subclass, with role subscriptions kept in ALERTMESSAGESUBSCRIBERS. The public
 * repository overrides route to SaveNew, Save, DeleteByAlertMessageId and ReadAll, and each runs
 * its statements on the caller's connection and transaction. Writes and reads depend on one column
 * order: BASE_ALERT_MESSAGES_TABLE_COLUMNS fixes the order of the insert values, the select list
 * and the sequential reads in Create. Loading first builds a map of subscribers per message, then
 * reads the joined rows and attaches each message's roles, while updates write only state, history
 * and the first resolve stamp before replacing subscriber rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;

namespace IxbeDor.Insight.Storage.InsightObjectStorage
{
    /// <summary>
    /// Subclasses supply the per-kind table and its columns and can override SaveNew and Create to
    /// write and read extra columns; TDocument must derive from BaseAlertMessage.
    /// </summary>
    internal abstract class BaseAlertMessageRepository<TDocument> : BaseInsightObjectRepository<TDocument> where TDocument : BaseAlertMessage
    {
        #region Public Properties and Indexers

        /// <summary>
        /// Name of the per-kind table that GetAlertMessagesSelect left-joins to the base table on
        /// ALERTMESSAGEID.
        /// </summary>
        protected abstract string AlertMessageTable { get; }
        /// <summary>
        /// Columns of the per-kind table in read order; the first entry is skipped when the select
        /// is built, so the selected per-kind columns start from the second entry.
        /// </summary>
        protected abstract IEnumerable<string> AlertMessageTableColumns { get; }

        #endregion Public Properties and Indexers

        #region Private Methods

        public override List<TDocument> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            return ReadAll(connectionInfo, transaction);
        }

        /// <summary>
        /// The SaveNew shown here writes the base row and subscriber rows only; nothing goes to
        /// AlertMessageTable unless an override adds it.
        /// </summary>
        public override void Insert(ConnectionInformation connectionInfo, TDocument user, IDbTransaction transaction)
        {
            SaveNew(connectionInfo, user, transaction);
        }

        /// <summary>
        /// getOldDocument is invoked only when the update matches a row and the document carries no
        /// DeliverToRoles.
        /// </summary>
        public override void Update(ConnectionInformation connectionInfo, TDocument document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction)
        {
            Save(connectionInfo, document, getOldDocument, user, transaction);
        }

        /// <summary>
        /// Removes rows with this id from every per-kind table listed in _tables, the base table
        /// and the subscribers table, not just from this repository's tables.
        /// </summary>
        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction)
        {
            DeleteByAlertMessageId(connectionInfo, transaction, id);
        }

        /// <summary>
        /// Values are added by position, so their order must match
        /// BASE_ALERT_MESSAGES_TABLE_COLUMNS exactly; ALERTTYPE is then appended as a named column,
        /// giving 19 columns in all.
        /// </summary>
        protected virtual void SaveNew(ConnectionInformation connectionInfo, BaseAlertMessage alertMessage, IDbTransaction transaction)
        {
            Insert insert = new Insert(BASE_ALERT_MESSAGES_TABLE, BASE_ALERT_MESSAGES_TABLE_COLUMNS);

            insert.Values.Add(new SQLConstant(alertMessage.Id));
            insert.Values.Add(new SQLConstant(alertMessage.Name));
            insert.Values.Add(new SQLConstant(alertMessage.Moment));
            insert.Values.Add(new SQLConstant((int)alertMessage.Severity));
            insert.Values.Add(new SQLConstant(alertMessage.AlertId));
            // Absent optional values are written as DBNull rather than left out, which keeps the
            // positional count at 18.
            insert.Values.Add(alertMessage.ResolvedTime.HasValue ? new SQLConstant((object)alertMessage.ResolvedTime) : new SQLConstant((object)DBNull.Value));
            // An empty ResolvedUser is stored as NULL, the same as a null one.
            insert.Values.Add(!string.IsNullOrEmpty(alertMessage.ResolvedUser) ? new SQLConstant(alertMessage.ResolvedUser) : new SQLConstant((object)DBNull.Value));
            insert.Values.Add(new SQLConstant((int)alertMessage.State));
            // Text blobs are stored as bytes in TypeConversion.Encoding, the encoding Create
            // decodes with; an empty string becomes NULL and so reads back unset.
            insert.Values.Add(new SQLParameter(DbType.Binary, string.IsNullOrEmpty(alertMessage.Description) ? DBNull.Value : (object)TypeConversion.Encoding.GetBytes(alertMessage.Description)));
            insert.Values.Add(new SQLParameter(DbType.Binary, string.IsNullOrEmpty(alertMessage.HistoryAndComments) ? DBNull.Value : (object)TypeConversion.Encoding.GetBytes(alertMessage.HistoryAndComments)));
            insert.Values.Add(alertMessage.EscalationTime.HasValue ? new SQLConstant((object)alertMessage.EscalationTime) : new SQLConstant((object)DBNull.Value));
            // Roles and emails are each stored as one ';'-joined string, so two roles A and B
            // become "A;B"; Create passes that string to ParseRoles or ParseEmails.
            insert.Values.Add(new SQLConstant(string.Join(";", alertMessage.EscalationRoles)));
            insert.Values.Add(new SQLConstant(string.Join(";", alertMessage.EscalationEmails)));
            insert.Values.Add(new SQLConstant(alertMessage.EscalationService));
            insert.Values.Add(new SQLConstant((object)alertMessage.SendRecordData));
            insert.Values.Add(new SQLConstant(alertMessage.ProjectId));
            insert.Values.Add(new SQLConstant(alertMessage.WSCallResultMessage));
            insert.Values.Add(new SQLConstant(alertMessage.Template));
            // AlertType is stored by name via ToString, and GetAlertMessagesSelect does not read
            // this column back.
            insert.AddColumnAndValue(ALERT_TYPE_COLUMN, new SQLConstant(alertMessage.AlertType.ToString()));

            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);

            // Subscribers are written after the base row in the same transaction; a null
            // DeliverToRoles writes none.
            SaveSubscribers(connectionInfo, alertMessage.Id, alertMessage.AlertId, alertMessage.DeliverToRoles, transaction);
        }

        /// <summary>
        /// Updates only STATE, HISTORYANDCOMMENTS and, on first resolve, the resolve stamp; name,
        /// severity, escalation data and the other columns keep their stored values.
        /// </summary>
        private static void Save(ConnectionInformation connectionInfo, BaseAlertMessage alertMessage, Func<InsightObject> getOldDocument, User user, IDbTransaction transaction)
        {
            Update update = new Update(BASE_ALERT_MESSAGES_TABLE);

            update.AddColumn(STATE_COLUMN, new SQLConstant((int)alertMessage.State));
            update.AddColumn(HISTORY_AND_COMMENTS_COLUMN, new SQLParameter(DbType.Binary, string.IsNullOrEmpty(alertMessage.HistoryAndComments) ? DBNull.Value : (object)TypeConversion.Encoding.GetBytes(alertMessage.HistoryAndComments)));

            // The resolver and resolve time are stamped only on the first save in the Resolved
            // state; a message that already carries a ResolvedTime keeps its original stamp, and
            // moving back out of Resolved does not clear it.
            if (alertMessage.State == EAlertStatus.Resolved)
                if (!alertMessage.ResolvedTime.HasValue)
                {
                    // The stamp is also set on the in-memory object, so the caller sees the same
                    // local time and user name that were written; user is read only on this path.
                    alertMessage.ResolvedTime = DateTime.Now;
                    alertMessage.ResolvedUser = user.Name;

                    update.AddColumn(RESOLVED_TIME_COLUMN, new SQLConstant(alertMessage.ResolvedTime.Value));
                    update.AddColumn(RESOLVED_USER_COLUMN, new SQLConstant(alertMessage.ResolvedUser));
                }

            update.Where.AddOperands(new SQLColumn(update.Table, ALERT_MESSAGE_ID_COLUMN), SQLOperator.Equal, new SQLConstant(alertMessage.Id));

            // A zero row count means no base row has this id, which is only logged, and
            // subscribers are then left untouched.
            if (SQLQueryExecutor.ExecuteNonQuery(connectionInfo, update, transaction) > 0)
            {
                // A non-null role list replaces all stored subscriber rows by delete then insert,
                // so an empty list clears them; when the list is null the stored rows stay and, if
                // getOldDocument returns a document, its roles are copied onto this object.
                if (alertMessage.DeliverToRoles != null)
                {
                    DeleteSubscribers(connectionInfo, alertMessage.Id, transaction);
                    SaveSubscribers(connectionInfo, alertMessage.Id, alertMessage.AlertId, alertMessage.DeliverToRoles, transaction);
                }
                else if ((BaseAlertMessage)getOldDocument() is BaseAlertMessage document)
                    alertMessage.DeliverToRoles = document.DeliverToRoles;
            }
            else
                _logger.InfoFormat("Alert message with ID = {0} was deleted.", alertMessage.Id);
        }

        /// <summary>
        /// Inserts one row per subscriber holding message id, role id as a string and alert id, in
        /// the order of ALERT_MESSAGE_SUBSCRIBERS_TABLE_COLUMNS; null or empty input inserts
        /// nothing.
        /// </summary>
        private static void SaveSubscribers(ConnectionInformation connectionInfo, Guid alertMessageId, Guid alertId, IEnumerable<Guid> subscribers, IDbTransaction transaction)
        {
            if (subscribers == null)
                return;

            Insert insert = new Insert(ALERT_MESSAGE_SUBSCRIBERS_TABLE, ALERT_MESSAGE_SUBSCRIBERS_TABLE_COLUMNS);
            // The Insert is built once and this role constant is changed per subscriber, so three
            // roles give three executions of the same statement, each with a different ROLEID.
            SQLConstant role = new SQLConstant(DbType.String, null);

            insert.Values.Add(new SQLConstant(alertMessageId));
            insert.Values.Add(role);
            insert.Values.Add(new SQLConstant(alertId));

            foreach (Guid subscriber in subscribers)
            {
                role.Value = subscriber.ToString();

                SQLQueryExecutor.ExecuteNonQuery(connectionInfo, insert, transaction);
            }
        }

        /// <summary>
        /// Deletes every subscriber row whose ALERTMESSAGEID equals the given id; Save calls it
        /// before SaveSubscribers so the new list replaces the old one rather than adding to it.
        /// </summary>
        private static void DeleteSubscribers(ConnectionInformation connectionInfo, Guid alertId, IDbTransaction transaction)
        {
            Delete delete = new Delete(ALERT_MESSAGE_SUBSCRIBERS_TABLE);

            delete.Where.AddOperands(new SQLColumn(delete.From, ALERT_MESSAGE_ID_COLUMN), SQLOperator.Equal, new SQLConstant(alertId));

            SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);
        }

        /// <summary>
        /// Union drops the base table already present in _tables, so the deletes run on the three
        /// per-kind tables, BASEALERTMESSAGES, then ALERTMESSAGESUBSCRIBERS, each once; a table
        /// with no row for the id is unaffected.
        /// </summary>
        public static void DeleteByAlertMessageId(ConnectionInformation connectionInfo, IDbTransaction transaction, Guid alertId)
        {
            foreach (string table in _tables.Union(new[] { BASE_ALERT_MESSAGES_TABLE }))
            {
                Delete delete = new Delete(table);

                delete.Where.AddOperands(new SQLColumn(delete.From, ALERT_MESSAGE_ID_COLUMN), SQLOperator.Equal, new SQLConstant(alertId));

                SQLQueryExecutor.ExecuteNonQuery(connectionInfo, delete, transaction);
            }
        }

        /// <summary>
        /// Subscribers are read first, and their reader is disposed before the message reader
        /// opens; each message then gets its list from the map or a new empty list, so loaded
        /// messages never have a null DeliverToRoles.
        /// </summary>
        private List<TDocument> ReadAll(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            var documents = new List<TDocument>();
            var subscribers = ReadSubscribers(connectionInfo, transaction);

            using (ReaderWrapper rdr = SQLQueryExecutor.ExecuteReader(connectionInfo, GetAlertMessagesSelect(), transaction))
            {
                // ReadAndResetColumnIndex moves to the next row and restarts the column cursor, so
                // Create's sequential reads begin at the first selected column.
                while (rdr.ReadAndResetColumnIndex())
                {
                    try
                    {
                        TDocument document = Create(rdr);
                        document.DeliverToRoles = subscribers.GetValueOrDefault(document.Id, new List<Guid>());
                        documents.Add(document);
                    }
                    catch (Exception e)
                    {
                        // A row that fails to parse is logged and left out of the result instead
                        // of ending the whole load.
                        _logger.WarnFormat("Couldn't read subscriber. Reason: {0}", e);
                    }
                }

                return documents;
            }
        }

        /// <summary>
        /// Builds a map from message id to role ids; rows sharing a message id collect into one
        /// list in reader order, so rows (M,R1) and (M,R2) give M mapped to [R1,R2].
        /// </summary>
        private Dictionary<Guid, List<Guid>> ReadSubscribers(ConnectionInformation connectionInfo, IDbTransaction transaction)
        {
            Dictionary<Guid, List<Guid>> result = new Dictionary<Guid, List<Guid>>();

            using (ReaderWrapper rdr = SQLQueryExecutor.ExecuteReader(connectionInfo, GetSubscribersSelect(), transaction))
            {
                while (rdr.ReadAndResetColumnIndex())
                {
                    try
                    {
                        Guid key = Guid.Empty, value = Guid.Empty;

                        // Read order follows GetSubscribersSelect: ALERTMESSAGEID first, then
                        // ROLEID.
                        rdr.GetNextColumnValue(ref key);
                        rdr.GetNextColumnValue(ref value);

                        result.GetOrAdd(key, () => new List<Guid>()).Add(value);
                    }
                    catch (Exception e)
                    {
                        // A bad row is logged and skipped, and the rest of the map is still built.
                        _logger.WarnFormat("Couldn't read subscriber. Reason: {0}", e);
                    }
                }

                return result;
            }
        }

        private static Select GetSubscribersSelect()
        {
            return new Select(ALERT_MESSAGE_SUBSCRIBERS_TABLE, ALERT_MESSAGE_ID_COLUMN, ROLE_ID_COLUMN);
        }

        /// <summary>
        /// Selects the 18 base columns in BASE_ALERT_MESSAGES_TABLE_COLUMNS order, followed by the
        /// per-kind columns from the second onward, which is the order Create and its overrides
        /// read.
        /// </summary>
        private Select GetAlertMessagesSelect()
        {
            Select select = new Select(BASE_ALERT_MESSAGES_TABLE, BASE_ALERT_MESSAGES_TABLE_COLUMNS);

            SQLTable from = select.From;
            SQLTable inherited = select.GetTable(AlertMessageTable);

            foreach (string column in AlertMessageTableColumns.Skip(1))
                select.AddColumn(new SQLColumn(inherited, column));

            // A left join keeps base rows that have no per-kind row; their per-kind columns come
            // back empty.
            select.AddJoin(EJoinType.Left, inherited, new SQLMathExpression(new SQLColumn(from, ALERT_MESSAGE_ID_COLUMN), SQLOperator.Equal, new SQLColumn(inherited, ALERT_MESSAGE_ID_COLUMN)));

            // Rows are ordered by message id.
            select.OrderItems.Add(new OrderByItem(new SQLColumn(from, ALERT_MESSAGE_ID_COLUMN)));

            return select;
        }

        /// <summary>
        /// Fills a new ObjectType instance by reading the base columns strictly in select order, so
        /// an override that calls this one finds the cursor just past the 18 base columns;
        /// Activator.CreateInstance needs a public parameterless constructor on ObjectType.
        /// </summary>
        protected virtual TDocument Create(ReaderWrapper rdr)
        {
            TDocument alertMessage = (TDocument)Activator.CreateInstance(ObjectType);

            Guid id = Guid.Empty;
            rdr.GetNextColumnValue(ref id);
            alertMessage.Id = id;
            string name = string.Empty;
            rdr.GetNextColumnValue(ref name);
            alertMessage.Name = name;
            DateTime moment = DateTime.Now;
            rdr.GetNextColumnValue(ref moment);
            alertMessage.Moment = moment;
            // Severity and state are stored as ints; the boxed value goes through Convert.ToInt32
            // and Enum.ToObject, so a stored 2 becomes (EAlertSeverityType)2.
            object severity = EAlertSeverityType.Informational;
            rdr.GetNextColumnValue(ref severity);
            alertMessage.Severity = (EAlertSeverityType)Enum.ToObject(typeof(EAlertSeverityType), Convert.ToInt32(severity));
            Guid alertId = Guid.Empty;
            rdr.GetNextColumnValue(ref alertId);
            alertMessage.AlertId = alertId;
            DateTime resolvedTime = DateTime.Now;

            // A false result is treated as an absent value, so ResolvedTime stays unset and
            // reading continues with the next column.
            if (rdr.GetNextColumnValue(ref resolvedTime))
                alertMessage.ResolvedTime = resolvedTime;

            string resolvedUser = null;
            rdr.GetNextColumnValue(ref resolvedUser);
            alertMessage.ResolvedUser = resolvedUser;
            object state = EAlertStatus.Created;
            rdr.GetNextColumnValue(ref state);
            alertMessage.State = (EAlertStatus)Enum.ToObject(typeof(EAlertStatus), Convert.ToInt32(state));
            byte[] description = new byte[] { };

            // A NULL column leaves Description as the new instance has it; otherwise the bytes are
            // decoded with the encoding used on write.
            if (rdr.GetNextColumnValue(ref description))
                alertMessage.Description = TypeConversion.Encoding.GetString(description);

            byte[] historyAndComments = new byte[] { };

            if (rdr.GetNextColumnValue(ref historyAndComments))
                alertMessage.HistoryAndComments = TypeConversion.Encoding.GetString(historyAndComments);

            DateTime escalationTime = DateTime.Now;

            // Roles, emails and service are read only when an escalation time is present;
            // otherwise their three columns are skipped so the cursor still lands on
            // SENDRECORDDATA, and any stored values are not loaded.
            if (rdr.GetNextColumnValue(ref escalationTime))
            {
                alertMessage.EscalationTime = escalationTime;
                string roles = null, emails = null;

                if (rdr.GetNextColumnValue(ref roles))
                    alertMessage.ParseRoles(roles);

                if (rdr.GetNextColumnValue(ref emails))
                    alertMessage.ParseEmails(emails);

                string escalateService = string.Empty;
                rdr.GetNextColumnValue(ref escalateService);
                alertMessage.EscalationService = escalateService;
            }
            else
            {
                rdr.SkipColumn();
                rdr.SkipColumn();
                rdr.SkipColumn();
            }

            bool sendData = true;
            // The result is not checked here, so sendData keeps its initial true whenever the read
            // leaves it unchanged.
            rdr.GetNextColumnValue(ref sendData);
            alertMessage.SendRecordData = sendData;

            Guid projectId = Guid.Empty;
            rdr.GetNextColumnValue(ref projectId);
            alertMessage.ProjectId = projectId;

            string wsMessage = null;
            rdr.GetNextColumnValue(ref wsMessage);
            alertMessage.WSCallResultMessage = wsMessage;

            string template = null;
            rdr.GetNextColumnValue(ref template);
            alertMessage.Template = template;

            return alertMessage;
        }

        #endregion Private Methods

        #region Private and Protected Members

        /// <summary>
        /// Static fields of a generic class exist per closed type, so each TDocument gets its own
        /// logger and _tables list, and the static constructor runs once per closed type.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(BaseAlertMessageRepository<TDocument>));
        /// <summary>
        /// Tables cleared by DeleteByAlertMessageId; filled in the static constructor.
        /// </summary>
        private static readonly List<string> _tables = new List<string>();

        internal const string ALERT_MESSAGE_ID_COLUMN = "ALERTMESSAGEID";

        internal const string ALERT_MESSAGE_SUBSCRIBERS_TABLE = "ALERTMESSAGESUBSCRIBERS";
        internal const string ROLE_ID_COLUMN = "ROLEID";

        /// <summary>
        /// Order must match the three values added in SaveSubscribers.
        /// </summary>
        private static readonly string[] ALERT_MESSAGE_SUBSCRIBERS_TABLE_COLUMNS =
        {
            ALERT_MESSAGE_ID_COLUMN,
            ROLE_ID_COLUMN,
            ALERT_ID_COLUMN
        };

        internal const string BASE_ALERT_MESSAGES_TABLE = "BASEALERTMESSAGES";
        internal const string ALERT_ID_COLUMN = "ALERTID";
        internal const string PROJECT_ID_COLUMN = "PROJECTID";
        internal const string MESSAGE_COLUMN = "MESSAGE";
        internal const string MOMENT_COLUMN = "MOMENT";
        private const string RESOLVED_TIME_COLUMN = "RESOLVEDTIME";
        private const string RESOLVED_USER_COLUMN = "RESOLVEDUSER";
        internal const string SEVERETY_COLUMN = "SEVERITY";
        internal const string STATE_COLUMN = "STATE";
        private const string DESCRIPTION_COLUMN = "DESCRIPTION";
        private const string HISTORY_AND_COMMENTS_COLUMN = "HISTORYANDCOMMENTS";
        private const string ESCALATION_TIME_COLUMN = "ESCALATIONTIME";
        private const string ESCALATION_ROLES_COLUMN = "ESCALATIONROLES";
        private const string ESCALATION_EMAILS_COLUMN = "ESCALATIONEMAILS";
        private const string ESCALATION_SERVICE_COLUMN = "ESCALATIONSERVICE";
        private const string SEND_RECORD_DATA_COLUMN = "SENDRECORDDATA";
        internal const string ALERT_TYPE_COLUMN = "ALERTTYPE";
        internal const string WSCALLREQUEST = "WSCALLREQUEST";
        internal const string TEMPLATE = "TEMPLATE";

        /// <summary>
        /// This order drives SaveNew's positional values, the select list and Create's sequential
        /// reads; changing one without the others shifts every value after the change.
        /// </summary>
        private static readonly string[] BASE_ALERT_MESSAGES_TABLE_COLUMNS =
        {
            ALERT_MESSAGE_ID_COLUMN,
            MESSAGE_COLUMN,
            MOMENT_COLUMN,
            SEVERETY_COLUMN,
            ALERT_ID_COLUMN,
            RESOLVED_TIME_COLUMN,
            RESOLVED_USER_COLUMN,
            STATE_COLUMN,
            DESCRIPTION_COLUMN,
            HISTORY_AND_COMMENTS_COLUMN,
            ESCALATION_TIME_COLUMN,
            ESCALATION_ROLES_COLUMN,
            ESCALATION_EMAILS_COLUMN,
            ESCALATION_SERVICE_COLUMN,
            SEND_RECORD_DATA_COLUMN,
            PROJECT_ID_COLUMN,
            WSCALLREQUEST,
            TEMPLATE
        };

        /// <summary>
        /// Adds the three per-kind table names, the base table and the subscribers table; the base
        /// table is added again in DeleteByAlertMessageId, where Union removes the repeat.
        /// </summary>
        static BaseAlertMessageRepository()
        {
            _tables.Add("METRICALERTMESSAGES");
            _tables.Add("RECORDALERTMESSAGES");
            _tables.Add("PROCESSALERTMESSAGES");
            _tables.Add(BASE_ALERT_MESSAGES_TABLE);
            _tables.Add(ALERT_MESSAGE_SUBSCRIBERS_TABLE);
        }

        #endregion Private and Protected Members
    }
}
