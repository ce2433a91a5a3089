/*
 * Reports statistics from the INSIGHTLOG table. Load aggregates the row count and the earliest and
 * latest Datetime into one LogSettingsInfo, which LoadAll returns through GetAll as a
 * single-element list. The static helpers query Login events: GetConcurrentUserCount finds the
 * highest numeric Value and its time, and GetNamedUsers lists the distinct User names, which
 * GetNamedUsersCount counts after dropping one fixed entry. Delete throws NotSupportedException.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using log4net;

#endregion

namespace IxbeDor.Insight.Storage.InsightObjectStorage {
    public class LogSettingsRepository : BaseInsightObjectRepository<LogSettingsInfo> {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LogSettingsRepository));

        public override List<LogSettingsInfo> LoadAll(ConnectionInformation connectionInfo, IDbTransaction transaction) {
            return GetAll(connectionInfo, transaction);
        }

        public override void Insert(ConnectionInformation connectionInfo, LogSettingsInfo user, IDbTransaction transaction) {
        }

        public override void Update(ConnectionInformation connectionInfo, LogSettingsInfo document, User user, Func<InsightObject> getOldDocument, IDbTransaction transaction) {
        }

        public override void Delete(ConnectionInformation connectionInfo, Guid id, IDbTransaction transaction) {
            throw new NotSupportedException();
        }

        public List<LogSettingsInfo> GetAll(ConnectionInformation connectionInfo, IDbTransaction transaction) {
            return new List<LogSettingsInfo> {
                Load(connectionInfo, transaction)
            };
        }

        /// <summary>
        /// COUNT(*), MIN(Datetime) and MAX(Datetime) come back as one row in that order and are
        /// read by position; the count is read as an object and passed through Convert.ToInt64, so
        /// whatever integer type the provider returns is accepted.
        /// </summary>
        public LogSettingsInfo Load(ConnectionInformation connectionInfo, IDbTransaction transaction) {
            Select query = new Select("INSIGHTLOG");
            query.AddColumn(new SQLFunction("COUNT", SQLConstant.STAR));
            var datetime = new SQLColumn(query.From, "Datetime", DbType.DateTime);
            query.AddColumn(new SQLFunction("MIN", datetime));
            query.AddColumn(new SQLFunction("MAX", datetime));
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, query, transaction)) {
                        if (reader.Read()) {
                            object objVal = null;
                            reader.GetNextColumnValue(ref objVal);
                            var count = Convert.ToInt64(objVal);

                            DateTime firstDate = DateTime.MinValue;
                            reader.GetNextColumnValue(ref firstDate);

                            DateTime lastDate = DateTime.MinValue;
                            reader.GetNextColumnValue(ref lastDate);

                            return new LogSettingsInfo(ELogLevel.LoginLogout, count, firstDate, lastDate);
                        }
            }
            // Reached only when the aggregate returns no row; the result then reports zero
            // records, with both dates set to the current time.
            return new LogSettingsInfo(ELogLevel.LoginLogout, 0, DateTime.Now, DateTime.Now);
        }

        /// <summary>
        /// Takes Login events whose Value is neither null nor empty, converts Value with TO_INT,
        /// and orders by that number and then by Datetime, both descending, so the top row holds
        /// the highest count and ties go to the latest time. With no matching row the result is 0
        /// and concurrentTime stays DateTime.Now; e.g. Values 3 and 5 give 5 with that row's time.
        /// </summary>
        public static int GetConcurrentUserCount(ConnectionInformation connectionInfo, out DateTime concurrentTime, IDbTransaction transaction) {
            const string m_tblLogging = "INSIGHTLOG";
            const string m_colEvent = "Event";
            const string m_colValue = "Value";
            const string m_colTime = "Datetime";

			Select query = new Select(m_tblLogging);
            query.TopRecordsCount = 1;
            query.Where.AddOperands(new SQLColumn(query.From, m_colEvent), SQLOperator.Equal,
                                new SQLConstant(InsightLogRecord.EventType.Login), SQLOperator.And,				
								new SQLColumn(query.From, m_colValue), SQLOperator.IsNotNull, SQLOperator.And,
								new SQLColumn(query.From, m_colValue), SQLOperator.NotEqual, new SQLConstant(string.Empty));

            SQLFunction number = query.AddColumn(ToIntFunction(new SQLColumn(query.From, m_colValue)));
            SQLColumn dateTime = query.AddColumn(m_colTime);
            query.OrderItems.Add(new OrderByItem(number, EOrderByDirection.Descending));
            query.OrderItems.Add(new OrderByItem(dateTime, EOrderByDirection.Descending));
            
            concurrentTime = DateTime.Now;
            
            int concurrent = 0;
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, query, transaction)) {
                while (reader.Read()) {
                    // Read by index: 0 is the TO_INT result and 1 is Datetime, the order in which
                    // the columns were added.
                    concurrent = reader.GetTypedInt(0);
                    concurrentTime = reader.GetTypedDateTime(1);
                }
            }

            return concurrent;
        }

        /// <summary>
        /// Wraps an expression in the SQL function TO_INT; a null argument throws
        /// ArgumentNullException before any query is built.
        /// </summary>
        public static SQLFunction ToIntFunction(ISQLExpression expression) {
            if (expression == null) {
                throw new ArgumentNullException("expression");
            }

            return new SQLFunction("TO_INT", expression);
        }

        public static List<string> GetNamedUsers(ConnectionInformation connectionInfo, IDbTransaction transaction){
            const string m_tblLogging = "INSIGHTLOG";
            const string m_colEvent = "Event";
            const string m_colUser = "User";

			// DISTINCT over User for Login events, so each name appears once in the list however
			// many logins it has.
			Select query = new Select(m_tblLogging, m_colUser);
            query.Where.AddOperands(new SQLColumn(query.From, m_colEvent), SQLOperator.Equal,
                                new SQLConstant(InsightLogRecord.EventType.Login));
            query.Distinct = true;
            
            var users = new List<string>();
            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInfo, query, transaction)) {
                while(reader.Read()) {
                    users.Add(reader.GetTypedNullableString(0));
                }
            }

            return users;
        }
        public static int GetNamedUsersCount(ConnectionInformation connectionInfo, IDbTransaction transaction){
              // Counts the distinct login names except the one fixed string compared here; the !=
              // comparison is exact and case-sensitive, so a differently cased copy would still be
              // counted.
              return  GetNamedUsers(connectionInfo, transaction).Count(user => user != "{0707A12A-F458-4d9a-B006-2DF98FC0B246}");             
        }
    }
}
