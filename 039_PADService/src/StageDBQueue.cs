/*
 * Stores serialized objects as chunked binary rows in the queue table of the Master database and
 * reads them back. Save and Buffer compress each object with BinaryFormatter inside a GZip stream,
 * then split the bytes into pieces of at most BinaryChunkSize that share one Id, HashKey, Type and
 * Time. Read streams the rows ordered by Time, Id and Piece and rebuilds one object each time the
 * Id or Time changes. Hash keys tie rows to machines: the hashKeyMap entry at index i names the
 * machine that owns key i, so a machine reads only its own keys. The Select objects are cached
 * statics whose Where clause each call rewrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DBCore;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;

namespace PADService
{
	public class StageDBQueue
	{
		public const int MaxHashKey = 100;
		/// <summary>
		/// Matches the width of the Data column created in CreateIfNotExists, so changing one means
		/// changing the other.
		/// </summary>
		const int BinaryChunkSize = 8000;
		const string _dbName = "Master";
		const string _tblQueue = "tblQueue";
		static Select _select = null;
		static Select _selectStats = null;
		/// <summary>
		/// Set by Read as it consumes rows; it trails by one row because it is assigned before the
		/// counter is incremented.
		/// </summary>
		public static int LastRowsRead = 0;
		
		public static int GetHash(Session s)
		{
			return h.GetHash(s.BatchReferenceId, MaxHashKey);
		}

		public static void Save(FastInsert buffer, IDbTransaction t)
		{
			if (buffer.RowsCount <= 0)
				return;
			sql.Insert(buffer, _dbName, t);
		}

		/// <summary>
		/// A session can have two queue ids: BatchGuid + "Final" when final is true, otherwise
		/// BatchGuid followed by the session Id.
		/// </summary>
		public static string GetQueueId(Session s, bool final)
		{
			return final ? s.BatchGuid + "Final" : s.BatchGuid + s.Id;
		}

		/// <summary>
		/// A batch is queued under the bare BatchGuid, taken from Last when set, otherwise from
		/// Final.
		/// </summary>
		public static string GetQueueId(Batch b)
		{
			return (b.Last ?? b.Final).Session.BatchGuid;
		}

		/// <summary>
		/// Add a Batch to the Insert Buffer
		/// </summary>
		public static void Buffer(Batch b, FastInsert buffer)
		{
			string id = GetQueueId(b);
			Buffer(id, DateTime.UtcNow, b, (b.Last ?? b.Final).Session.BatchReferenceId, typeof(Batch), buffer);
			Log.Trace("Save", id, b.Last?.SessionEndTime, b.Final?.SessionEndTime, string.Join("|", b.Sessions));
		}

		/// <summary>
		/// Saves a Session to the Queue
		/// Each session may have two queues: “Final” and one named for the Session.Id GUID
		/// </summary>
		public static void Save(Session s, bool final)
		{
			string id = GetQueueId(s, final);
			Exception excep = null;
			// Makes up to six attempts with a one-second pause after each failure, then rethrows
			// the last exception.
			for (int attempt = 0; attempt < 6; ++attempt) {
				try {
					// Each attempt opens its own connection and transaction, so an attempt that
					// fails is never committed.
					using (IDbConnection conn = sql.Connection(_dbName))
					using (IDbTransaction t = sql.Transaction(conn)) {
						Save(id, s.EndTime.Value, s, s.BatchReferenceId, typeof(Session), t);
						t.Commit();
						Log.Trace("Save", id, s.EndTime);
						// Done
						return;
					}
				}
				catch (Exception ex) {
					excep = ex;
					Log.Error(ex, "Error saving Session {0} {1}", id, s.EndTime);
				}
				System.Threading.Thread.Sleep(1000);
			}
			Log.Trace("Failed to save session {0} {1}", id, s.EndTime);
			if (excep != null)
				throw excep;
		}

		/// <summary>
		/// Clear a number of queue IDs, used when consolidating queued sessions into batches
		/// </summary>
		/// <param name="lov">List of queue ids whose rows shall be deleted</param>
		/// <param name="transaction">The transaction to include the DELETE sql in</param>
		public static void Clear(IEnumerable<string> lov, string v, IDbTransaction transaction)
		{
			// Removes every piece of every listed queue id, using a temporary table that holds the
			// ids.
			Delete del = new Delete(_tblQueue);
			SQLColumn columnID = new SQLColumn(del.From, "Id", DbType.String);
			sql.DeleteWithTempTable(del, _dbName, columnID, lov, transaction);
		}

		/// <summary>
		/// Creates a fast insert into the queue table
		/// </summary>
		public static FastInsert CreateQueueInsert()
		{
			// The column order must match the order in which Buffer fills each row: Id, HashKey,
			// Type, Time, Piece, Data.
			FastInsert buffer = new FastInsert(_tblQueue, false);

			buffer.AddColumn("Id", DbType.String, null);
			buffer.AddColumn("HashKey", DbType.Int32, null);
			buffer.AddColumn("Type", DbType.String, null);
			buffer.AddColumn("Time", DbType.DateTime, null);
			buffer.AddColumn("Piece", DbType.Int32, null);
			buffer.AddColumn("Data", DbType.Binary, null);

			return buffer;
		}

		#region " Serialization"
		/// <summary>
		/// Serializes an object into a queue by calling Buffer()
		/// </summary>
		static void Save(string id, DateTime time, object o, string batchRefId, Type t, IDbTransaction transaction)
		{
			FastInsert buffer = CreateQueueInsert();
			Buffer(id, time, o, batchRefId, t, buffer);
			sql.Insert(buffer, _dbName, transaction);
		}

		/// <summary>
		/// Serialize an object and save it into the insert buffer
		/// </summary>
		static void Buffer(string id, DateTime time, object o, string batchRefId, Type t, FastInsert buffer)
		{
			MemoryStream ms = new MemoryStream();
			GZipStream gzs = new GZipStream(ms, CompressionMode.Compress);
			BinaryFormatter f = new BinaryFormatter();
			f.Serialize(gzs, o);
			// Disposing the GZip stream flushes the remaining compressed bytes into ms, so this
			// must run before ToArray.
			gzs.Dispose();
			byte[] buff = ms.ToArray();
			int len = buff.Length;
			int hash = h.GetHash(batchRefId, MaxHashKey);
			// For example, 17000 bytes gives c = 2 and r = 1000, so c becomes 3 and the pieces are
			// 8000, 8000 and 1000 bytes long. 16000 bytes gives two full pieces.
			int c = len / BinaryChunkSize;
			int r = len % BinaryChunkSize;
			if (r > 0)
				++c;

			for (int i = 0; i < c; ++i) {
				object[] v = new object[buffer.Columns.Count];
				int col = 0;
				v[col++] = id;
				v[col++] = hash;
				// Read filters on typeof(T).Name, so only the short type name is stored.
				v[col++] = t.Name;
				v[col++] = time;
				v[col++] = i;
				byte[] chunk = new byte[i == c - 1 && r > 0 ? r : BinaryChunkSize];
				Array.Copy(buff, i * BinaryChunkSize, chunk, 0, chunk.Length);
				v[col++] = chunk;
				buffer.AddRow(v);
			}
		}

		#endregion

		public static void CreateIfNotExists()
		{
			if (sql.Exists(_tblQueue, _dbName))
				return;

			CreateTable table = new CreateTable(_tblQueue, false);
			table.AddColumn("Id", DbType.String, 99);
			table.AddColumn("Type", DbType.String, 99);
			table.AddColumn("Time", DbType.DateTime);
			table.AddColumn("HashKey", DbType.Int32);
			table.AddColumn("Piece", DbType.Int32);
			table.AddColumn("Data", DbType.Binary, BinaryChunkSize);

			sql.Create(table, _dbName, null);

			CreateIndex index = new CreateIndex(_tblQueue + "_IX_Id", _tblQueue, "Id");
			index.IsClustered = false;
			index.IsUnique = false;
			sql.Create(index, _dbName, null);

			// This unique clustered key stops duplicate pieces for the same Type, Time and Id. The
			// key also starts with Read's filter column and its ordering.
			index = new CreateIndex(_tblQueue + "_IX_Type_Time_Id_Piece", _tblQueue, "Type", "Time", "Id", "Piece");
			index.IsClustered = true;
			index.IsUnique = true;
			sql.Create(index, _dbName, null);
		}

		/// <summary>
		/// Counts queue rows, which are pieces rather than objects, and finds the oldest Time for
		/// this machine's hash keys and type T. Both outputs are zero or default when the machine
		/// owns no keys or the query returns no rows.
		/// </summary>
		public static void ReadStats<T>(string[] hashKeyMap, string machine, out int count, out DateTime oldest) where T : class
		{
			// select only required fields to optimize query performance
			if (_selectStats == null) {
				_selectStats = new Select(_tblQueue);
				_selectStats.AddColumn(new SQLMathExpression(new SQLFunction("COUNT", new SQLColumn(_selectStats.From, "Id"))));
				_selectStats.AddColumn(new SQLMathExpression(new SQLFunction("MIN", new SQLColumn(_selectStats.From, "Time"))));
			}

			// add this machine to the query if we own it
			if (!SetHashKeyListAndType<T>(_selectStats, hashKeyMap, machine)) {
				count = 0;
				oldest = default(DateTime);
				return;
			}

			// read
			DataTable t = sql.Table(_selectStats, _dbName);
			if (t.Rows.Count <= 0) {
				count = 0;
				oldest = default(DateTime);
				return;
			}

			count = h.i32(t.Rows[0], 0);
			oldest = h.d(t.Rows[0], 1) ?? default(DateTime);
		}

		public static bool SetHashKeyListAndType<T>(Select q, string[] hashKeyMap, string machine) where T : class
		{
			// add machine filter
			SQLList l = new SQLList();
			// For example, the map ["A","B","A"] with machine "A" gives HashKey IN (0, 2) AND Type
			// = the name of T.
			for (int i = 0; i < hashKeyMap.Length; ++i) {
				if (hashKeyMap[i] == machine)
					l.Add((ISQLExpression)new SQLConstant(DbType.Int32, i));
			}

			if (l.Count <= 0)
				return false;

			q.Where = new SQLMathExpression(new SQLColumn(q.From, "HashKey"), SQLOperator.In, l, SQLOperator.And, new SQLColumn(q.From, "Type"), SQLOperator.Equal, new SQLConstant(typeof(T).Name));
			return true;
		}

		public static IEnumerable<T> Read<T>(DateTime? until, int max, string id = null, string[] hashKeyMap = null) where T : class
		{
			// Read is an iterator, so this reset and the query run only once the caller starts
			// enumerating.
			LastRowsRead = 0;
			if (hashKeyMap == null)
				yield break;

			// select only required fields to optimize query performance
			if (_select == null) {
				_select = new Select(_tblQueue);
				_select.AddColumn("Id");
				_select.AddColumn("Time");
				_select.AddColumn("Data");
				_select.AddColumn("HashKey");
				_select.AddOrderByColumn("Time");
				_select.AddOrderByColumn("Id");
				_select.AddOrderByColumn("Piece");
			}

			// With an id, the filter is only Id = id: the hash key, type and until are not
			// applied.
			if (id == null) {
				_select.TopRecordsCount = -1; // no row cap; the loop stops after max objects
				if (!SetHashKeyListAndType<T>(_select, hashKeyMap, StageDB.MachineName))
					yield break;
				if (until != null)
					_select.Where.AddOperands(SQLOperator.And, new SQLColumn(_select.From, "Time"), SQLOperator.LessOrEqual, new SQLParameter(DbType.DateTime, until.Value));
			}
			else {
				_select.TopRecordsCount = -1;
				_select.Where = new SQLMathExpression(new SQLColumn(_select.From, "Id"), SQLOperator.Equal, new SQLConstant(id));
			}

			// SQLite cannot do dirty reads, so the dirty read transaction is only used on MSSQL
			ConnectionInformation di = sql.GetConnectionInformation(_dbName);
			bool isMSSQL = di.DatabaseType == EDatabaseType.MS_SQL_Server;

			// The connection and reader stay open between yields until the caller finishes or
			// disposes the enumeration.
			using (IDbConnection conn = sql.Connection(_dbName))
			using (IDbTransaction t = sql.Transaction(conn, isMSSQL ? IsolationLevel.ReadUncommitted : IsolationLevel.ReadCommitted))
			using (ReaderWrapper r = sql.Reader(_select, _dbName, t)) {
				string pid = null;
				// These placeholder values make the first real row count as a new group.
				DateTime ptm = new DateTime(1900, 1, 1);
				MemoryStream pms = null;
				int phk = -1;
				int count = 0;
				int rowsRead = 0;
				while (true) {
					bool eof = !r.Read();
					StageDBInstance.Update();
					string cid;
					DateTime ctm;
					int chk;
					byte[] cms;

					if (!eof) {
						LastRowsRead = rowsRead;
						cid = h.str(r, 0);
						ctm = h.d(r, 1).Value;
						cms = h.bin(r, 2);
						chk = h.i32(r, 3);
					}
					else {
						// At end of data, cid is chosen so it differs from pid. When pid is null
						// (no rows), cid is "" and nothing is deserialized. Otherwise cid is null,
						// so the last group is flushed.
						cid = pid == null ? "" : null;
						ctm = ptm;
						cms = null;
						chk = phk;
					}

					// A change of Id or Time marks the start of a new object. The ORDER BY
					// delivers its pieces in Piece order.
					if (cid != pid || ctm != ptm) {
						// we've moved onto the next one - deserialize the last one
						if (max > 0 && count >= max)
							yield break;

						if (pid != null) {
							object o = null;
							T t2 = default(T);
							try {
								pms.Position = 0;
								BinaryFormatter f = new BinaryFormatter();
								o = f.Deserialize(new GZipStream(pms, CompressionMode.Decompress));
								t2 = o as T;
							}
							catch (Exception ex) {
								// A decoding failure on the final group ends the read without
								// logging. Earlier failures are logged and that group is skipped.
								if (eof)
									break;
								else {
									Log.Error(ex, "Error deserializing {0} id={1} time={2} hashkey={3}!", typeof(T).Name, pid, ptm, phk);
								}
							}

							// t2 is null when decoding failed or the object is not a T. Such
							// groups are traced as skipped and are not counted toward max.
							if (t2 != null) {
								Log.Trace("Read", t2.GetType().Name, pid, phk);
								++count;
								yield return t2;
							}
							else {
								Log.Trace("ReadAndSkip", o != null ? o.GetType().AssemblyQualifiedName : "NULL", pid, phk);
							}
						}

						// reset
						pid = cid;
						ptm = ctm;
						pms = new MemoryStream();
						phk = chk;
					}

					// add to buffer
					if (cms != null && pms != null)
						pms.Write(cms, 0, cms.Length);

					if (eof)
						break;
					++rowsRead;
				}
			}
			yield break;
		}
	}
} // NS
