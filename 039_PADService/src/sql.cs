/*
 * Runs query-builder objects (Select, Delete, FastInsert, DDL) against databases named by
 * configuration prefixes. The first lookup of a prefix reads its connection settings and time zone
 * from appSettings, decrypts the connection string, and caches both. Multi-database reads expand
 * one prefix into the numbered sibling prefixes "p", "p0", "p1" and so on, run the query on each,
 * and append all rows into one DataTable. Large value lists are sent in batches, either as IN
 * lists of up to MultiQueryStep values or as rows of a local temporary table, and
 * StageDBInstance.Update is called after each full batch. Scalar helpers at the end convert a
 * single result value.
 */
namespace PADService
{
	using IxbeDor.Insight.DatabaseManager;
	using IxbeDor.Insight.DataBaseManager;
	using IxbeDor.Insight.DataDefs.DocumentModels;
	using IxbeDor.Insight.DBCore;
	using IxbeDor.Insight.DBCore.SQLLayer;
	using IxbeDor.Insight.Storage.ExternalData;
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Data;
	using System.Linq;
	using System.Xml;
	/// <summary>
	/// All state is static and process-wide, so every caller shares the caches below.
	/// </summary>
	public static class sql
	{
		/// <summary>
		/// Filled by GetConnectionInformationLocked under a lock on this dictionary. Prefixes whose
		/// lookup fails are not stored, so each later call reads the configuration again.
		/// </summary>
		private static Dictionary<string,ConnectionInformation>
			_connectionInformations=
			new Dictionary<string,ConnectionInformation>();
		/// <summary>
		/// Written inside the same lock, but only after the connection entry has been added.
		/// GetTimezone indexes it directly.
		/// </summary>
		private static Dictionary<string,TimeZoneInfo>
			_connectionTimeZones=
			new Dictionary<string,TimeZoneInfo>();
		/// <summary>
		/// Named daylight-saving rules from the "DSTAdjustmentRules" config section, keyed by the
		/// rule's name attribute. A later rule with the same name replaces an earlier one.
		/// </summary>
		private static Dictionary<string,TimeZoneInfo.AdjustmentRule>
			_connectionTimeZoneAdjustmentRules=
			new Dictionary<string,TimeZoneInfo.AdjustmentRule>();
		/// <summary>
		/// Result cache for GetMultiPrefixes, guarded by _multiFlag.
		/// </summary>
		private static Dictionary<string,string[]>
			_multiConnections=
			new Dictionary<string,string[]>();
		private static readonly char[] ruleSeparators=new char[] {','};
		/// <summary>
		/// Largest number of values placed in one IN list before Multi runs a batch.
		/// </summary>
		private const int
			MultiQueryStep=1000;
		private static object
			_multiFlag=
			new object();
		/// <summary>
		/// Returns null for query types other than Select and Delete, and also when their Where is
		/// null.
		/// </summary>
		private static SQLMathExpression
			GetWhere(SQLBaseQuery q)
		=>
		(q as Select)?.Where
		??
		(q as Delete)?.Where;
		/// <summary>
		/// Other query types are left unchanged.
		/// </summary>
		private static void
			SetWhere(SQLBaseQuery q,SQLMathExpression
			e)
		{
			if(q is Select)
				(q as Select).Where=e;
			else if(q is Delete)
				(q as Delete).Where=e;
		}
		/// <summary>
		/// Executes one batch on one connection. The query's existing Where is temporarily ANDed
		/// with "column IN vv", and the original Where is restored in finally so the same query
		/// object can be reused for the next batch and connection. Select results are appended to
		/// table. Delete uses the given transaction; the Select path does not.
		/// </summary>
		public static void Run(
			ref DataTable table,
			SQLBaseQuery q,
			string connectionPrefix,
			SQLColumn column,
			SQLList vv,
			IDbTransaction
			transaction,
			int
			max=-1)
		{
			// When column is null the values in vv are ignored, and only the existing Where, if
			// any, filters the query.
			SQLMathExpression
				me=column==null
					?null
					:new SQLMathExpression(
						column,
						SQLOperator.In,
						vv);
			SQLMathExpression
				where=GetWhere(q);
			// A Where with no items counts as absent. Example: Where "a=1", column X and vv
			// ('p','q') give (a=1) AND X IN ('p','q').
			if(where!=null && where.Items.Count>0)
			{
				if(me!=null)
				{
					me=new SQLMathExpression(
						where,
						SQLOperator.And,
						me);
				}
				else
				{
					me=where;
				}
			}
			SetWhere(q,me);
			try
			{
				if(q is Select)
				{
					// The max check happens before the query runs. Example: max=100, table already
					// holds 90 rows, and this batch returns 50 rows, so table ends with 140 rows;
					// the next call skips the query.
					if(max<=0 || table==null || table.Rows.Count<max)
					{
						DataTable
							dt=Table(
								(Select)q,
								connectionPrefix);
						if(table==null)
						{
							table=dt;
						}
						else
						{
							// Rows are copied by column position up to table's column count. Every
							// batch must therefore return columns in the order of the first
							// result, and any extra columns are dropped.
							foreach(
								DataRow
								r in
								dt.Rows)
							{
								DataRow
									nr=
									table.NewRow();
								for(
									int
									i=0;i<
									table.Columns.Count;
									i++)
								{
									nr[i]=r[i];
								}
								table.Rows.Add(
									nr);
							}
						}
					}
				}
				else if(q is Delete)
				{
					Delete(
						(Delete)q,
						connectionPrefix,
						transaction);
				}
			}
			finally
			{
				// Runs even when the query throws, so the caller's Where is never left modified.
				SetWhere(q,where);
			}
		}
		/// <summary>
		/// Returns the prefix itself followed by prefix0, prefix1 and so on, stopping at the first
		/// number with no usable configuration. Example: "Main", "Main0" and "Main1" are configured
		/// but "Main2" is not, giving {"Main","Main0","Main1"}. If "Main0" is missing, the result
		/// is {"Main"} even when "Main1" exists. The list is cached for the life of the process.
		/// </summary>
		private static string[] GetMultiPrefixes(string connectionPrefix)
		{
			string[]
				prefixes;
			lock(_multiFlag)
			{
				if(_multiConnections.TryGetValue(connectionPrefix,out prefixes))
					return prefixes;
				List<string>
					prefixList=new List<string>();
				prefixList.Add(connectionPrefix);
				for(int i=0;i<int.MaxValue;i++)
				{
					string
						currentPrefix=
						connectionPrefix+i.ToString();
					if(GetConnectionInformation(currentPrefix)==null)
						break;
					prefixList.Add(currentPrefix);
				}
				prefixes=prefixList.ToArray();
				_multiConnections.Add(connectionPrefix,prefixes);
				return prefixes;
			}
		}
		/// <summary>
		/// Runs query on every sibling connection of connectionPrefix, filtered by column IN (v
		/// plus the values of lov), and merges the rows.
		/// </summary>
		public static DataTable Multi(
			SQLBaseQuery query,
			string connectionPrefix,
			SQLColumn column=null,
			IEnumerable<string>
			lov=null,
			string
			v=null,
			IDbTransaction
			transaction=null,
			int
			max=-1)
		{
			string[]
				prefixes=GetMultiPrefixes(connectionPrefix);
			DataTable
				table=null;
			SQLList
				tempList=new SQLList();
			if(v!=null)
				tempList.Add(new SQLConstant(DbType.String,v));
			// The null placeholder makes tempList non-empty, so the final block still runs the
			// query once per connection. Run ignores the list because column is null.
			if(column==null && v==null)
			{
				tempList.Add(null);
			}
			if(lov!=null)
			{
				foreach(string vv in lov)
				{
					tempList.Add(
						new SQLConstant(
							DbType.String,
							vv));
					// Every 1000 values, each connection receives the batch. v, when given, is
					// only in the first batch because Clear removes it.
					if(tempList.Count>=MultiQueryStep)
					{
						foreach(string connection in prefixes)
						{
							Run(ref table,
								query,
								connection,
								column,
								tempList,
								transaction,
								max);
						}
						tempList.Clear();
						// Called after each full batch only, not after the final partial one.
						StageDBInstance.Update();
					}
				}
			}
			// When column is given but v is null and lov is empty, nothing is run and Multi
			// returns null.
			if(tempList.Count > 0)
			{
				foreach(string connection in prefixes)
				{
					Run(ref table,query,
						connection,
						column,
						tempList,
						transaction,
						max);
				}
			}
			// Null when no query ran; otherwise the rows from all connections and batches.
			return table;
		}
		/// <summary>
		/// Deletes the rows whose column value appears in lov on a single connection. The ids are
		/// loaded into the local temporary table "tempDelIds" in chunks of
		/// Processor.MaxTempTableValues, and the delete is matched through an EXISTS subquery
		/// against that table. deleteQuery's Where is replaced and not restored. lov is enumerated
		/// more than once.
		/// </summary>
		public static void DeleteWithTempTable(
			Delete
			deleteQuery,
			string
			connectionPrefix,
			SQLColumn column,
			IEnumerable<string> lov,
			IDbTransaction
			transaction)
		{
			// With no values, deleteQuery is left unchanged and no table is touched.
			if(!(lov.Any()))
			{
				return;
			}
			SQLTable
				tempListTable=new SQLTable("tempDelIds")
				{
					IsLocalTemporaryTable=true
				};
			SQLColumn
				tempField=new SQLColumn(
					tempListTable,
					"Id",DbType.String)
				{
					Length=500,
				};
			// Correlated subquery SELECT Id FROM tempDelIds WHERE Id = column. Here column belongs
			// to the outer delete's table.
			Select
				existsSelect=new Select(
					tempListTable)
				{
					Where=new SQLMathExpression(
						tempField,
						SQLOperator.Equal,
						column)
				};
			existsSelect.AddColumn(tempField);
			// Overwrites any filter the caller set on deleteQuery.
			deleteQuery.Where=
				new SQLMathExpression(
					new SqlExists(
						existsSelect,
						false));
			var
				insert=
				new FastInsert(tempListTable.Name,true);
			insert.AddColumn(
				tempField.Name,
				tempField.Type,
				tempField.Length);
			// A missing table is created with a non-clustered index on Id, and creation errors are
			// only logged. An existing table is emptied first so ids left from earlier use do not
			// widen the delete.
			if(!Exists(tempListTable.Name,connectionPrefix))
			{
				try
				{
					CreateTable
						createTempTableQuery=new CreateTable(
							tempListTable, false);
					createTempTableQuery.AddColumn(
						tempField.Name,
						tempField.Type,
						tempField.Length,
						true,
						null);
					Create(createTempTableQuery,connectionPrefix,transaction);
					Create(new CreateIndex(
						createTempTableQuery.TableName+"_IX_ID",
						tempListTable,
						new string[] {tempField.Name})
					{
						IsClustered=false
					},connectionPrefix,transaction);
				}
				catch(Exception e)
				{
					Log.Error(e,"Can't create temporary table for ExecuteMultiWithTempTable method");
				}
			}
			else
			{
				Delete(
					new Delete(tempListTable),
					connectionPrefix,
					transaction);
			}
			foreach(var value in lov)
			{
				insert.AddRow(new object[] {value});
				// The temp table keeps ids from earlier chunks. Each later delete matches them
				// again, but their rows were already removed by the previous chunk.
				if(insert.Rows.Count>=
					Processor.MaxTempTableValues)
				{
					ExecuteDeleteWithTempTable(
						connectionPrefix,
						transaction,
						insert,
						deleteQuery);
					StageDBInstance.Update();
				}
			}
			if(insert.Rows.Count > 0)
			{
				ExecuteDeleteWithTempTable(
					connectionPrefix,
					transaction,
					insert,
					deleteQuery);
			}
			// The temp table is emptied on DB2 and dropped on every other database type.
			if(GetConnectionInformation(connectionPrefix).DatabaseType==EDatabaseType.DB2)
			{
				Delete(
					new Delete(tempListTable),
					connectionPrefix,
					transaction);
			}
			else
			{
				Drop(
					new DropTable(tempListTable),
					connectionPrefix,
					transaction);
			}
		}
		/// <summary>
		/// Order matters: the chunk is inserted, the delete runs against the temp table, and only
		/// then are the in-memory rows cleared so the next chunk starts empty.
		/// </summary>
		private static void
			ExecuteDeleteWithTempTable(
				string connectionPrefix,
				IDbTransaction transaction,
				FastInsert insert,
				Delete deleteQuery)
		{
			Insert(insert,
				connectionPrefix,
				transaction);
			Delete(
				deleteQuery,
				connectionPrefix,
				transaction);
			insert.Rows.Clear();
		}
		/// <summary>
		/// Filters query by lov through an inner join with the local temporary table "tempIdList",
		/// whose single column copies column's name, type and length. The join runs on every
		/// sibling connection and the rows are merged. query must be a Select or the cast throws.
		/// The join is removed in finally, so the query object is restored. Returns null when lov
		/// is empty.
		/// </summary>
		public static DataTable
		MultiDbWithTempTable(
			SQLBaseQuery query,
			string
			connectionPrefix,
			SQLColumn
			column,
			IEnumerable<string>
			lov)
		{
			string[]
				prefixes=GetMultiPrefixes(connectionPrefix);
			DataTable
				table=null;
			SQLTable
				tempListTable=new SQLTable("tempIdList")
				{
					IsLocalTemporaryTable=true
				};
			SQLColumn
				tempField=new SQLColumn(
					tempListTable,
					column.Name,
					column.Type)
				{
					Length=column.Length
				};
			var
				join=
				new Join(
					EJoinType.Inner,
					tempListTable,
					new SQLMathExpression(
						tempField,
						SQLOperator.Equal,
						column));
			var
				selectQuery=(Select)query;
			selectQuery.JoinedTables.Add(join);
			try
			{
				FastInsert
					insert=new FastInsert(tempListTable.Name,true);
				insert.AddColumn(
					tempField.Name,
					tempField.Type,
					tempField.Length);
				foreach(var value in lov)
				{
					insert.AddRow(new object[] {value});
					// Each full chunk is joined and read on every connection before its rows are
					// cleared.
					if(insert.Rows.Count>=
						Processor.MaxTempTableValues)
					{
						ExecuteMultiWithTempTable(
							prefixes,
							tempListTable,
							tempField,
							insert,
							selectQuery,
							ref table);
						insert.Rows.Clear();
						StageDBInstance.Update();
					}
				}
				if(insert.Rows.Count > 0)
				{
					ExecuteMultiWithTempTable(
						prefixes,
						tempListTable,
						tempField,
						insert,
						selectQuery,
						ref table);
				}
			}
			finally
			{
				selectQuery.JoinedTables.Remove(join);
			}
			return table;
		}
		/// <summary>
		/// For each connection, a new connection and transaction are opened per chunk. The temp
		/// table is created if missing, the chunk is inserted, and the joined Select is read, all
		/// under that transaction. No commit is issued; the transaction is only disposed.
		/// </summary>
		private static void
			ExecuteMultiWithTempTable(
				string[] prefixes,
				SQLTable
				tempListTable,
				SQLColumn
				tempField,
				FastInsert
				insert,
				Select
				selectQuery,
				ref
				DataTable table)
		{
			foreach(string connection in prefixes)
			{
				using(
					IDbConnection
					connectionDb=Connection(
						connection))
				{
					using(
						var
						transaction=Transaction(
							connectionDb))
					{
						// Creation failures are logged and the insert is still attempted.
						if(!Exists(
							tempListTable.Name,
							connection))
						{
							try
							{
								CreateTable
									createTempTableQuery=new CreateTable(
										tempListTable, false);
								createTempTableQuery.AddColumn(
									tempField.Name,
									tempField.Type,
									tempField.Length,
									true,
									null);
								Create(createTempTableQuery,connection,transaction);
								Create(new CreateIndex(
									createTempTableQuery.TableName+"_IX_ID",
									tempListTable,
									new string[] {tempField.Name})
								{
									IsClustered=false
								},connection,transaction);
							}
							catch(Exception e)
							{
								Log.Error(e,"Can't create temporary table for ExecuteMultiWithTempTable method");
							}
						}
						Insert(insert,connection,transaction);
						var
							t=Table(
								Reader(
									selectQuery,
									connection,
									transaction),
								false);
						// Appends by column position, as in Run.
						if(table==null)
						{
							table=t;
						}
						else
						{
							foreach(
								DataRow
								r in
								t.Rows)
							{
								DataRow
									nr=
									table.NewRow();
								for(
									int
									i=0;i<
									table.Columns.Count;
									i++)
								{
									nr[i]=r[i];
								}
								table.Rows.Add(
									nr);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Throws KeyNotFoundException unless GetConnectionInformation has loaded this prefix and
		/// its time zone setup succeeded.
		/// </summary>
		public static TimeZoneInfo
			GetTimezone(string prefix)=>
			_connectionTimeZones[prefix];
		/// <summary>
		/// Returns an already opened connection. The caller owns it and must dispose it.
		/// </summary>
		public static IDbConnection Connection(string prefix)
		{
			var
				c=ConnectionManager.GetDBConnection(
					GetConnectionInformation(
						prefix));
			c.Open();
			return c;
		}
		public static IDbTransaction
			Transaction(
				IDbConnection
				c,
				IsolationLevel
				level)=>
				c.BeginTransaction(
					level);
		public static IDbTransaction
			Transaction(IDbConnection c)=>
			c.BeginTransaction();
		/// <summary>
		/// The new connection is reachable only through the transaction's Connection. Release both
		/// with CommitAndCloseConnection or RollbackAndCloseConnection.
		/// </summary>
		public static IDbTransaction
			Transaction(
				string
				prefix,
				IsolationLevel
				isolationLevel)=>
			Transaction(
				Connection(prefix),
				isolationLevel);
		/// <summary>
		/// The connection is read before Commit and Dispose so it can still be closed after the
		/// transaction is gone.
		/// </summary>
		public static void
			CommitAndCloseConnection(
				IDbTransaction
				t)
		{
			var
				c=t.Connection;
			t.Commit();
			t.Dispose();
			c.Close();
			c.Dispose();
		}
		/// <summary>
		/// Any error is logged rather than rethrown, so this can run in an error path without
		/// replacing the original exception.
		/// </summary>
		public static void
			RollbackAndCloseConnection(
				IDbTransaction
				t)
		{
			try
			{
				var
					c=t.Connection;
				t.Rollback();
				t.Dispose();
				if(c != null)
				{
					c.Close();
					c.Dispose();
				}
			}
			catch(
				Exception
				e)
			{
				Log.Error(
					e,
					"Error rolling back / disposing transaction");
			}
		}
		/// <summary>
		/// Reads prefix+"DBConnectionString", prefix+"DBName" and prefix+"DBProviderName". Returns
		/// true only when all three are non-blank; the out values are set either way.
		/// </summary>
		private static bool
		ReadConnectionConfig(
			string
			prefix,
			out
				string
				c,
			out
				string
				n,
			out
				string
				p)
		{
			c=ConfigurationManager.AppSettings[
				prefix+
					"DBConnectionString"];
			n=ConfigurationManager.AppSettings[
				prefix+
					"DBName"];
			p=ConfigurationManager.AppSettings[
				prefix+
					"DBProviderName"];
			return(
				!
					string.IsNullOrWhiteSpace(c) &&
					!
					string.IsNullOrWhiteSpace(n) &&
					!
					string.IsNullOrWhiteSpace(
						p)
			);
		}
		/// <summary>
		/// The lock serializes the first-time load and also protects the time zone dictionaries
		/// written during it.
		/// </summary>
		public static ConnectionInformation
			GetConnectionInformation(
				string prefix)
		{
			lock(_connectionInformations)
			{
				return GetConnectionInformationLocked(prefix);
			}
		}
		private static ConnectionInformation
			GetConnectionInformationLocked(
				string prefix)
		{
			ConnectionInformation
				ci;
			// A cached prefix returns at once, without any time zone work.
			if(_connectionInformations.TryGetValue(
				prefix,
				out ci))
			{
				return ci;
			}
			// A prefix starting with "StatsKC" falls back to "KC" plus the same suffix, so
			// "StatsKC5" uses "KC5" keys when its own three keys are incomplete. Its DBTimeZone
			// setting is always read from the KC prefix, while DBTimeZoneDSTAdjustmentRules is
			// read from the original prefix.
			bool
				isStatsKC=prefix.StartsWith("StatsKC");
			string
				kcPrefix=isStatsKC
					?"KC"+prefix.Substring(
						"StatsKC".Length)
					:
					null;
			try
			{
				string
					c,n,p;
				if(
					!
					ReadConnectionConfig(
						prefix,
						out c,
						out n,
						out p))
				{
					if(!isStatsKC)
					{
						return null;
					}
					if(
						!
						ReadConnectionConfig(
							kcPrefix,
							out c,
							out n,
							out p))
					{
						return null;
					}
				}
				// The stored connection string is decrypted with the file named by the
				// "Insight.KeyFile" setting. A failure here is logged, returns null, and leaves
				// nothing cached.
				c=CryptoManager.Decrypt(
					c,
					ConfigurationManager.AppSettings[
						"Insight.KeyFile"]);
				ci=new ConnectionInformation(
					n,
					p,
					c);
				// Cached before the time zone is resolved. If the time zone step then throws, the
				// connection stays usable but GetTimezone fails for this prefix.
				_connectionInformations.Add(
					prefix,
					ci);
			}
			catch(
				Exception
				e)
			{
				Log.Error(
					e,null);
				return
					null;
			}
			try
			{
				// Accepts an offset in whole minutes, a system time zone ID, "(local)", or an
				// empty value, which also means the local zone.
				string
					timeZone=ConfigurationManager.AppSettings[
						(isStatsKC
							?kcPrefix
							:
							prefix)+
							"DBTimeZone"];

				int
					t;
				TimeZoneInfo
					tz;
				// Example: "-300" gives the ID "UTC -300 minutes" with offset -05:00, and "90"
				// gives "UTC +90 minutes" with +01:30.
				if(int.TryParse(
					timeZone,
					out t))
				{
					timeZone=string.Format(
						"UTC {0}{1} minutes",
						t<0
							?
							""
							:
							"+",
						timeZone);
					tz=TimeZoneInfo.CreateCustomTimeZone(
						timeZone,
						GetTimeSpanFromMinutes(t),
						timeZone,
						timeZone);
				}
				else
				{
					try
					{
						tz=
							string.IsNullOrEmpty(
								timeZone)
							||
							timeZone=="(local)"
								?
								TimeZoneInfo.Local
								:
								TimeZoneInfo.FindSystemTimeZoneById(
									timeZone);
						timeZone=tz.Id;
						t=(int)tz.BaseUtcOffset.TotalMinutes;
					}
					catch(Exception ex)
					{
						// An unknown ID falls back to the local zone. timeZone keeps the
						// configured text and t stays 0 from the failed TryParse, so a DST zone
						// built below would use offset 0.
						Log.Error(ex,null);
						tz=
						TimeZoneInfo.Local;
					}
				}
				var
					dstAdjustmentRules=
					ConfigurationManager.AppSettings[
						(prefix)+
							"DBTimeZoneDSTAdjustmentRules"];
				if(!string.IsNullOrWhiteSpace(dstAdjustmentRules))
				{
					// The section is read only while the rule dictionary is empty. This is
					// normally the first prefix that names rules, but it happens again if no rule
					// parsed.
					if(_connectionTimeZoneAdjustmentRules.Count==0)
					{
						foreach(
							XmlNode
							node in
							(
							ConfigurationManager.GetSection("DSTAdjustmentRules") as XmlElement).ChildNodes)
						{
							if(node.Name=="rule")
							{
								ReadDSTAdjustmentRule(node);
							}
						}
					}
					// Names are comma-separated and trimmed. Unknown names are logged and skipped.
					var
						ruleNames=
						dstAdjustmentRules.Split(
							ruleSeparators,
							StringSplitOptions.RemoveEmptyEntries);
					var
						rules=
						new List<
							TimeZoneInfo.AdjustmentRule>(
							ruleNames.Length);
					for(int i=0;i<
						ruleNames.Length;i++)
					{
						ruleNames[i]=
							ruleNames[i].Trim();
						TimeZoneInfo.AdjustmentRule
							rule;
						if(
							_connectionTimeZoneAdjustmentRules.TryGetValue(
								ruleNames[i],
								out
									rule))
						{
							rules.Add(rule);
						}
						else
						{
							Log.Error(
								null,
								"Missing adjustment rule \"{0}\" for time zone \"{1}\" for connection \"{2}\"",
								ruleNames[i],
								timeZone,
								prefix);
						}
					}
					// The base zone is replaced only when at least one named rule was found. The
					// replacement keeps the offset t and uses timeZone as its ID and standard
					// name.
					if(rules.Count>0)
					{
						tz=TimeZoneInfo.CreateCustomTimeZone(
							timeZone,
							GetTimeSpanFromMinutes(t),
							timeZone,
							timeZone,
							timeZone+" with DST",
							rules
								.
								ToArray());
					}
					// Trace-logs every rule of the final zone, including rules that came from a
					// system zone.
					foreach(
						var
						tzr in
						tz.GetAdjustmentRules())
					{
						LogTransitionTime(
							tzr.DaylightTransitionStart);
						LogTransitionTime(
							tzr.DaylightTransitionEnd);
						LogAdjustmentRule(
							tzr,
							prefix);
					}
				}
				_connectionTimeZones.Add(
					prefix,
					tz);
			}
			catch(Exception ex)
			{
				Log.Error(ex,null);
			}
			return ci;
		}
		/// <summary>
		/// Expects a rule element with name, dateStart, dateEnd and daylightDelta (in minutes),
		/// plus two transitionTime children: the first starts daylight time and the second ends it.
		/// An unparseable dateStart becomes 0001-01-01 and an unparseable dateEnd becomes
		/// DateTime.MaxValue, but a missing attribute throws. Any failure is logged and the rule is
		/// skipped.
		/// </summary>
		private static void
			ReadDSTAdjustmentRule(
				XmlNode
				xml)
		{
			string
				name=null;
			try
			{
				name=GetAttributeValue(
					xml,
					"name");
				DateTime
					dateStart=ParseDateTimeAttribute(
						xml,
						"dateStart")
							.Date,
					dateEnd=ParseDateTimeAttribute(
						xml,
						"dateEnd",
						System.DateTime.MaxValue)
							.Date;
				TimeSpan
					delta=ParseTimeSpanAttribute(
						xml,
						"daylightDelta");
				var
					transitionBegin=ParseTransitionTime(
						xml,
						0);
				var
					transitionEnd=ParseTransitionTime(
						xml,
						1);
				_connectionTimeZoneAdjustmentRules[name]=
					TimeZoneInfo.AdjustmentRule
						.CreateAdjustmentRule(
							dateStart,
							dateEnd,
							delta,
							transitionBegin,
							transitionEnd);
				LogAdjustmentRule(
					_connectionTimeZoneAdjustmentRules[name],
					name);
			}
			catch(Exception e)
			{
				Log.Error(
					e,
					name!=null
						?
						"Can't parse adjustment rule \"{0}\" from an xml:\n{1}"
						:
						"Can't parse an adjustment rule from an xml:\n{1}",
					name,
					xml.InnerText);
			}
		}
		/// <summary>
		/// Selects the index-th transitionTime child. If there are fewer children, xml stays the
		/// rule element and the attributes are read from it.
		/// </summary>
		private static TimeZoneInfo.
			TransitionTime ParseTransitionTime(
				XmlNode
				xml,int index)
		{
			int
				trIndex=0;
			for(int i=0;i<xml.ChildNodes.Count;i++)
			{
				if(
					xml.ChildNodes[i].Name=="transitionTime")
				{
					if(trIndex==index)
					{
						xml=xml.ChildNodes[i];
						break;
					}
					else
					{
						trIndex++;
					}
				}
			}
			bool
				isFixed=ParseBooleanAttribute(
					xml,
					"isFixedDateRule");
			DateTime
				timeOfDay=ParseDateTimeAttribute(
					xml,
					"timeOfDay");
			// TransitionTime requires the date part to be 0001-01-01, so only the hour, minute and
			// second are kept; milliseconds are dropped.
			timeOfDay=
				new DateTime(
					1,
					1,
					1,
					timeOfDay.Hour,
					timeOfDay.Minute,
					timeOfDay.Second);
			int
				month=ParseIntegerAttribute(
					xml,
					"month");
			TimeZoneInfo.TransitionTime
				t;
			// A fixed rule uses month and day. A floating rule uses month, week (1–5, where 5
			// means the last week) and a day name parsed case-insensitively.
			if(isFixed)
			{
				int
					day=ParseIntegerAttribute(
						xml,
						"day");
				t=TimeZoneInfo
					.TransitionTime
						.CreateFixedDateRule(
							timeOfDay,
							month,
							day);
			}
			else
			{
				int
					week=ParseIntegerAttribute(
						xml,
						"week");
				DayOfWeek
					dow=
					ParseDayOfWeekAttribute(
						xml,
						"dayOfWeek");
				t=
					TimeZoneInfo
						.TransitionTime
						.CreateFloatingDateRule(
							timeOfDay,
							month,
							week,
							dow);
			}
			LogTransitionTime(
				t);
			return
				t;
		}
		/// <summary>
		/// A missing attribute makes Attributes[attributeName] null. The resulting exception is
		/// logged with the element text and rethrown.
		/// </summary>
		private static string
			GetAttributeValue(
				XmlNode
				xml,
				string
				attributeName)
		{
			try
			{
				return
					xml.Attributes[attributeName].Value;
			}
			catch(Exception e)
			{
				Log.Error(
					e,
					"Can't read value of attribute \"{0}\" from an xml:\n{1}\n",
					attributeName,
					xml.InnerText);
				throw e;
			}
		}
		/// <summary>
		/// Always rethrows after logging, so one bad value aborts the whole rule being read.
		/// </summary>
		private static void
			LogAttributeParseError(
				Exception
				ex,
				string
				attributeName,
				XmlNode
				xml)
		{
			Log.Error(
				ex,
				"Can't parse value of attribute \"{0}\" from an xml:\n{1}",
				attributeName,
				xml.InnerText);
			throw ex;
		}
		private static void
			LogTransitionTime(
				TimeZoneInfo.TransitionTime
				tt)
		{
			if(tt.IsFixedDateRule)
			{
				Log.Trace(
					"FixedTransitionTime",
					tt.TimeOfDay,
					tt.Month,
					tt.Day);
			}
			else
			{
				Log.Trace(
					"FloatingTransitionTime",
					tt.TimeOfDay,
					tt.Month,
					tt.Week,
					tt.DayOfWeek);
			}
		}
		private static void
			LogAdjustmentRule(TimeZoneInfo.AdjustmentRule r,
				string name)
		{
			Log.Trace(
				"AdjustmentRule",
				name,
				r.DateStart,
				r.DateEnd,
				r.DaylightDelta);
		}
		/// <summary>
		/// Both parts keep the sign of minutes. Example: -90 gives -1 hour and -30 minutes
		/// (-01:30), and 330 gives 05:30.
		/// </summary>
		private static TimeSpan
			GetTimeSpanFromMinutes(
				int
				minutes)=>
			new TimeSpan(
				minutes/60,
				minutes%60,
				0);
		private static bool
			ParseBooleanAttribute(
				XmlNode
				xml,
				string
				attributeName)
		{
			string
				s=GetAttributeValue(
					xml,
					attributeName);
			try
			{
				return
					bool.Parse(s);
			}
			catch(Exception e)
			{
				LogAttributeParseError(
					e,
					attributeName,
					xml);
				return
					false;
			}
		}
		private static int
			ParseIntegerAttribute(
				XmlNode
				xml,
				string
				attributeName)
		{
			string
				s=GetAttributeValue(
					xml,
					attributeName);
			try
			{
				return
					int.Parse(s);
			}
			catch(Exception e)
			{
				LogAttributeParseError(
					e,
					attributeName,
					xml);
				return
					0;
			}
		}
		/// <summary>
		/// The attribute holds minutes, so "60" becomes one hour.
		/// </summary>
		private static TimeSpan
			ParseTimeSpanAttribute(
				XmlNode
				xml,
				string
				attributeName)
		{
			string
				s=GetAttributeValue(
					xml,
					attributeName);
			try
			{
				return GetTimeSpanFromMinutes(
					int.Parse(s));
			}
			catch(Exception e)
			{
				LogAttributeParseError(
					e,
					attributeName,
					xml);
				return TimeSpan.MinValue;
			}
		}
		/// <summary>
		/// Parsed with the current culture's rules. An unparseable value returns defaultValue, but
		/// a missing attribute still throws from GetAttributeValue.
		/// </summary>
		private static DateTime
				ParseDateTimeAttribute(XmlNode xml,
					string
					attributeName,
					DateTime defaultValue=default(DateTime))
		{
			DateTime
				t;
			return System.DateTime.TryParse(GetAttributeValue(xml,attributeName),out t)
				?
				t
				:
				defaultValue;
		}
		/// <summary>
		/// Enum.Parse ignores case and also accepts numbers, so "3" gives Wednesday.
		/// </summary>
		private static DayOfWeek
			ParseDayOfWeekAttribute(
				XmlNode
				xml,
				string
				attributeName)
		{
			string
				s=GetAttributeValue(
					xml,
					attributeName);
			try
			{
				return
					(
					DayOfWeek)Enum.Parse(
						typeof(DayOfWeek),
						s,
						true);
			}
			catch(Exception e)
			{
				LogAttributeParseError(
					e,
					attributeName,
					xml);
				return DayOfWeek.Sunday;
			}
		}
		public static List<DataSourceField> Schema(
			string
			table,string
			connectionPrefix)=>
			new DirectDataAccessService().
				GetTableFields(
					GetConnectionInformation(connectionPrefix),
					table,
					null);
		/// <summary>
		/// Runs inside the caller's transaction. The caller must dispose the returned wrapper.
		/// </summary>
		public static ReaderWrapper
			Reader(Select q,string
				connectionPrefix,
				IDbTransaction
				t)=>
			SQLQueryExecutor.ExecuteReader(
				GetConnectionInformation(connectionPrefix),
				q,
				t);
		public static ReaderWrapper
			ReaderWithCloseConnection(Select q,
				string
				connectionPrefix)=>
			SQLQueryExecutor.ExecuteReaderWithCloseConnection(
				GetConnectionInformation(connectionPrefix),
				q);
		public static DataTable Table(
			Select q,
			string
			connectionPrefix)=>
			Table(
				q,
				connectionPrefix,
				false);
		public static DataTable Table(
			Select q,
			string
			connectionPrefix,
			bool
			schemaOnly)=>
			Table(
				ReaderWithCloseConnection(
					q,
					connectionPrefix),
				schemaOnly);
		/// <summary>
		/// schemaOnly still executes the query and loads every row before clearing them, leaving
		/// only the columns. The reader is disposed here.
		/// </summary>
		public static DataTable Table(
			ReaderWrapper
			r,bool
			schemaOnly)
		{
			var
				dt=new DataTable();
			dt.Load(
				r);
			if(schemaOnly)
				dt.Rows.Clear();
			r.Dispose();
			return dt;
		}
		public static void Create(CreateTable q,string
			connectionPrefix,
			IDbTransaction transaction=null)
		{
			SQLQueryExecutor.ExecuteNonQuery(
				GetConnectionInformation(connectionPrefix),
				q,
				transaction);
		}
		public static void Alter(AlterTable q,
			string
			connectionPrefix,IDbTransaction
			transaction=
			null)
		{
			SQLQueryExecutor.ExecuteNonQuery(
				GetConnectionInformation(connectionPrefix),
				q,
				transaction);
		}
		public static void Create(CreateIndex q,
			string
			connectionPrefix,
			IDbTransaction
			transaction=null)
		{
			SQLQueryExecutor.ExecuteNonQuery(
				GetConnectionInformation(connectionPrefix),
				q,
				transaction);
		}
		public static void Drop(DropTable q,string
			connectionPrefix,
			IDbTransaction
			transaction=null)
		{
			SQLQueryExecutor.ExecuteNonQuery(
				GetConnectionInformation(connectionPrefix),
				q,
				transaction);
		}
		public static void Insert(
			FastInsert q,string
			connectionPrefix,
			IDbTransaction
			transaction=null)
		{
			SQLQueryExecutor.ExecuteNonQuery(
				GetConnectionInformation(connectionPrefix),
				q,
				transaction);
		}
		public static void Insert(
			Insert
			q,
			string
			connectionPrefix)
		{
			SQLQueryExecutor.ExecuteNonQuery(
				GetConnectionInformation(
					connectionPrefix),
				q);
		}
		public static int Update(Update q,
			string
			connectionPrefix)=>
			SQLQueryExecutor.ExecuteNonQuery(
				GetConnectionInformation(connectionPrefix),
				q);
		public static void Delete(Delete q,
			string
			connectionPrefix,
			IDbTransaction transaction)
		{
			SQLQueryExecutor.ExecuteNonQuery(
				GetConnectionInformation(connectionPrefix),
				q,
				transaction);
		}
		/// <summary>
		/// Asks ConnectionManager whether the named table exists on that prefix's database.
		/// </summary>
		public static bool Exists(
			string table,string
			connectionPrefix)=>
			ConnectionManager.IsTableExist(
				GetConnectionInformation(connectionPrefix),
				table);
		/// <summary>
		/// Selects column with TOP 1 and WHERE 1 &lt; 1, which never matches, so no row is read.
		/// The query succeeds only when the table and column resolve. Any exception, including a
		/// connection error, gives false.
		/// </summary>
		public static bool Exists(
			string table,
			string
			column,string connectionPrefix)
		{
			Select
				p=new Select(
					table,
					new string[] {column});
			p.TopRecordsCount=1;
			var
				c=new SQLConstant(
					DbType.Int32,
					1);
			p.Where=new SQLMathExpression(
				c,
				SQLOperator.Less,
				c);
			try
			{
				Scalar(p,connectionPrefix);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Adds the column only when Exists reports it missing. length is applied only when it is
		/// positive, so -1 keeps the column's default length.
		/// </summary>
		public static void
			AddColumnIfNotExists(
				string
				table,string
				column,string
				connectionPrefix,
				DbType
				type,
				int
				length=-1)
		{
			if(!Exists(
				table,
				column,
				connectionPrefix))
			{
				AlterTable
					version=new AlterTable(
						table, ESQLColumnOperation.Add);
				var c=version.AddColumn(
					column,
					type,
					true,
					"");
				if(length>0)
				{
					c.Length=length;
				}
				Alter(
					version,
					connectionPrefix);
				// Placeholder {1} receives the column and {0} the table.
				Log.Info(
					null,
					"Added column \"{1}\" to table \"{0}\" column",
					table,
					column);
			}
		}
		/// <summary>
		/// Executes raw SQL text with no transaction.
		/// </summary>
		public static void Execute(string q,
			string
			connectionPrefix)
		{
			SQLQueryExecutor.DirectExecuteNonQuery(
				GetConnectionInformation(
					connectionPrefix),
				q,
				null);
		}
		/// <summary>
		/// Returns the first column of the first row. No rows or DBNull both give null.
		/// </summary>
		public static object Scalar(Select q,
			string
			connectionPrefix)
		{
			object o=null;
			var r=ReaderWithCloseConnection(
				q,
				connectionPrefix);
			if(r.Read())
			{
				o=r.GetValue(0);
			}
			r.Dispose();

			return o!=DBNull.Value
				?o
				:
				null;
		}
		/// <summary>
		/// Other numeric types go through Convert.ToInt32, which rounds to even: 2.6 gives 3 and
		/// 2.5 gives 2. Values that fail to convert or overflow give null.
		/// </summary>
		public static int? Int(Select q,
			string
			connectionPrefix)
		{
			var
				o=Scalar(
					q,
					connectionPrefix);
			if(o==null)
			{
				return null;
			}
			if(o is int?)
			{
				return o as int?;
			}
			if(o is int)
			{
				return (int)o;
			}
			try
			{
				return Convert.ToInt32(o);
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Non-bool values are converted to int and compared with zero. For example, 1 or "1" gives
		/// true and -1 gives false, while "true" fails conversion and gives null.
		/// </summary>
		public static bool? Boolean(
			Select q,
			string
			connectionPrefix)
		{
			var
				o=Scalar(
					q,
					connectionPrefix);
			if(o==null)
			{
				return null;
			}
			if(o is bool?)
			{
				return o as bool?;
			}
			if(o is bool)
			{
				return (bool)o;
			}
			try
			{
				return Convert.ToInt32(o)>0;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Direct cast: null stays null, and any other type throws InvalidCastException.
		/// </summary>
		public static DateTime? DateTime(Select q,
			string
			connectionPrefix)=>
			(DateTime?)Scalar(q,connectionPrefix);
		public static string String(
			Select q,
			string
			connectionPrefix)=>
			(string)Scalar(
				q,
				connectionPrefix);
	}
}
