/*
 * Reads, replaces and deletes the comma-separated email list subscribed to a report. Each report
 * is stored as a single row of report id and emails in one table. Saving deletes the existing row
 * and then inserts a new one only when the list is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DatabaseManager;

namespace IxbeDor.Insight.DataDefs.Entities.GIT
{
    public class UserReportSubscriptionProvider
    {
        public const string SUBSCRIPTION_TABLE_NAME = "ReporUserSubscriptions";
        public const string ReportIdColumn = "ReportId";
        /// <summary>
        /// Column order matters: the report id must be first because queries filter on index 0 and
        /// insert values are added in this order.
        /// </summary>
        public static readonly String[] TABLE_COLUMNS = new[] {ReportIdColumn, "Emails"};
        private readonly ConnectionInformation _connectionInfo;
        public UserReportSubscriptionProvider(ConnectionInformation connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public List<String> GetSubscription(Guid reportId)
        {
            var emails = new List<string>();
            using (var reader = SQLQueryExecutor.ExecuteReader(_connectionInfo, GetSelect(reportId)))
            {
                // Only the first matching row is read; no row gives an empty list.
                if (reader.Read())
                {
                    Guid id = Guid.Empty;
                    // The id column is read only to advance the reader to the emails column.
                    reader.GetNextColumnValue(ref id);
                    string emailValue = null;
                    if (reader.GetNextColumnValue(ref emailValue) && emailValue != null)
                        emails = emailValue.Split(",".ToArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                }
            }
            return emails;
        }

        public void SaveSubscription(Guid reportId, List<string> emails)
        {
            // An empty list joins to an empty string, so saving it only deletes the existing
            // subscription.
            string subscription = String.Join(",",emails);
            DeleteSubscription(reportId);
            if (!string.IsNullOrEmpty(subscription))
            {
                var insertQuery = new Insert(SUBSCRIPTION_TABLE_NAME, TABLE_COLUMNS);
                insertQuery.Values.Add(new SQLConstant(reportId));
                insertQuery.Values.Add(new SQLConstant(subscription));
                SQLQueryExecutor.ExecuteNonQuery(_connectionInfo, insertQuery);
            }
        }

        public void DeleteSubscription(Guid reportId)
        {
            var deleteQuery = new Delete(SUBSCRIPTION_TABLE_NAME);
            deleteQuery.Where = new SQLMathExpression(
                new SQLColumn(deleteQuery.From, TABLE_COLUMNS[0]),
                SQLOperator.Equal, new SQLConstant(reportId)
                );
            SQLQueryExecutor.ExecuteNonQuery(_connectionInfo, deleteQuery);
        }

        private static Select GetSelect(Guid reportId)
        {
            var query = new Select(SUBSCRIPTION_TABLE_NAME, TABLE_COLUMNS);
            query.Where = new SQLMathExpression(
                new SQLColumn(query.From, TABLE_COLUMNS[0]),
                SQLOperator.Equal, new SQLConstant(reportId)
                );
            return query;
        }
    }
}
