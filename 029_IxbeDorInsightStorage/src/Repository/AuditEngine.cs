/*
 * Writes audit records to the AUDITDATA table and reads them back. StoreActivity either inserts
 * one row at once or, after KeepAuditData, appends the entry to an in-memory buffer. SaveAuditData
 * then writes the whole buffer in one FastInsert under the caller's transaction, and
 * ClearAuditData ends buffering and discards the buffer. ReadActivity selects rows in a date
 * range, narrowed by optional filters. Write failures are logged through log4net and never
 * rethrown, so an audit error does not abort the caller's operation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DatabaseManager;
using log4net;

namespace IxbeDor.Insight.Storage.Repository
{
    public class AuditEngine
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AuditEngine));

        readonly ConnectionInformation _information;
        /// <summary>
        /// While true, StoreActivity only buffers entries into _auditList; set by KeepAuditData and
        /// reset only by ClearAuditData.
        /// </summary>
        bool _keepAudit;

        bool _useAudit = true;
        List<AuditEntry> _auditList = new List<AuditEntry>();


        public AuditEngine(ConnectionInformation information)
        {
            _information = information;
        }

        /// <summary>
        /// When false, StoreActivity returns before buffering too, so nothing is recorded even
        /// while entries are being kept.
        /// </summary>
        public bool UseAudit { get { return _useAudit; } set { _useAudit = value; } }

        public void StoreActivity(AuditEntry entryPart, DocumentDescriptor descriptor,IDbConnection connection, IDbTransaction transaction)
        {
            if (!_useAudit) return;
            if (_keepAudit)
            {
                // Buffered entries reach the database only when SaveAuditData is called.
                _auditList.Add(entryPart);
                return;
            }
            Insert instr = new Insert("AUDITDATA", "DATE", "USERID", "DOCUMENTCATEGORY", "DOCUMENTNAME", "OPERATIONTYPE", "TRANSACTIONID", "ADDITIONALINFO", "USERNAME");


            instr.Values.Add(new SQLParameter(DbType.DateTime, entryPart.Date));
            instr.Values.Add(new SQLConstant(entryPart.UserId));
            instr.Values.Add(new SQLParameter(DbType.String, entryPart.DocumentCategory));
            instr.Values.Add(new SQLParameter(DbType.String, entryPart.DocumentName));
            instr.Values.Add(new SQLParameter(DbType.String, entryPart.OperationType.ToString()));
            instr.Values.Add(new SQLConstant(entryPart.TransactionId));
            instr.Values.Add(new SQLParameter(DbType.String, entryPart.Additionalinfo));
            instr.Values.Add(new SQLParameter(DbType.String, entryPart.UserName));

            // Only the execution is guarded, so a database error is logged and swallowed here.
            try { SQLQueryExecutor.ExecuteNonQuery(_information, instr, transaction); }
            catch (Exception e)
            {
                logger.Error("Audit Error", e);
            }
        }

        /// <summary>
        /// Date bounds are inclusive on both ends, and each non-null filter field adds one AND
        /// condition; filter itself must not be null, since its fields are read directly. For
        /// example, a filter with only User set yields DATE &gt;= from AND DATE &lt;= to AND USERID
        /// = user.
        /// </summary>
        public List<AuditEntry> ReadActivity(DateTime fromDate, DateTime toDate, AuditItemsFilter filter)
        {
            Dictionary<string, string> filteringValues = new Dictionary<string, string>();
            if (filter.DocumentCategory != null) filteringValues.Add("DOCUMENTCATEGORY", filter.DocumentCategory);
            if (filter.DocumentName != null) filteringValues.Add("DOCUMENTNAME", filter.DocumentName);
            if (filter.OperationType != null) filteringValues.Add("OPERATIONTYPE", filter.OperationType);
            if (filter.User != null) filteringValues.Add("USERID", filter.User);


            Select instr = new Select("AUDITDATA", "DATE", "USERID", "DOCUMENTCATEGORY", "DOCUMENTNAME", "OPERATIONTYPE", "TRANSACTIONID", "ADDITIONALINFO", "USERNAME");

            instr.Where.AddOperands(new SQLColumn(instr.From, "DATE"), SQLOperator.GreaterOrEqual, new SQLParameter(DbType.DateTime, fromDate),
                SQLOperator.And, new SQLColumn(instr.From, "DATE"), SQLOperator.LessOrEqual, new SQLParameter(DbType.DateTime, toDate));

            foreach (KeyValuePair<string, string> stringPair in filteringValues)
            {
                // DOCUMENTNAME is compared with LIKE, so the caller's value can carry SQL wildcard
                // patterns; every other filter uses exact equality.
                if (stringPair.Key.Equals("DOCUMENTNAME"))
                    instr.Where.AddOperands(SQLOperator.And, new SQLColumn(instr.From, stringPair.Key), SQLOperator.Like, new SQLParameter(DbType.String, stringPair.Value));
                else
                    instr.Where.AddOperands(SQLOperator.And, new SQLColumn(instr.From, stringPair.Key), SQLOperator.Equal, new SQLParameter(DbType.String, stringPair.Value));
            }
            instr.OrderItems.Add(new OrderByItem(new SQLColumn(instr.From, "DATE")));

            List<AuditEntry> result = new List<AuditEntry>();

            using (ReaderWrapper reader = SQLQueryExecutor.ExecuteReader(_information, instr))
            {
                while (reader.DataReader.Read())
                {
                    // Each row is mapped by AuditEntry's reader constructor, in the column order
                    // selected above.
                    AuditEntry entry = new AuditEntry(reader.DataReader);
                    result.Add(entry);
                }
            }
            return result;

        }

        public void KeepAuditData()
        {
            _keepAudit = true;
            // Buffering restarts from an empty list, so entries kept from an earlier session are
            // dropped.
            _auditList.Clear();
        }

        public void ClearAuditData()
        {
            _keepAudit = false;
            _auditList.Clear();
        }

        /// <summary>
        /// Writes every buffered entry in one bulk insert within the given transaction. It leaves
        /// the flag and the list as they are, so ClearAuditData is what ends buffering. An empty
        /// buffer still runs the insert with no rows.
        /// </summary>
        public void SaveAuditData(IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                FastInsert fi = new FastInsert("AUDITDATA", false);
                fi.AddColumn("DATE", DbType.DateTime);
                fi.AddColumn("USERID", DbType.String);
                fi.AddColumn("DOCUMENTCATEGORY", DbType.String);
                fi.AddColumn("DOCUMENTNAME", DbType.String);
                fi.AddColumn("OPERATIONTYPE", DbType.String);
                fi.AddColumn("TRANSACTIONID", DbType.String);
                fi.AddColumn("ADDITIONALINFO", DbType.String);
                fi.AddColumn("USERNAME", DbType.String);

                foreach (AuditEntry entry in _auditList)
                    fi.AddRow(new object[] { entry.Date, entry.UserId, entry.DocumentCategory, entry.DocumentName, entry.OperationType, entry.TransactionId.ToString(), entry.Additionalinfo, entry.UserName });

                SQLQueryExecutor.ExecuteNonQuery(_information, fi, transaction);
            }
            catch (Exception e)
            {
                logger.Error("Audit Error", e);
            }
        }
    }


}
