/*
 * Keeps one row per service machine in tblInstance of the Master database and a matching row in
 * ListenerInfo of the InsightData database. CreateIfNotExists builds or upgrades tblInstance, then
 * calls CreateInstanceRecordsIfDoNotExist, which inserts this machine's rows in both tables when
 * they are missing. That has to run before the Update overloads, which only change rows that
 * already exist. Update(bool) is a throttled heartbeat that stamps LastRun through the general
 * Update overload. That overload also changes turf, status and comment, either for one machine or
 * for every row in a given status.
 */
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore.SQLLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using SQLLayer = IxbeDor.Insight.DBCore.SQLLayer;

namespace PADService
{
	/// <summary>
	/// Static-only helper. Each method reads or writes the database directly, and only the GetAll
	/// query and the heartbeat timing are kept between calls.
	/// </summary>
	public class StageDBInstance
	{
		#region Class Info

		/// <summary>
		/// One tblInstance row as GetAll reads it. Status holds one of the constants below, and
		/// LastRun is null when the column is null.
		/// </summary>
		public class Info
		{
			public string Name;  // Machine
			public string Url;
			public string Turf;
			public string Comment;
			public string Version;

			public DateTime? LastRun;
			public int Status;
		}

		#endregion

		#region Status

		// Values of tblInstance.Status. Turf redistribution moves an instance from ONLINE to
		// TURF_ASSIGNED (new turf written, not yet read) and UPDATING (turf read, queue reloaded)
		// back to ONLINE; an instance idle for too long is put OFFLINE.
		public const int ONLINE = 0;
		public const int OFFLINE = 1;
		public const int TURF_ASSIGNED = 2;
		public const int UPDATING = 3;

		#endregion

		#region Data

		/// <summary>
		/// Built on the first GetAll call and reused after that.
		/// </summary>
		private static SQLLayer.Select _select = null;
		/// <summary>
		/// UTC time of the last successful tblInstance update by any Update overload. The early
		/// default lets the first heartbeat through at once.
		/// </summary>
		static DateTime _updateInstanceTime = new DateTime(1900, 1, 1);
		/// <summary>
		/// Set once Version and Url have been added to this machine's LastRun update, and stays
		/// true for the life of the process.
		/// </summary>
		static bool _listenerInfoUpdated = false;

		#endregion

		#region Methods

		public static IList<Info> GetAll()
		{
			if (_select == null)
			{
				_select = new SQLLayer.Select("tblInstance");
				_select.AddColumn("Machine");
				_select.AddColumn("Url");
				_select.AddColumn("Turf");
				_select.AddColumn("LastRun");
				_select.AddColumn("Status");
				_select.AddColumn("Comment");
				_select.AddOrderByColumn("Machine");
				_select.AddColumn("Version");
			}
			// One row per machine, ordered by Machine.
			DataTable tbl = sql.Table(_select, "Master");

			List<Info> instances = new List<Info>(tbl.Rows.Count);
			// Row indexes follow the AddColumn order, not the order-by call, so Version is index
			// 6.
			foreach (DataRow row in tbl.Rows)
				instances.Add(new Info
				{
					Name = h.str(row, 0),
					Url = h.str(row, 1),
					Turf = h.str(row, 2),
					LastRun = h.d(row, 3),
					Status = h.i32(row, 4),
					Comment = h.str(row, 5),
					Version = h.str(row, 6)
				});
			return instances;
		}

		public static void CreateIfNotExists()
		{
			// There are three cases. With no table, it is created. With a table that lacks
			// Version, it is upgraded. Otherwise the schema is left alone. In all three cases this
			// machine's rows are then made sure to exist.
			if (!sql.Exists("tblInstance", "Master"))
			{
				try
				{
					SQLLayer.CreateTable create = new SQLLayer.CreateTable("tblInstance", false);
					create.AddColumn("Machine", DbType.String, 999, false);
					create.AddColumn("Url", DbType.String, 999, false, "");        // present listener url
					create.AddColumn("Status", DbType.Int32, false, 0);    // missing/0/Proceed
					create.AddColumn("LastRun", DbType.DateTime, false);
					create.AddColumn("Turf", DbType.String, 999, true);
					create.AddColumn("Comment", DbType.String, 999, true);        // any reason/comment, if needed
					create.AddColumn("Version", DbType.String, 999, true);

					sql.Create(create, "Master");

					// The unique clustered index on Machine allows at most one row per machine,
					// which the Machine-keyed updates below rely on.
					sql.Create(new SQLLayer.CreateIndex("tblInstance_IX_Machine", "tblInstance", "Machine")
					{
						IsClustered = true,
						IsUnique = true
					}, "Master");
				}
				catch (Exception ex)
				{
					// A failed create is only logged, and the method goes on to
					// CreateInstanceRecordsIfDoNotExist.
					Log.Error(ex, "Failed to create tblInstance");
				}
			}
			// Check if table tblInstance contains new Version column. Add it if not found.
			else if (!sql.Exists("tblInstance", "Version", "Master"))
			{
				SQLLayer.AlterTable alter = new SQLLayer.AlterTable("tblInstance", SQLLayer.ESQLColumnOperation.Add);

				// Added as nullable. Only this machine's row is then given a version, by the
				// update below.
				alter.AddColumn("Version", DbType.String, true, "").Length = 999;

				sql.Alter(alter, "Master", null);

				// Fills Version for this machine only. Other machines' rows get theirs when their
				// own Update writes it.
				SQLLayer.Update update = new SQLLayer.Update("tblInstance");
				update.AddColumn("Version", new SQLLayer.SQLConstant(Processor.Version));
				update.Where = new SQLLayer.SQLMathExpression(
					new SQLLayer.SQLColumn(update.Table, "Machine"), SQLLayer.SQLOperator.Equal,
					new SQLLayer.SQLConstant(StageDB.MachineName));
				sql.Update(update, "Master");

				// change column lengths
				// Url
				SQLLayer.AlterTable alterUrlLength = new SQLLayer.AlterTable("tblInstance", SQLLayer.ESQLColumnOperation.Alter);
				// Url, Machine and Turf are widened to 999 characters, the same lengths a newly
				// created table gets.
				alterUrlLength.AddColumn("Url", DbType.String, true).Length = 999;
				sql.Alter(alterUrlLength, "Master", null);

				// Machine
				SQLLayer.AlterTable alterMachineLength = new SQLLayer.AlterTable("tblInstance", SQLLayer.ESQLColumnOperation.Alter);
				alterMachineLength.AddColumn("Machine", DbType.String, true).Length = 999;
				sql.Alter(alterMachineLength, "Master", null);

				// Turf
				SQLLayer.AlterTable alterTurfLength = new SQLLayer.AlterTable("tblInstance", SQLLayer.ESQLColumnOperation.Alter);
				alterTurfLength.AddColumn("Turf", DbType.String, true).Length = 999;
				sql.Alter(alterTurfLength, "Master", null);

				Log.Info(null, "Table \"{0}\" was altered: column \"{1}\" added, columns \"{2}\", \"{3}\", \"{4}\" extended",
					"tblInstance", "Version", "Url", "Machine", "Turf");
			}

			// If there are no listener instance rows insert instance listener rows
			CreateInstanceRecordsIfDoNotExist();
		}

		/// <summary>
		/// Create Instance Listener record in tblInstance if there is none and create or update it in ListenerInfo
		/// </summary>
		public static void CreateInstanceRecordsIfDoNotExist()
		{
			var select = new SQLLayer.Select("tblInstance");
			select.AddColumn("Machine");
			select.Where = new SQLLayer.SQLMathExpression(
					new SQLLayer.SQLColumn(select.From, "Machine"), SQLLayer.SQLOperator.Equal,
					new SQLLayer.SQLConstant(DbType.String, StageDB.MachineName));
			// Returns null when no row matches, and that null is the test for a missing record.
			string machine = sql.String(select, "Master");

			if(machine == null)
			{
				SQLLayer.FastInsert insert = new SQLLayer.FastInsert("tblInstance", false);
				insert.AddColumn("Machine", DbType.String);     // StageDB.MachineName
				insert.AddColumn("LastRun", DbType.DateTime);    // now
				insert.AddColumn("Url", DbType.String);      // Processor.Url;
				insert.AddColumn("Status", DbType.Int32); // Status 0;
				insert.AddColumn("Turf", DbType.String);    //Turf = null;
				insert.AddColumn("Comment", DbType.String); //Comment NULL;
				insert.AddColumn("Version", DbType.String); // Version
				// Values go in by position, so they must stay in the same order as the AddColumn
				// calls above. Status 0 is ONLINE and LastRun is the current UTC time.
				var row = new Object[insert.Columns.Count];
				var p = 0;
				row[p++] = StageDB.MachineName;
				row[p++] = System.DateTime.UtcNow;
				row[p++] = Processor.Url; //url;
				row[p++] = 0; //status;
				row[p++] = null;      // Turf
				row[p++] = null;    // Comment
				row[p++] = Processor.Version; // Version
				insert.Rows.Add(row);
				sql.Insert(insert, "Master");
			}
			
			// Create or update the ListenerInfo record with the current data.
			CreateOrUpdateListenerInfoRecord(
				StageDB.MachineName,        //machine
				null,							// lastRunUtc
				Processor.Url,                  //url
				0,                      //status missing/0/Proceed
				null,                   //turf = null,
				Processor.Version            //version
				); 
			
		}

		/// <summary>
		/// Get state of the ProxyMode flag for the given machine, false or true. 
		/// </summary>
		public static bool GetListenerInfoProxyModeFlag(string machine)
		{
			var select = new SQLLayer.Select("ListenerInfo");
			select.AddColumn("ProxyMode");

			select.Where = new SQLLayer.SQLMathExpression(
					new SQLLayer.SQLColumn(select.From, "Machine"), SQLLayer.SQLOperator.Equal,
					new SQLLayer.SQLConstant(DbType.String, machine));
			// A missing row and a null column both give no value, and both read as false.
			bool? value = sql.Boolean(select, "InsightData");
			if (!value.HasValue)
			{
				return false;
			}
			return value.Value;
		}
		/// <summary>
		/// Set state of the IsInProxyMode flag for the given machine, false or true. 
		/// </summary>
		public static void SetListenerInfoIsInProxyModeFlag(string machine ,bool proxyMode)
		{
			// Only changes an existing row. For a machine with no ListenerInfo row, nothing is
			// written.
			var update = new SQLLayer.Update("ListenerInfo");

			update.AddColumn("IsInProxyMode", new SQLLayer.SQLConstant(DbType.Boolean,proxyMode));

			update.Where = new SQLLayer.SQLMathExpression(
					new SQLLayer.SQLColumn(update.Table, "Machine"), SQLLayer.SQLOperator.Equal,
					new SQLLayer.SQLConstant(DbType.String, machine));

			sql.Update(update, "InsightData");
		}
		/// <summary>
		/// Update the listener instance status in the InsightData db ListenerInfo table.
		/// Create when the record does not exist yet
		/// </summary>
		public static void CreateOrUpdateListenerInfoRecord(
			string machine,
			DateTime? lastRunUtc,
			string url = null,
			int? status = null,
			string turf = null, 
			string version = null
			)
		{

			// Convert to Insight time for ListenerInfo
			object ltLastRun = lastRunUtc == null ? null : InsightDataDB.Writer.ToInsightTime(lastRunUtc.Value);

			// This existence check by Machine decides between the full insert and a partial
			// update.
			var select = new SQLLayer.Select("ListenerInfo");
			select.AddColumn("Machine");
			select.Where = new SQLLayer.SQLMathExpression(
					new SQLLayer.SQLColumn(select.From, "Machine"), SQLLayer.SQLOperator.Equal,
					new SQLLayer.SQLConstant(DbType.String, machine));
			string value = sql.String(select, "InsightData");
			
			if (value == null)
			{
				SQLLayer.FastInsert insert = new SQLLayer.FastInsert("ListenerInfo", false);
				insert.AddColumn("Machine", DbType.String); //machine;
				insert.AddColumn("LastRun", DbType.DateTime);   // ltLastRun;
				insert.AddColumn("Url", DbType.String);     //url;
				insert.AddColumn("Status", DbType.Int32);     // status;
				insert.AddColumn("Turf", DbType.String);     // turf;
				insert.AddColumn("Version", DbType.String);  // version;
				// Columns introduced in the upgrade 
				insert.AddColumn("ProxyMode", DbType.Boolean);     //ProxyMode Flag False;
				insert.AddColumn("IsInProxyMode", DbType.Boolean); //IsInProxyMode Flag False;
				insert.AddColumn("__IsValidValue", DbType.Boolean); // true
				insert.AddColumn("__BatchId", DbType.Guid);
				var row = new Object[insert.Columns.Count];
				var p = 0;
				row[p++] = machine;
				row[p++] = ltLastRun;
				row[p++] = url;
				row[p++] = status;
				row[p++] = turf;
				row[p++] = version;
				// upgraded columns
				row[p++] = false;
				row[p++] = false;
				// Both proxy flags start false and __IsValidValue is set. Null arguments such as
				// lastRunUtc or turf are inserted as nulls.
				row[p++] = 1;
				row[p++] = InsightDataDB.InsightBatchId;
				insert.Rows.Add(row);
				sql.Insert(insert, "InsightData");

				return;
			}
			
			// Only arguments that are not null are written, so a caller passes null to leave a
			// column as it is. For example, CreateInstanceRecordsIfDoNotExist passes a null
			// lastRunUtc and turf, so an existing row keeps its LastRun and Turf while Status is
			// reset to 0.
			var update = new SQLLayer.Update("ListenerInfo");

			if (ltLastRun != null)
				update.AddColumn("LastRun", new SQLLayer.SQLParameter(DbType.DateTime, ltLastRun));

			if (turf != null)
				update.AddColumn("Turf", new SQLLayer.SQLConstant(DbType.String, turf));

			if (status != null)
				update.AddColumn("Status", new SQLLayer.SQLConstant(DbType.Int32, status));

			if (version != null)
				update.AddColumn("Version", new SQLLayer.SQLConstant(DbType.String, version ?? ""));

			if (url != null)
				update.AddColumn("Url", new SQLLayer.SQLConstant(DbType.String, url));

			update.Where = new SQLLayer.SQLMathExpression(
					   new SQLLayer.SQLColumn(update.Table, "Machine"), SQLLayer.SQLOperator.Equal,
					   new SQLLayer.SQLConstant(DbType.String, machine));

			sql.Update(update, "InsightData");

		}


		/// <summary>
		/// Heartbeat with stack tracing turned on.
		/// </summary>
		public static void Update()
		{
			Update(true);
		}

		public static void Update(bool trace)
		{
			// Throttle example: with a WriteDBInterval of 30 and a last update at 12:00:00, every
			// call before 12:00:30 returns at once. A failed update does not move the time
			// forward, so the next call tries again.
			if (_updateInstanceTime.AddSeconds(Processor.WriteDBInterval) > System.DateTime.UtcNow)
				return;

			// A status of -1 leaves Status unchanged, so only LastRun is written, plus Version
			// and Url the first time.
			Update(StageDB.MachineName, null, null, -1);

			if (!trace)
				return;

			// The trace lists the service frames between the parameterless Update and the timer
			// handler, which shows which path triggered the heartbeat.
			StringReader sr = new StringReader(System.Environment.StackTrace);

			List<string> lines = new List<string>();

			String s = null;
			// Skips frames up to the parameterless overload's frame. A direct Update(true) call
			// has no such frame, so the list stays empty.
			do
			{
				s = sr.ReadLine();
			}
			while ((s != null) && (s.IndexOf(".StageDBInstance.Update()") < 0));

			s = sr.ReadLine();
			while ((s != null) && (s.IndexOf(".PADService.OnTimer") < 0))
			{
				// Framework frames are dropped.
				if (s.IndexOf("at System.") < 0)
				{
					int i = s.IndexOf("PADService.");
					if (i >= 0)
						s = s.Substring(i + "PADService.".Length);
					i = s.IndexOf(") in ");
					if (i > 0)
					{
						var j = s.LastIndexOf("\\");
						if (j > i)
							s = s.Substring(0, i + 2) + s.Substring(j + 1).Replace("line ", "");
					}
					lines.Add(s);
				}

				s = sr.ReadLine();
			}

			// The title carries the time of the update just made.
			Log.Trace($"Trace {_updateInstanceTime}", string.Join("\r\n", lines));
		}

		/// <summary>
		/// General writer for tblInstance. Arguments left at null or -1 are not written, and
		/// whereStatus selects rows by Status instead of by name.
		/// </summary>
		public static void Update(string name, //server name
								  string turf = null, // server turf
			                      string comment = null, // comment
								  int status = -1, // status to set
								  int whereStatus = -1) // status lock
		{
			try
			{
				System.DateTime now = System.DateTime.UtcNow;

				SQLLayer.Update update = new SQLLayer.Update("tblInstance");

				// LastRun is stamped only for this machine's own heartbeat, not when another
				// machine's row or a status group is changed.
				if (name == StageDB.MachineName && whereStatus < 0)
				{
					update.AddColumn("LastRun", new SQLLayer.SQLParameter(DbType.DateTime, now));

					// Set Version and Url once
					if (!_listenerInfoUpdated)
					{
						update.AddColumn("Version", new SQLLayer.SQLConstant(DbType.String, Processor.Version));
						update.AddColumn("Url", new SQLLayer.SQLConstant(DbType.String, Processor.Url));

						// Set while the update is built, so Version and Url are sent at most once
						// per process.
						_listenerInfoUpdated = true;
					}

				}

				if (turf != null)
					update.AddColumn("Turf", new SQLLayer.SQLConstant(DbType.String, turf));

				// we can set status to 0 (Proceed), so
				if (status >= 0)
					update.AddColumn("Status", new SQLLayer.SQLConstant(DbType.Int32, status));

				if (comment != null)
					update.AddColumn("Comment", new SQLLayer.SQLConstant(DbType.String, comment.Length > 999 ? comment.Substring(0, 999) : comment));

				// When whereStatus is set, the name is ignored and every row in that status
				// changes. For example, status 2 with whereStatus 0 moves all ONLINE rows to
				// TURF_ASSIGNED. With neither a name nor a whereStatus, no Where is set.
				if (whereStatus >= 0)
					update.Where = new SQLLayer.SQLMathExpression(
							   new SQLLayer.SQLColumn(update.Table, "Status"), SQLLayer.SQLOperator.Equal,
							   new SQLLayer.SQLConstant(DbType.Int32, whereStatus));
				else if (name != null)
					update.Where = new SQLLayer.SQLMathExpression(
							   new SQLLayer.SQLColumn(update.Table, "Machine"), SQLLayer.SQLOperator.Equal,
							   new SQLLayer.SQLConstant(DbType.String, name));

				sql.Update(update, "Master");

				// Any successful write, for whichever machine, restarts the heartbeat interval.
				_updateInstanceTime = now;
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, so callers get no sign that the update failed.
				Log.Error(ex, "Error updating listener instance record");
			}
		}

		#endregion
	}
}
