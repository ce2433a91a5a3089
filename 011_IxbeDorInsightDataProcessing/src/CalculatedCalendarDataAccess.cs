/*
 * Stores and reads calculated calendars as one summary row per calendar in one table and its
 * per-day rows in another, both keyed by the calendar's Guid. CalculatedCalendar is the immutable
 * summary that loading returns and that saving takes along with the day rows. Saving replaces the
 * summary and the day rows inside one retried transaction, and deleting removes both the same way.
 * Each call opens its own context from the connection information and disposes it before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Immutable summary of a calculated calendar. LastModifiedTime is compared against the source
	/// calendar's change stamp to decide whether the stored result is still current.
	/// </summary>
	public sealed class CalculatedCalendar 
    {
		public CalculatedCalendar(ObjectId calendarId, DateTime lastModifiedTime, DateTime firstStart, DateTime lastStart, DateTime lastEnd, int totalDays, int totalMinutes)
		{
			CalendarId = calendarId;
			LastModifiedTime = lastModifiedTime;
			FirstStart = firstStart;
			LastStart = lastStart;
			LastEnd = lastEnd;
			TotalDays = totalDays;
			TotalMinutes = totalMinutes;
		}

        public ObjectId CalendarId { get; }
        public DateTime LastModifiedTime { get; }
        public DateTime FirstStart { get; }
        public DateTime LastStart { get; }
        public DateTime LastEnd { get; }
        public int TotalDays { get; }
        public int TotalMinutes { get; }
	}

	/// <summary>
	/// Static helpers with no shared state; each call builds fresh table descriptions and
	/// statements.
	/// </summary>
	internal static class CalculatedCalendarDataAccess
	{
		/// <summary>
		/// Returns null when no row exists or its LastModifiedTime is null. The log argument may
		/// be null.
		/// </summary>
		public static CalculatedCalendar LoadCalculatedCalendar(ConnectionInformation connectionInformation, ObjectId calendarId, LogWriter log = null)
		{
			if (connectionInformation == null)
			{
				throw new ArgumentNullException(nameof(connectionInformation));
			}

			log?.Print($"Load calculated custom calendar {calendarId} from {connectionInformation}.");

            var calendarTable = new CalcualtedCalendarTable();
            // The column order in the select fixes the reader ordinals used below, from 0 for
            // LastModifiedTime to 5 for TotalMinutes.
            var query = new SqlSelect(calendarTable.Table, TypedExpression.Expressions<SqlColumn>(
                calendarTable.LastModifiedTime, 
                calendarTable.FirstStartTime,
                calendarTable.LastStartTime,
                calendarTable.LastEndTime,
                calendarTable.TotalDays,
                calendarTable.TotalMinutes))
            {
                Where = SqlExtensions.Math(new ISqlOperand[] { calendarTable.Id.Expression, SqlExtensions.OpEqual, new SqlConstant(calendarId.Id) }),
            };

            // The context and reader are disposed before returning, whether or not a row was
            // found.
            using (var connection = QueryExecution.CreateContext(connectionInformation, log)) 
            using (var reader = QueryExecution.ExecuteReader(connection, query))
            {
                // Only the first matching row is read. A null LastModifiedTime counts as no stored
                // calendar, so the method falls through to return null.
                if (reader.Read() && reader.IsDBNull(0) == false)
                {
                    var lastModifiedTime = reader.GetDateTime(0);
                    var firstStartTime = reader.GetDateTime(1);
                    var lastStartTime = reader.GetDateTime(2);
                    var lastEndTime = reader.GetDateTime(3);
                    // The counts go through Convert.ToInt32 on the raw value, so the read accepts
                    // whichever integer type the provider returns for these columns.
                    var totalDays = Convert.ToInt32(reader.GetValue(4));
                    var totalMinutes = Convert.ToInt32(reader.GetValue(5));
                    return new CalculatedCalendar(calendarId, lastModifiedTime, firstStartTime, lastStartTime, lastEndTime, totalDays, totalMinutes);
                }
            }

            return null;
		}

		/// <summary>
		/// All three arguments are required; a null row collection is rejected, while an empty one
		/// saves just the summary.
		/// </summary>
		public static void SaveCalculatedCalendar(ConnectionInformation connectionInformation, CalculatedCalendar calculatedCalendar, IEnumerable<CalculatedCalendarRow> calculatedCalendarRows, LogWriter log = null)
		{
			if (connectionInformation == null)
			{
				throw new ArgumentNullException(nameof(connectionInformation));
			}

			if (calculatedCalendar == null)
			{
				throw new ArgumentNullException(nameof(calculatedCalendar));
			}

            if (calculatedCalendarRows == null)
			{
				throw new ArgumentNullException(nameof(calculatedCalendarRows));
			}

            // The Guid from the summary keys both tables, so every row passed in is stored under
            // this calendar.
            var calendarId = calculatedCalendar.CalendarId;
			log?.Print($"Save calculated custom calendar {calendarId} to {connectionInformation}.");

			var calendarTable = new CalcualtedCalendarTable();
			// Saving is a replace: the summary and day rows for this Guid are deleted and then
			// inserted, so repeated saves leave one summary row per calendar.
			var calendarDelete = new SqlDelete(calendarTable.Table, new ISqlOperand[] { calendarTable.Id.Expression, SqlExtensions.OpEqual, new SqlConstant(calendarId.Id) });
			var calendarInsert = new SqlInsert(calendarTable.Table, TypedExpression.Expressions<SqlColumn>(
                calendarTable.Id,
                calendarTable.LastModifiedTime,
                calendarTable.FirstStartTime,
                calendarTable.LastStartTime,
                calendarTable.LastEndTime,
                calendarTable.TotalDays,
                calendarTable.TotalMinutes))
            {
				Values =
				{
					new SqlConstant(calendarId.Id),
					new SqlConstant(calculatedCalendar.LastModifiedTime),
					new SqlConstant(calculatedCalendar.FirstStart),
					new SqlConstant(calculatedCalendar.LastStart),
					new SqlConstant(calculatedCalendar.LastEnd),
					new SqlConstant(calculatedCalendar.TotalDays),
                    new SqlConstant(calculatedCalendar.TotalMinutes),
                },
			};

            var calendarRowTable = new CalculatedCalendarRowTable();
            var calendarRowDelete = new SqlDelete(calendarRowTable.Table, new ISqlOperand[] { calendarRowTable.CalendarId.Expression, SqlExtensions.OpEqual, new SqlConstant(calendarId.Id) });
            // Day rows go through SqlFastInsert with one value array per day, while the summary
            // uses a single-row SqlInsert.
            var calendarRowInsert = new SqlFastInsert(calendarRowTable.Table, TypedExpression.Expressions<SqlColumn>(
                calendarRowTable.CalendarId,
                calendarRowTable.Day,
                calendarRowTable.IsBusiness,
                calendarRowTable.StartTime,
                calendarRowTable.EndTime,
                calendarRowTable.NextStartTime,
                calendarRowTable.WorkingDaysBefore,
                calendarRowTable.WorkingDaysAfter,
                calendarRowTable.WorkingMinutesBefore,
                calendarRowTable.WorkingMinutesAfter));
            // Select is lazy, so the AddRange below enumerates the rows once, before any database
            // work. Each array must follow the insert's column order, with the calendar Guid
            // first.
            var calendarRowValues = calculatedCalendarRows.Select(row => new object[] {
                    calendarId.Id,
                    row.Day,
                    row.IsBusiness,
                    row.StartTime,
                    row.EndTime,
                    row.NextStart,
                    row.BusinessDaysBefore,
                    row.BusinessDaysAfter,
                    row.BusinessMinutesBefore,
                    row.BusinessMinutesAfter,
                });
            ((List<object[]>)calendarRowInsert.Rows).AddRange(calendarRowValues);

            using (var context = QueryExecution.CreateContext(connectionInformation, log))
            {
                // All four statements share one transaction and are committed together. On every
                // attempt the deletes run before the inserts, so a rerun of the delegate starts
                // from no stored data for this calendar.
                QueryExecution.Retry(context, transaction => 
                {
                    // Saving is started only after lock (with synchronization root)
                    // It is OK to have deadlock or timeout here - the retry operation solves the problem.
                    QueryExecution.ExecuteNonQuery(transaction, calendarRowDelete);
                    QueryExecution.ExecuteNonQuery(transaction, calendarRowInsert);
                    QueryExecution.ExecuteNonQuery(transaction, calendarDelete);
                    QueryExecution.ExecuteNonQuery(transaction, calendarInsert);
                    QueryExecution.Commit(transaction);
                    return;
                }, true);
            }
		}

		public static void DeleteCalculatedCalendar(ConnectionInformation connectionInformation, ObjectId calendarId, LogWriter log = null)
        {
            if (connectionInformation == null)
            {
                throw new ArgumentNullException(nameof(connectionInformation));
            }

            log?.Print($"Delete calculated custom calendar {calendarId} from {connectionInformation}.");

            var calendarTable = new CalcualtedCalendarTable();
            // Removes the summary and all day rows of the calendar in one retried transaction. A
            // calendar with no stored data still commits, because both deletes simply match no
            // rows.
            var calendarDelete = new SqlDelete(calendarTable.Table, new ISqlOperand[] { calendarTable.Id.Expression, SqlExtensions.OpEqual, new SqlConstant(calendarId.Id) });

            var calendarRowTable = new CalculatedCalendarRowTable();
            var calendarRowDelete = new SqlDelete(calendarRowTable.Table, new ISqlOperand[] { calendarRowTable.CalendarId.Expression, SqlExtensions.OpEqual, new SqlConstant(calendarId.Id) });


            using (var context = QueryExecution.CreateContext(connectionInformation, log))
            {
                QueryExecution.Retry(context, transaction =>
                {
                    QueryExecution.ExecuteNonQuery(transaction, calendarDelete);
                    QueryExecution.ExecuteNonQuery(transaction, calendarRowDelete);
                    QueryExecution.Commit(transaction);
                    return;
                }, true);
            }
        }
	}
}
