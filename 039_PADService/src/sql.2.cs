/*
 * Resolves database connections by a configuration prefix, caches them with a time zone for each
 * connection, and runs query objects against one database or a numbered family of databases.
 * Connection settings and optional DST rules are read from application settings on first use and
 * kept in static dictionaries. Lookups of connection settings take a lock on that cache, and
 * prefix expansion takes a separate lock. Multi and MultiDbWithTempTable split large value lists
 * into batches, run each batch on every database in the family, and append the rows to one
 * DataTable. Run filters a Select or Delete query object by temporarily changing its Where clause,
 * and restores the clause afterwards so the caller can reuse the object.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Xml;
 using IxbeDor.Insight.Common.Entities;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
 using IxbeDor.Insight.DataBaseManager.SQLLayer;
 using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
 using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
 using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DBCore.SQLLayer.Expressions;
 using IxbeDor.Insight.Storage.ExternalData;
using Select = IxbeDor.Insight.DataBaseManager.SQLLayer.Query.Select;
using Insert = IxbeDor.Insight.DataBaseManager.SQLLayer.Query.Insert;
using CreateTable = IxbeDor.Insight.DataBaseManager.SQLLayer.Query.CreateTable;
using DropTable = IxbeDor.Insight.DataBaseManager.SQLLayer.Query.DropTable;
using Delete = IxbeDor.Insight.DataBaseManager.SQLLayer.Query.Delete;
using Update = IxbeDor.Insight.DataBaseManager.SQLLayer.Query.Update;

namespace PADService
{
	public static class sql
	{
		/// <summary>
		/// Cache of connection settings by prefix. Only successful lookups are stored, so a prefix
		/// with missing settings is read again from configuration on every call.
		/// </summary>
		private static Dictionary<string, ConnectionInformation> _connectionInformations = new Dictionary<string, ConnectionInformation>();
		/// <summary>
		/// Time zone of each cached connection, filled by GetConnectionInformationLocked and read
		/// by GetTimezone.
		/// </summary>
		private static Dictionary<string, TimeZoneInfo> _connectionTimeZones = new Dictionary<string, TimeZoneInfo>();
		/// <summary>
		/// Named DST rules from the DSTAdjustmentRules configuration section. The section is loaded
		/// once, the first time a connection names a rule while this dictionary is empty.
		/// </summary>
		private static Dictionary<string, TimeZoneInfo.AdjustmentRule> _connectionTimeZoneAdjustmentRules = new Dictionary<string, TimeZoneInfo.AdjustmentRule>();
		/// <summary>
		/// Expanded prefix families, computed once by GetMultiPrefixes and never refreshed.
		/// </summary>
		private static Dictionary<string, string[]> _multiConnections = new Dictionary<string, string[]>();
		private static readonly char[] ruleSeparators = new char[] { ',' };

		public const string KCConnection = "KC";
        public const string StageConnection = "Master";
        public const string InsightDataConnection = "InsightData";

		/// <summary>
		/// Runs one batch on one database. When column is given, the filter "column IN vv" is ANDed
		/// onto the query's own Where. For a Select, the rows are appended to table, or table is
		/// created from the first result. For a Delete, the rows are deleted inside transaction.
		/// The max check happens before each batch, so a total already at or over max skips the
		/// query, but one batch can push the total past max. Example: with max 500 and 480 rows
		/// collected, the next batch still runs in full.
		/// </summary>
		public static void Run(ref DataTable table, SQLBaseQuery q, string connectionPrefix, SQLColumn column, SQLList vv, IDbTransaction transaction, int max = -1)
		{
			// With no column, vv is ignored and only the query's existing Where applies.
			var r = (column == null) ? null : new SQLMathExpression(column, SQLOperator.In, vv);
			var w = GetWhere(q);
			// An existing Where with no items is treated as absent.
			if (w != null && w.Items.Count > 0)
			{
				if (r != null)
					r = new SQLMathExpression(w, SQLOperator.And, r);
				else
					r = w;
			}
			SetWhere(q, r);
			try
			{
				var sq = q as Select;
				if (sq != null)
				{
					if (max <= 0 || table == null || table.Rows.Count < max)
					{
						DataTable current = Table(sq, connectionPrefix);
						if (table == null)
						{
							table = current;
						}
						else
						{
							// Values are copied by column position. This relies on every database
							// returning the same column layout as the first result.
							foreach (DataRow row in current.Rows)
							{
								var newRow = table.NewRow();
								for (var i = 0; i < table.Columns.Count; i++)
								{
									newRow[i] = row[i];
								}
								table.Rows.Add(newRow);
							}
						}
					}
				}

				var dq = q as Delete;
				if (dq != null)
					Delete(dq, connectionPrefix, transaction);
			}
			finally
			{
				// Restores the caller's original Where even when the query throws, so the next
				// batch or prefix does not stack filters.
				SetWhere(q, w);
			}
		}

		/// <summary>
		/// Expands a prefix into itself plus numbered variants that have connection settings.
		/// Example: with KC0 and KC1 configured but not KC2, "KC" gives KC, KC0, KC1. Numbering
		/// must start at 0 and have no gaps, because the first missing number ends the scan. The
		/// base prefix is included without checking it. The result is cached for the life of the
		/// process.
		/// </summary>
		private static string[] GetMultiPrefixes(string connectionPrefix)
		{
			string[] prefixes = null;
			lock (_multiFlag)
			{
				if (_multiConnections.TryGetValue(connectionPrefix, out prefixes))
					return prefixes;

				var result = new List<string>();
				result.Add(connectionPrefix);

				for (int i = 0; i < int.MaxValue; i++)
				{
					var other = connectionPrefix + i;
					var connectionInformation = GetConnectionInformation(other);
					if (connectionInformation == null)
						break;
					result.Add(other);
				}

				prefixes = result.ToArray();
				_multiConnections.Add(connectionPrefix, prefixes);
				return prefixes;
			}
		}

		/// <summary>
		/// Runs query on every database in the prefix family. v and the lov values are sent as
		/// string constants in IN lists of at most MultiQueryStep entries. Example: v plus 2500 lov
		/// values run at 1000, again at 2000, then once more for the last 501.
		/// </summary>
		public static DataTable Multi(SQLBaseQuery query, string connectionPrefix, SQLColumn column, IEnumerable<string> lov, string v, IDbTransaction transaction, int max = -1)
		{
			string[] connectionPrefixes = GetMultiPrefixes(connectionPrefix);
			DataTable table = null;

			SQLList vv = new SQLList();
			if (v != null)
				vv.Add(new SQLConstant(DbType.String, v));
			// Adds a placeholder so that vv.Count > 0 and the final block runs the query once on
			// each database. This covers the case with no column, v or lov, which the
			// two-argument-plus-column Exists overload depends on.
			if (column == null && v == null)
				vv.Add(null);
			if (lov != null)
			{
				foreach (var x in lov)
				{
					vv.Add(new SQLConstant(DbType.String, x));
					if (vv.Count >= MultiQueryStep)
					{
						foreach (var p in connectionPrefixes)
						{
							Run(ref table, query, p, column, vv, transaction, max);
						}
						vv.Clear();
						// Called only after each full batch, not after the final partial one.
						StageDBInstance.Update();
					}
				}
			}
			if (vv.Count > 0)
			{
				foreach (var p in connectionPrefixes)
				{
					Run(ref table, query, p, column, vv, transaction, max);
				}
			}

			return table;
		}

		private const int MultiQueryStep = 1000;

		/// <summary>
		/// Filters query by an inner join to a local temporary table loaded with the lov values,
		/// instead of IN lists. query must be a Select, or the cast throws, and column must not be
		/// null. The temp column copies column's name, type and length. The join is added to the
		/// caller's query only for the duration of the call and is removed in finally. Values are
		/// sent in batches of Processor.MaxTempTableValues.
		/// </summary>
		public static DataTable MultiDbWithTempTable(SQLBaseQuery query, string connectionPrefix, 
			SQLColumn column, IEnumerable<string> lov)
		{
			string[] connectionPrefixes = GetMultiPrefixes(connectionPrefix);
			DataTable table = null;

			var tempListTable = new SQLTable("tempIdList");
			tempListTable.IsLocalTemporaryTable = true;
			var tempTableColumn = new SQLColumn(tempListTable, column.Name, column.Type, false) { Length = column.Length };
			var joinExpression = new SQLMathExpression(tempTableColumn, SQLOperator.Equal, column);
			var tempJoin = new IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements.Join(EJoinType.Inner, tempListTable, joinExpression);

			Select ssq = (Select)query;
			ssq.JoinedTables.Add(tempJoin);
			try
			{
				var fastInsert = new FastInsert(tempListTable.Name, true);
				fastInsert.AddColumn(tempTableColumn.Name, tempTableColumn.Type, tempTableColumn.Length);

				foreach (var code in lov)
				{
					fastInsert.AddRow(code);
					if (fastInsert.Rows.Count >= Processor.MaxTempTableValues)
					{
						ExecuteMultiWithTempTable(connectionPrefixes, tempListTable, tempTableColumn,
							fastInsert, ssq, ref table);
						fastInsert.Rows.Clear();
						StageDBInstance.Update();
					}
				}
				if (fastInsert.Rows.Count > 0)
				{
					ExecuteMultiWithTempTable(connectionPrefixes, tempListTable, tempTableColumn,
						fastInsert, ssq, ref table);
				}
			}
			finally
			{
				ssq.JoinedTables.Remove(tempJoin);
			}

			return table;
		}

		/// <summary>
		/// Loads the current batch into the temp table on each database, then reads the joined
		/// query. Each prefix gets its own connection and transaction, and both are disposed at the
		/// end of the loop body with no commit issued. A session-local temporary table does not
		/// outlive its connection, so the table is created again for each batch.
		/// </summary>
		private static void ExecuteMultiWithTempTable(string[] prefixes, SQLTable tempListTable, SQLColumn tempTableColumn, FastInsert insert,
			Select selectQuery, ref DataTable table)
		{
			foreach (var prefix in prefixes)
			{
				using (var conn = Connection(prefix))
				using (var transaction = Transaction(conn))
				{
					if (!Exists(tempListTable.Name, prefix))
					{
						try
						{
							var createQuery = new CreateTable(tempListTable);
							createQuery.AddColumn(tempTableColumn.Name, tempTableColumn.Type, tempTableColumn.Length);
							Create(createQuery, prefix, transaction);
						
							// A non-clustered index on the single temp column, named after the
							// table with the suffix _IX_ID.
							var q = new CreateIndex(createQuery.TableName + "_IX_ID", tempListTable, new[] { tempTableColumn.Name }) {IsClustered = false};
							Create(q, prefix, transaction);
						}
						catch (Exception ex)
						{
							// A failed create is only logged, and the insert and select below are
							// still attempted.
							Log.Error(ex, "Can't create temporary table for ExecuteMultiWithTempTable method");
						}
					}

					Insert(insert, prefix, transaction);
					// The read uses the same transaction, so it sees the rows inserted just
					// before. Table disposes the reader.
					DataTable current = Table(Reader(selectQuery, prefix, transaction), false);
					if (table == null)
					{
						table = current;
					}
					else
					{
						foreach (DataRow row in current.Rows)
						{
							var newRow = table.NewRow();
							for (var i = 0; i < table.Columns.Count; i++)
							{
								newRow[i] = row[i];
							}
							table.Rows.Add(newRow);
						}
					}
				}
			}
		}

		private static object _multiFlag = new object();

		/// <summary>
		/// Only Select and Delete carry a Where here. Other query types give null, and SetWhere
		/// leaves them unchanged.
		/// </summary>
		private static SQLMathExpression GetWhere(SQLBaseQuery q)
		{
			var s = q as Select;
			if (s != null)
				return s.Where;
			var d = q as Delete;
			if (d != null)
				return d.Where;
			return null;
		}

		private static void SetWhere(SQLBaseQuery q, SQLMathExpression e)
		{
			var s = q as Select;
			if (s != null)
				s.Where = e;
			var d = q as Delete;
			if (d != null)
				d.Where = e;
		}

		/// <summary>
		/// Uses the dictionary indexer, so it throws KeyNotFoundException until
		/// GetConnectionInformation has loaded the prefix and its time zone succeeded.
		/// </summary>
		public static TimeZoneInfo GetTimezone(string prefix)
		{
			return _connectionTimeZones[prefix];
		}

		/// <summary>
		/// Returns an open connection. The caller owns it and must close or dispose it.
		/// </summary>
		public static IDbConnection Connection(string prefix)
		{
			var connectionInformation = GetConnectionInformation(prefix);
			IDbConnection connection = ConnectionManager.GetDBConnection(connectionInformation);
            connection.Open();
			return connection;
		}

		public static IDbTransaction Transaction(IDbConnection c, IsolationLevel level)
		{
			return c.BeginTransaction(level);
		}

		public static IDbTransaction Transaction(IDbConnection c)
		{
			return c.BeginTransaction();
		}

		public static IDbTransaction Transaction(string prefix, IsolationLevel isolationLevel)
		{
			return Transaction(Connection(prefix), isolationLevel);
		}

		/// <summary>
		/// The connection is captured before commit, because the transaction's Connection property
		/// may not be available after commit or dispose.
		/// </summary>
		public static void CommitAndCloseConnection(IDbTransaction t)
		{
			var c = t.Connection;
			t.Commit();
			t.Dispose();
			c.Close();
			c.Dispose();
		}

		/// <summary>
		/// Any exception during rollback or disposal is logged and swallowed, so this can be called
		/// from error handling without throwing again.
		/// </summary>
		public static void RollbackAndCloseConnection(IDbTransaction t)
		{
			try
			{
				var c = t.Connection;
				t.Rollback();
				t.Dispose();
				if (c != null)
				{
					c.Close();
					c.Dispose();
				}
			}
			catch (Exception ex_)
			{
				Log.Error(ex_, "Error rolling back / disposing transaction");
			}
		}

		public static ConnectionInformation GetConnectionInformation(string prefix)
		{
			lock (_connectionInformations)
			{
				return GetConnectionInformationLocked(prefix);
			}
		}

		/// <summary>
		/// Must be called under the _connectionInformations lock. It reads the keys prefix +
		/// DBConnectionString, DBName and DBProviderName, decrypts each, and caches the result. If
		/// any key is blank it returns null and caches nothing. The time zone is loaded only when
		/// the connection is first created. If that step fails, the error is only logged, the
		/// connection information is still returned, and no time zone is stored for the prefix.
		/// </summary>
		private static ConnectionInformation GetConnectionInformationLocked(string prefix)
		{
			ConnectionInformation result;
			if (_connectionInformations.TryGetValue(prefix, out result))
			{
				return result;
			}

			string host, database, provider;
			try
			{
				host = ConfigurationManager.AppSettings[prefix + "DBConnectionString"];
				database = ConfigurationManager.AppSettings[prefix + "DBName"];
				provider = ConfigurationManager.AppSettings[prefix + "DBProviderName"];
				if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(database) || string.IsNullOrWhiteSpace(provider))
				{
					return null;
				}
				host = CryptoManager.Decrypt(host);
				database = CryptoManager.Decrypt(database);
				provider = CryptoManager.Decrypt(provider);

				result = new ConnectionInformation(database, provider, host);

				_connectionInformations.Add(prefix, result);
			}
			catch (Exception ex)
			{
				Log.Error(ex, null);
				return null;
			}

			try
			{
				string timeZone = ConfigurationManager.AppSettings[prefix + "DBTimeZone"];
				TimeZoneInfo timeZoneInfo;

				int minutes;
				// An integer DBTimeZone is an offset in minutes. Example: "-300" becomes a zone
				// named "UTC -300 minutes" at -5:00, and "330" becomes "UTC +330 minutes" at
				// +5:30.
				if (int.TryParse(timeZone, out minutes))
				{
					timeZone = string.Format("UTC {0}{1} minutes", minutes < 0 ? "" : "+", timeZone);
					timeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(timeZone, GetTimeSpanFromMinutes(minutes), timeZone, timeZone);
				}
				else
				{
					// Otherwise the value is a system time zone id, and an empty value means the
					// machine's local zone. minutes takes that zone's base offset so that a DST
					// variant can be built on it.
					timeZoneInfo = string.IsNullOrEmpty(timeZone) ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(timeZone);
					timeZone = timeZoneInfo.Id;
					minutes = (int)timeZoneInfo.BaseUtcOffset.TotalMinutes;
				}

				string rules = ConfigurationManager.AppSettings[prefix + "DBTimeZoneDSTAdjustmentRules"];
				if (!string.IsNullOrWhiteSpace(rules))
				{
					if (_connectionTimeZoneAdjustmentRules.Count == 0)
					{
						var sequence = (XmlElement) ConfigurationManager.GetSection("DSTAdjustmentRules");
						foreach (XmlNode node in sequence.ChildNodes)
							if (node.Name == "rule")
								ReadDSTAdjustmentRule(node);
					}

					// The rule list is comma separated and names are trimmed. Unknown names are
					// logged and skipped.
					var names = rules.Split(ruleSeparators, StringSplitOptions.RemoveEmptyEntries);
					var selected = new List<TimeZoneInfo.AdjustmentRule>(names.Length);
					for (int i = 0; i < names.Length; i++)
					{
						names[i] = names[i].Trim();
						TimeZoneInfo.AdjustmentRule rule;
						if (_connectionTimeZoneAdjustmentRules.TryGetValue(names[i], out rule))
						{
							selected.Add(rule);
						}
						else
						{
							Log.Error(null, "Missing adjustment rule \"{0}\" for time zone \"{1}\" for connection \"{2}\"",
										names[i], timeZone, prefix);
						}
					}
					// With at least one known rule, the zone is rebuilt on the same base offset
					// and uses only the selected rules, replacing any rules the system zone had.
					// If no names match, the zone keeps its existing rules.
					if (selected.Count > 0)
					{
						timeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(timeZone, GetTimeSpanFromMinutes(minutes),
							timeZone, timeZone, timeZone + " with DST", selected.ToArray());
					}

					foreach (var rule in timeZoneInfo.GetAdjustmentRules())
					{
						LogTransitionTime(rule.DaylightTransitionStart);
						LogTransitionTime(rule.DaylightTransitionEnd);
						LogAdjustmentRule(rule, prefix);
					}
				}

				Log.Trace("ConnectionTimeZone", prefix, timeZoneInfo.Id,
						timeZoneInfo.BaseUtcOffset.TotalMinutes);
				_connectionTimeZones.Add(prefix, timeZoneInfo);
			}
			catch (Exception ex)
			{
				Log.Error(ex, null);
			}

			return result;
		}

		/// <summary>
		/// Builds one named rule from a rule element. It reads the name attribute, the dateStart
		/// and dateEnd dates, daylightDelta in minutes, and the first two transitionTime children.
		/// A rule with an existing name replaces the earlier one. Any failure is logged and that
		/// rule is skipped. An unparsable date falls back to the min or max value, but a missing
		/// attribute throws in GetAttributeValue.
		/// </summary>
		private static void ReadDSTAdjustmentRule(XmlNode xml)
		{
			string name = null;
			try
			{
				name = GetAttributeValue(xml, "name");
				var dateStart = ParseDateTimeAttribute(xml, "dateStart", System.DateTime.MinValue).Date;
				var dateEnd = ParseDateTimeAttribute(xml, "dateEnd", System.DateTime.MaxValue).Date;
				var deltaDaylight = ParseTimeSpanAttribute(xml, "daylightDelta");

				var transitionForward = ParseTransitionTime(xml, 0);
				var transitionBackward = ParseTransitionTime(xml, 1);

				_connectionTimeZoneAdjustmentRules[name] = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(
					dateStart, dateEnd, deltaDaylight, transitionForward, transitionBackward);

				LogAdjustmentRule(_connectionTimeZoneAdjustmentRules[name], name);
			}
			catch (Exception ex)
			{
				Log.Error(ex, name != null ? "Can't parse adjustment rule \"{0}\" from an xml:\n{1}"
					: "Can't parse an adjustment rule from an xml:\n{1}", name, xml.InnerText);
			}
		}

		/// <summary>
		/// Selects the index-th transitionTime child by counting only elements with that name. If
		/// there is no such child, xml still points at the rule element and the attributes are read
		/// from it.
		/// </summary>
		private static TimeZoneInfo.TransitionTime ParseTransitionTime(XmlNode xml, int index)
		{
			int i = 0;
			for (int j = 0; j < xml.ChildNodes.Count; ++j)
				if (xml.ChildNodes[j].Name == "transitionTime")
				{
					if (i == index)
					{
						xml = xml.ChildNodes[j];
						break;
					}
					++i;
				}

			bool isFixedDate = ParseBooleanAttribute(xml, "isFixedDateRule");
			var timeOfDay = ParseDateTimeAttribute(xml, "timeOfDay");
			// The date part is reset to 1/1/0001, because the TransitionTime factory methods
			// accept only a time of day on that date. An unparsable value gives midnight.
			timeOfDay = new DateTime(1, 1, 1, timeOfDay.Hour, timeOfDay.Minute, timeOfDay.Second);
			int month = ParseIntegerAttribute(xml, "month");
			TimeZoneInfo.TransitionTime result;
			if (isFixedDate)
			{
				int day = ParseIntegerAttribute(xml, "day");
				result = TimeZoneInfo.TransitionTime.CreateFixedDateRule(timeOfDay, month, day);
			}
			else
			{
				int week = ParseIntegerAttribute(xml, "week");
				var dayOfWeek = ParseDayOfWeekAttribute(xml, "dayOfWeek");
				result = TimeZoneInfo.TransitionTime.CreateFloatingDateRule(timeOfDay, month, week, dayOfWeek);
			}

			LogTransitionTime(result);

			return result;
		}

		private static string GetAttributeValue(XmlNode xml, string attributeName)
		{
			try
			{
				return xml.Attributes[attributeName].Value;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Can't read value of attribute \"{0}\" from an xml:\n{1}\n", attributeName, xml.InnerText);
				throw;
			}
		}

		/// <summary>
		/// Logs the error and rethrows it, so the fallback returns after its calls are never
		/// reached. The exception reaches ReadDSTAdjustmentRule's catch.
		/// </summary>
		private static void LogAttributeParseError(Exception ex, string attributeName, XmlNode xml)
		{
			Log.Error(ex, "Can't parse value of attribute \"{0}\" from an xml:\n{1}", attributeName, xml.InnerText);
			throw ex;
		}

		private static void LogTransitionTime(TimeZoneInfo.TransitionTime tt)
		{
			if (tt.IsFixedDateRule)
				Log.Trace("FixedTransitionTime", tt.TimeOfDay, tt.Month, tt.Day);
			else
				Log.Trace("FloatingTransitionTime", tt.TimeOfDay, tt.Month, tt.Week, tt.DayOfWeek);
		}

		private static void LogAdjustmentRule(TimeZoneInfo.AdjustmentRule r, string name)
		{
			Log.Trace("AdjustmentRule", name, r.DateStart, r.DateEnd, r.DaylightDelta);
		}

		/// <summary>
		/// Integer division and remainder keep the same sign, so negative offsets work. Example:
		/// -330 gives -5 hours and -30 minutes, which is -5:30.
		/// </summary>
		private static TimeSpan GetTimeSpanFromMinutes(int minutes)
		{
			return new TimeSpan(minutes / 60, minutes % 60, 0);
		}

		private static bool ParseBooleanAttribute(XmlNode xml, string attributeName)
		{
			var value = GetAttributeValue(xml, attributeName);
			try
			{
				return bool.Parse(value);
			}
			catch (Exception ex)
			{
				LogAttributeParseError(ex, attributeName, xml);
				return false;
			}
		}

		private static int ParseIntegerAttribute(XmlNode xml, string attributeName)
		{
			var value = GetAttributeValue(xml, attributeName);
			try
			{
				return int.Parse(value);
			}
			catch (Exception ex)
			{
				LogAttributeParseError(ex, attributeName, xml);
				return 0;
			}
		}

		private static TimeSpan ParseTimeSpanAttribute(XmlNode xml, string attributeName)
		{
			var value = GetAttributeValue(xml, attributeName);
			try
			{
				int minutes = int.Parse(value);
				return GetTimeSpanFromMinutes(minutes);
			}
			catch (Exception ex)
			{
				LogAttributeParseError(ex, attributeName, xml);
				return TimeSpan.MinValue;
			}
		}

		private static DateTime ParseDateTimeAttribute(XmlNode xml, string attributeName, DateTime defaultValue = default(DateTime))
		{
			var value = GetAttributeValue(xml, attributeName);
			DateTime result;
			if (System.DateTime.TryParse(value, out result))
				return result;
			return defaultValue;
		}

		private static DayOfWeek ParseDayOfWeekAttribute(XmlNode xml, string attributeName)
		{
			var value = GetAttributeValue(xml, attributeName);
			try
			{
				// Matches day names case-insensitively, so "sunday" and "Sunday" both parse.
				return (DayOfWeek)Enum.Parse(typeof(DayOfWeek), value, true);
			}
			catch (Exception ex)
			{
				LogAttributeParseError(ex, attributeName, xml);
				return DayOfWeek.Sunday;
			}
		}

		public static List<DataSourceField> Schema(string table, string connectionPrefix)
		{
			var schemas = new DirectDataAccessService();
			return schemas.GetTableFields(GetConnectionInformation(connectionPrefix), table, Guid.Empty);
		}

		public static ReaderWrapper Reader(Select q, string connectionPrefix, IDbTransaction t)
		{
			return SQLQueryExecutor.ExecuteReader(GetConnectionInformation(connectionPrefix), q, t);
		}

		public static ReaderWrapper ReaderWithCloseConnection(Select q, string connectionPrefix)
		{
			return SQLQueryExecutor.ExecuteReaderWithCloseConnection(GetConnectionInformation(connectionPrefix), q);
		}

		public static DataTable Table(Select q, string connectionPrefix)
		{
			return Table(q, connectionPrefix, false);
		}

		public static DataTable Table(Select q, string connectionPrefix, bool schemaOnly)
		{
			return Table(ReaderWithCloseConnection(q, connectionPrefix), schemaOnly);
		}

		/// <summary>
		/// Loads every row from the reader. For schemaOnly, the rows are then cleared and only the
		/// columns are kept. The reader is disposed here, so callers must not use it afterwards.
		/// </summary>
		public static DataTable Table(ReaderWrapper r, bool schemaOnly)
		{
			DataTable table = new DataTable();
			table.Load(r);
			if (schemaOnly)
				table.Rows.Clear();
			r.Dispose();
			return table;
		}

		public static void Create(CreateTable q, string connectionPrefix, IDbTransaction transaction = null)
		{
			SQLQueryExecutor.ExecuteNonQuery(GetConnectionInformation(connectionPrefix), q, transaction);
		}

		public static void Create(CreateIndex q, string connectionPrefix, IDbTransaction transaction = null)
		{
			SQLQueryExecutor.ExecuteNonQuery(GetConnectionInformation(connectionPrefix), q, transaction);
		}

		public static void Drop(DropTable q, string connectionPrefix, IDbTransaction transaction = null)
		{
			SQLQueryExecutor.ExecuteNonQuery(GetConnectionInformation(connectionPrefix), q, transaction);
		}

		public static void Insert(FastInsert q, string connectionPrefix, IDbTransaction transaction)
		{
			SQLQueryExecutor.ExecuteNonQuery(GetConnectionInformation(connectionPrefix), q, transaction);
		}

		public static void Insert(Insert q, string connectionPrefix)
		{
			SQLQueryExecutor.ExecuteNonQuery(GetConnectionInformation(connectionPrefix), q);
		}

		public static int Update(Update q, string connectionPrefix)
		{
			return SQLQueryExecutor.ExecuteNonQuery(GetConnectionInformation(connectionPrefix), q);
		}

		public static void Delete(Delete q, string connectionPrefix, IDbTransaction transaction)
		{
			SQLQueryExecutor.ExecuteNonQuery(GetConnectionInformation(connectionPrefix), q, transaction);
		}

		public static bool Exists(string table, string connectionPrefix)
		{
			return ConnectionManager.IsTableExist(GetConnectionInformation(connectionPrefix), table);
		}

		/// <summary>
		/// Probes whether a column exists by selecting it with the condition 1 &lt; 1, which
		/// matches no rows. Only a query that fails to compile or execute signals a missing column.
		/// The probe runs through Multi on every database of the KCConnection family, and any
		/// exception counts as the column being absent.
		/// </summary>
		public static bool Exists(string table, string column, string connectionPrefix)
		{
			var q = new Select(table, column) { TopRecordsCount = 1 };
			var spa = new SQLConstant(DbType.Int32, 1);
			q.Where = new SQLMathExpression(spa, SQLOperator.Less, spa);
			try
			{
				Multi(q, sql.KCConnection, null, null, null, null);
				return true;
			}
			catch (Exception ex)
			{
				Log.Info(ex, "Old version of KC doesn't have the {0}.{1} column, remove it from query and retry.", table,
						 column);
				return false;
			}
		}

		public static void Execute(string q, string connectionPrefix)
		{
			SQLQueryExecutor.DirectExecuteNonQuery(GetConnectionInformation(connectionPrefix), q);
		}

		public static List<object[]> Query(string q, string connectionPrefix)
		{
			return SQLQueryExecutor.ExecuteQuery(GetConnectionInformation(connectionPrefix), q);
		}

		/// <summary>
		/// Returns the first column of the first row. Both no rows and DBNull give null.
		/// </summary>
		public static object Scalar(Select q, string connectionPrefix)
		{
			object result = null;
			IDataReader row = ReaderWithCloseConnection(q, connectionPrefix);
			if (row.Read())
				result = row.GetValue(0);
			row.Dispose();
			return result != DBNull.Value ? result : null;
		}

		/// <summary>
		/// Unboxing casts: if the column comes back as another type, such as long for an int, the
		/// cast throws InvalidCastException.
		/// </summary>
		public static int? Int(Select q, string connectionPrefix)
		{
			return (int?)Scalar(q, connectionPrefix);
		}

		public static DateTime? DateTime(Select q, string connectionPrefix)
		{
			return (DateTime?)Scalar(q, connectionPrefix);
		}

		public static string String(Select q, string connectionPrefix)
		{
			return (string)Scalar(q, connectionPrefix);
		}
	}
}
