/*
 * Runs direct SQL queries against the log, named-user and audit tables. It finds the peak recorded
 * login count, lists named users and counts those not rejected, and finds the latest project-open
 * and audit-change times. Queries are built with the SQLLayer Select objects and read through
 * SQLQueryExecutor. The convenience overloads only pick a connection and default the application
 * type to Studio.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using log4net.Util;

namespace IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings
{
	public class LogSettingsHelper : BaseDocumentHelper<LogSettingsInfo>
	{
		public const string LOG_LEVEL_SETTINGS_KEY = "LogLevel";

		/// <summary>
		/// The id is ignored; the first settings document visible to the user is returned, or null
		/// when there is none.
		/// </summary>
		public override LogSettingsInfo GetById(User user, InsightServiceCache cache, Guid id)
		{
		    return GetAll(user, cache).FirstOrDefault();
		}

        public static int GetConcurrentUserCount(InsightServiceCache cache, out DateTime concurrentTime)
        {
            return GetConcurrentUserCount(cache.ConnectionInformation, EApplicationType.Studio, out concurrentTime);
        }

        public static int GetConcurrentUserCount(IDocumentStorage storage, out DateTime concurrentTime)
        {
            return GetConcurrentUserCount(storage.ConnectionInformation, EApplicationType.Studio, out concurrentTime);
        }

        public static int GetConcurrentUserCount(IDocumentStorage storage, EApplicationType applicationType, out DateTime concurrentTime)
        {
            return GetConcurrentUserCount(storage.ConnectionInformation, applicationType, out concurrentTime);
        }

        /// <summary>
        /// Returns the highest login count recorded in the Value field of the application's login
        /// events (Designer for the forms without one), together with the time of that record.
        /// </summary>
        public static int GetConcurrentUserCount(ConnectionInformation connection, EApplicationType applicationType, out DateTime concurrentTime)
        {
            // The inner query keeps Login events of the given application type whose Value is
            // present and non-empty.
            var table = new SQLTable("INSIGHTLOG");

            var valueColumn = new SQLColumn(table, "Value");
            var dateTimeColumn = new SQLColumn(table, "Datetime");

            var query = new Select(table, new[] { dateTimeColumn, valueColumn }, null);
            query.Where.AddOperands(new SQLColumn(query.From, "Event"),
                    SQLOperator.Equal, new SQLConstant(InsightLogRecord.EventType.Login),
                    SQLOperator.And, valueColumn,
                    SQLOperator.IsNotNull,
                    SQLOperator.And, new SQLFunction("LENGTH", valueColumn), SQLOperator.Greater, new SQLConstant(0),
                    SQLOperator.And, new SQLColumn(table, "ApplicationType"), SQLOperator.Equal, new SQLConstant(applicationType.ToString()));

            var valueColumnAlias = new SQLObjectWithAlias(query, valueColumn);
            var dateTimeColumnAlias = new SQLObjectWithAlias(query, dateTimeColumn);

            // The outer query wraps the inner one so Value can be converted with TO_INT and
            // ordered numerically; as text, "9" would sort above "10".
            var newQuery = new Select(query);
            newQuery.TopRecordsCount = 1;

            var intColumn = newQuery.AddColumn(new SQLFunction("TO_INT", valueColumnAlias));
            newQuery.Columns.Add(dateTimeColumnAlias);

            // The highest count wins, and the latest time breaks ties; TopRecordsCount limits the
            // result to that single row.
            newQuery.OrderItems.Add(new OrderByItem(intColumn, EOrderByDirection.Descending));
            newQuery.OrderItems.Add(new OrderByItem(dateTimeColumnAlias, EOrderByDirection.Descending));

            // With no matching row, the count stays 0 and the time stays the current local time.
            concurrentTime = DateTime.Now;
            var maxLoggedPeopleCount = 0;

            using (var reader = SQLQueryExecutor.ExecuteReader(connection, newQuery))
            {
                while (reader.Read())
                {
                    maxLoggedPeopleCount = reader.GetTypedInt(0);
                    concurrentTime = reader.GetTypedDateTime(1);
                }
            }

            return maxLoggedPeopleCount;
        }

        public static List<NamedUserInfo> GetNamedUsers(ConnectionInformation connectionInformation)
        {
            var query = new Select("NAMEDUSERS", new[] { "ID", "NAME", "ISREJECTED", "LASTLOGINTIME" });

            var result = new List<NamedUserInfo>();

            using (var reader = SQLQueryExecutor.ExecuteReader(connectionInformation, query))
            {
                while (reader.Read())
                {
                    var id = reader.GetString(0);
                    // A NULL name becomes an empty string.
                    var name = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);

                    var user = new NamedUserInfo(id, name)
                    {
                        IsRejected = reader.GetBoolean(2),
                        LastLoginTime = reader.GetDateTime(3)
                    };
                    // Rows with an empty Id or that one fixed Id are left out of the list.
                    if (!string.IsNullOrEmpty(user.Id) && user.Id != "{0707A12A-F458-4d9a-B006-2DF98FC0B246}")
                        result.Add(user);
                }
            }

            return result;
        }

        public static int GetNamedUsersCount(IDocumentStorage storage)
        {
            // Only users not marked as rejected are counted.
            return GetNamedUsers(storage.ConnectionInformation).Count(user => !user.IsRejected);
        }

        public static int GetNamedUsersCount(InsightServiceCache cache)
        {
            return GetNamedUsers(cache.ConnectionInformation).Count(user => !user.IsRejected);
        }

        /// <summary>
        /// The latest OpenView time of each project (null: never opened).
        /// </summary>
        public static Dictionary<Guid, DateTime?> GetProjectsAccessedTime(IDocumentStorage storage, List<Guid> projectIds)
        {
            // One temporary cache serves all lookups and is disposed after them; Distinct keeps
            // ToDictionary from failing on repeated ids.
            using (var cache = new InsightServiceCache(storage))
            {
                return projectIds.Distinct().ToDictionary(id => id, id => GetProjectAccessedTime(cache, id));
            }
        }

        public static DateTime? GetProjectAccessedTime(InsightServiceCache cache, Guid projectId)
        {
            // Ordering by Datetime descending with one record returns the most recent OpenView
            // event for this project.
            var query = new Select("INSIGHTLOG");
            query.TopRecordsCount = 1;
            query.Where.AddOperands(new SQLColumn(query.From, "Event"), SQLOperator.Equal,
                                       new SQLConstant(InsightLogRecord.EventType.OpenView),
                                       SQLOperator.And, new SQLColumn(query.From, "ProjectId"), SQLOperator.Equal, new SQLConstant(projectId));
            var dateTimeColumn = query.AddColumn("Datetime");
            query.OrderItems.Add(new OrderByItem(dateTimeColumn, EOrderByDirection.Descending));

            using (var reader = SQLQueryExecutor.ExecuteReader(cache.ConnectionInformation, query))
            {
                while (reader.Read())
                {
                    // The method returns on the first row; with no rows it falls through to null.
                    return reader.GetTypedDateTime(0);
                }
            }
            return null;
        }

        public static DateTime? GetLastChangedTime(ConnectionInformation metaConnection, IDbTransaction transaction = null)
        {
            // Takes the newest DATE in AUDITDATA and returns null when the table is empty; the
            // optional transaction is passed straight to the executor.
            var query = new Select("AUDITDATA");
            query.TopRecordsCount = 1;
            var dateColumn = query.AddColumn("DATE");
            query.OrderItems.Add(new OrderByItem(dateColumn, EOrderByDirection.Descending));

            using (var reader = SQLQueryExecutor.ExecuteReader(metaConnection, query, transaction))
            {
                while (reader.Read())
                {
                    return reader.GetTypedDateTime(0);
                }
            }
            return null;
        }
    }
}
