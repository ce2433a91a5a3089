/*
 * Keeps one row per machine in tblInstance of the Master database, holding its Url, Turf, Status,
 * Comment and a LastRun heartbeat. CreateIfNotExists builds the table with a unique index on
 * Machine and then inserts this machine's row, and GetAll reads every row ordered by Machine. The
 * Update overloads stamp LastRun for this machine or change Status in bulk. The parameterless and
 * bool overloads are throttled through the shared _updateInstanceTime.
 */
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
using System;
using System.Collections.Generic;
using System.Data;
using IxbeDor.Insight.DBCore.SQLLayer.Expressions;

namespace PADService
{
	public class StageDBInstance
	{
		/// <summary>
		/// One tblInstance row; Name carries the Machine column.
		/// </summary>
		public class Info
		{
			public string Name;
			public string Url;
			public string Turf;
			public string Comment;
			public DateTime? LastRun;
			public int Status;
		}

		const string _table = "tblInstance";

		/// <summary>
		/// Built on the first GetAll and reused; its column order fixes the row indexes 0 to 5 read
		/// in GetAll.
		/// </summary>
		static Select _select = null;

		public static IList<Info> GetAll()
		{
			if (_select == null)
			{
				_select = new Select(_table);
				_select.AddColumn("Machine");
				_select.AddColumn("Url");
				_select.AddColumn("Turf");
				_select.AddColumn("LastRun");
				_select.AddColumn("Status");				
				_select.AddColumn("Comment");				
				_select.AddOrderByColumn("Machine");
			}

			DataTable t = sql.Table(_select, "Master");
			List<Info> all = new List<Info>(t.Rows.Count);
			foreach (DataRow r in t.Rows)
				all.Add(new Info() { Name = Utils.str(r, 0), Url = Utils.str(r, 1), Turf = Utils.str(r, 2), LastRun = Utils.d(r, 3), Status = Utils.i32(r, 4), Comment = Utils.str(r, 5) });			
			return all;
		}
		public static void CreateIfNotExists()
		{
			// If creation fails, the error is logged and swallowed, and the machine record is
			// still attempted afterwards.
			if (!sql.Exists(_table, "Master"))
				try
				{
				CreateTable ct = new CreateTable(_table);
				ct.AddColumn("Machine", System.Data.DbType.String, 99);
				ct.AddColumn("Url", System.Data.DbType.String, 99, false, "");
				ct.AddColumn("Status", System.Data.DbType.Int32, false, 0);
				ct.AddColumn("LastRun", System.Data.DbType.DateTime, false);
				ct.AddColumn("Turf", System.Data.DbType.String, 99, true, null);
				ct.AddColumn("Comment", System.Data.DbType.String, 999, true, null);
				sql.Create(ct, "Master");
				// The unique clustered index on Machine allows only one row per machine name.
				CreateIndex ci = new CreateIndex("tblInstance_IX_Machine", _table, new string[] { "Machine" });
				ci.IsClustered = true;
				ci.IsUnique = true;
				sql.Create(ci, "Master");
			}
				catch (Exception e)
				{
					Log.Error(e, "Failed to create tblInstance");
				}
			CreateRecordIfNotExists();
		}

		/// <summary>
		/// Creates machine-specific record, if not exists.
		/// To be called from each listener at start-up.
		/// </summary>
		public static void CreateRecordIfNotExists()
		{
			// read machine record
			Select s = new Select(_table);
			s.AddColumn("Machine");
			s.Where = new SQLMathExpression(
				new SQLColumn(s.From, "Machine"), SQLOperator.Equal, new SQLConstant(System.Data.DbType.String, StageDB.MachineName));
			// A null result is taken to mean this machine has no row yet.
			if (sql.String(s, "Master") == null)
			{
				// create record
				FastInsert fi = new FastInsert(_table);
				fi.AddColumn("Machine", System.Data.DbType.String);
				fi.AddColumn("LastRun", System.Data.DbType.DateTime);
				fi.AddColumn("Url", System.Data.DbType.String);
				fi.AddColumn("Status", System.Data.DbType.Int32);
				fi.AddColumn("Turf", System.Data.DbType.String);
				fi.AddColumn("Comment", System.Data.DbType.String);
				// Values must follow the AddColumn order above: Machine, LastRun, Url, Status,
				// Turf, Comment.
				object[] r = new object[fi.Columns.Count];
				int c = 0;
				r[c++] = StageDB.MachineName;
				r[c++] = System.DateTime.UtcNow;
				r[c++] = Processor.Url;
				// Status 0 means Connected, per the Update documentation.
				r[c++] = 0;
				r[c++] = null;
				r[c++] = null;
				fi.Rows.Add(r);
				sql.Insert(fi, "Master");
			}
		}

		public static void Update()
		{
			Update(true);
		}

		/// <summary>
		/// Starts far in the past so the first throttled Update always writes.
		/// </summary>
		static DateTime _updateInstanceTime = new DateTime(1900, 1, 1);

		public static void Update(bool trace)
		{
			// don't update too often ([Write -> Trace] and [Trace -> Write] take about 1-1.5 seconds)
			if (_updateInstanceTime.AddSeconds(Processor.WriteDBInterval) > DateTime.UtcNow)
				return;			
			
			// A null name with the default whereStatus resolves to this machine, so LastRun is
			// stamped.
			Update(StageDB.MachineName, null, null, -1);
			if (!trace)
				return;
			
			// trace
			System.IO.StringReader r = new System.IO.StringReader(Environment.StackTrace);
			List<string> l = new List<string>();
			string s = null;
			do
			{
				s = r.ReadLine(); // don't trace the caller of caller (usually start of "if" code)
			}
			while (s != null && s.IndexOf(".StageDBInstance.Update()") < 0);
			s = r.ReadLine();
			while (s != null && s.IndexOf(".PADService.OnTimer") < 0)
			{
				if (s.IndexOf("at System.") < 0)
				{
					int i = s.IndexOf("PADService.");
					if (i >= 0)
						s = s.Substring(i + "PADService.".Length);
					i = s.IndexOf(") in ");
					if (i > 0)
					{
						int j = s.LastIndexOf("\\");
						if (j > i)
							s = s.Substring(0, i + 2) + s.Substring(j + 1).Replace("line ", "");
					}
					l.Add(s);
				}
				s = r.ReadLine();
			}
			Log.Trace(string.Format("Trace {0}", _updateInstanceTime), string.Join("\r\n", l));
		}

		/// <summary>
		/// Updates instance record.
		/// </summary>
		/// <param name="name">null for current</param>
		/// <param name="turf">Active turf name and version</param>
		/// <param name="comment">Additional info</param>
		/// <param name="setStatus">0 - Connected, 1 - Disconnected, 3 - Disabled, -1 - don't change</param>
		public static void Update(string name, string turf, string comment, int setStatus, int whereStatus = -1)
		{
			try
			{
				// set
				DateTime now = DateTime.UtcNow;
				// With whereStatus set and no name, the row filter is Status only, and LastRun is
				// not touched.
				if (name == null && whereStatus < 0)
					name = StageDB.MachineName;
				Update s = new Update(_table);
				if (name == StageDB.MachineName)
					s.AddColumn("LastRun", new SQLParameter(DbType.DateTime, now));
				if (turf != null)
					s.AddColumn("Turf", new SQLConstant(System.Data.DbType.String, turf));
				if (setStatus >= 0)
					s.AddColumn("Status", new SQLConstant(System.Data.DbType.Int32, setStatus));
				if (comment != null)
					s.AddColumn("Comment", new SQLConstant(System.Data.DbType.String, comment.Length > 999 ? comment.Substring(0, 999) : comment));

				// where
				if (whereStatus >= 0)
					s.Where = new SQLMathExpression(
						new SQLColumn(s.Table, "Status"), SQLOperator.Equal, new SQLConstant(System.Data.DbType.Int32, whereStatus));
				else if (name != null)
					s.Where = new SQLMathExpression(
						new SQLColumn(s.Table, "Machine"), SQLOperator.Equal, new SQLConstant(System.Data.DbType.String, name));

				// update
				sql.Update(s, "Master");
				// Set only after a successful update, so a failed write is retried on the next
				// call instead of waiting a full WriteDBInterval. With an interval of 5, a success
				// at 10:00:00 makes throttled calls return early until 10:00:05.
				_updateInstanceTime = now;
			}
			catch (Exception e)
			{
				Log.Error(e, "Error updating listener instance record");
			}
		}
	}
}
