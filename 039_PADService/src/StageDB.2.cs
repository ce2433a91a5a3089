/*
 * Keeps a cross-instance lock and a chunked work queue in the "Master" database. StageDBLock
 * treats the single row of tblLock as a mutex: Acquire claims it with a conditional update, and
 * Release clears it. StageDBQueue gzips and binary-serializes Session or Batch objects and splits
 * the bytes into 8000-byte rows of tblQueue keyed by Id, Time and Piece. Read reassembles
 * consecutive rows with the same Id and Time back into objects. Each row has a hash key from the
 * batch reference id, and a machine only sees keys that hashKeyMap assigns to it.
 */
using System;
using System.Threading;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Linq;


using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Functions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;

namespace PADService
{
    /// <summary>
    /// Whichever instance's StageDB.MachineName is stored in the lock row holds the lock; an empty
    /// Machine means the lock is free.
    /// </summary>
    public class StageDBLock
    {
        const string _table = "tblLock";

        /// <summary>
        /// Built lazily on first use and then reused by Acquire and Release, since the query never
        /// changes.
        /// </summary>
        static Select _select = null;
        static Select GetLockSelect()
        {
            if (_select == null)
            {
                _select = new Select(_table);
                _select.AddColumn("Machine");
                _select.AddColumn("Time");
            }
            return _select;
        }

        /// <summary>
        /// After creating the table it inserts exactly one row with an empty Machine, so the lock
        /// starts free; Acquire and Release refuse to act unless there is exactly one row.
        /// </summary>
        public static void CreateIfNotExists()
        {
            if (sql.Exists(_table, "Master"))
                return;

            CreateTable createTable = new CreateTable(_table);
            createTable.AddColumn("Machine", DbType.String, 99, true);
            createTable.AddColumn("Time", DbType.DateTime, false);

            sql.Create(createTable, "Master");

            var i = new Insert(_table, "Machine", "Time");
            ISQLExpression[] row = new ISQLExpression[i.Columns.Count];
            row[0] = new SQLParameter(DbType.String, "");
            row[1] = new SQLParameter(DbType.DateTime, DateTime.UtcNow);
            i.AddRow(row);
            sql.Insert(i, "Master");
        }

        /// <summary>
        /// until is the staleness cutoff: a lock whose Time is earlier than until counts as
        /// abandoned and may be taken over. Returns true when this machine holds the lock
        /// afterwards.
        /// </summary>
        public static bool Acquire(DateTime until = default(DateTime))
        {
            var t = sql.Table(GetLockSelect(), "Master");

            if (t.Rows.Count != 1)
            {
                Log.Error(null, "Missing tblLock record or more than one record?!");
                return false;
            }

            var r = t.Rows[0];
            string machine = h.str(r, 0);
            DateTime? time = h.d(r, 1);

            // With the default cutoff the lock expires after twice StageDB.MaxWait seconds; if
            // MaxWait were 30, a lock stamped more than 60 seconds ago would be taken over.
            if (until == default(DateTime))
                until = DateTime.UtcNow
                    .AddSeconds(-StageDB.MaxWait * 2); //Locks are good for 2x wait period

            // Free or stale locks go to the update path. If the stale holder is already this
            // machine, the loop below does not run and true is returned without rewriting the row.
            if (string.IsNullOrEmpty(machine) || time.Value < until)
            {
                //Acquire lock by updating it, only while it is still free, stale or ours

                var u = new Update(_table);
                u.AddColumn("Machine", DbType.String, StageDB.MachineName);
                u.AddColumn("Time", DbType.DateTime, DateTime.UtcNow);
                // The database re-checks the free, stale or ours condition itself, so if another
                // instance claims the row between the read above and this update, the update
                // matches nothing.
                u.Where = new SQLMathExpression(
                    new SQLColumn(u.Table, "Machine"), SQLOperator.IsNull, SQLOperator.Or,
                    new SQLColumn(u.Table, "Machine"), SQLOperator.Equal, new SQLParameter(DbType.String, ""), SQLOperator.Or,
                    new SQLColumn(u.Table, "Time"), SQLOperator.Less, new SQLParameter(DbType.DateTime, until), SQLOperator.Or,
                    new SQLColumn(u.Table, "Machine"), SQLOperator.Equal, new SQLParameter(DbType.String, StageDB.MachineName));
                // Each pass updates and re-reads the row. A row owned by another machine ends the
                // attempt with false, and a row now showing this machine ends the loop with true.
                while (machine != StageDB.MachineName)
                {
                    sql.Update(u, "Master");
                    t = sql.Table(GetLockSelect(), "Master");


                    if (t.Rows.Count != 1)
                    {
                        Log.Error(null, "Missing tblLock record or more than one record?!");
                        return false;
                    }

                    r = t.Rows[0];
                    machine = h.str(r, 0);

                    // An empty Machine after the update sends the loop round again to retry the
                    // update.
                    if (!string.IsNullOrEmpty(machine) && machine != StageDB.MachineName)
                    {
                        Log.Info(null, "Failed to acquire DB lock because it is taken by {0}", machine);
                        return false;
                    }
                }
                return true;
            }
            else
            {
                // Here the lock is held and not stale, so it is refused unless this machine is the
                // holder.
                if (machine != StageDB.MachineName)
                {
                    Log.Trace("DB is locked", machine);
                    return false;
                }
                else
                {
                    Log.Error(null, "Tried to acquire lock for second time?");
                    return true; //Already acquired lock
                }
            }
        }

        /// <summary>
        /// Clears Machine only when this machine holds the lock; a free lock is left alone, and
        /// another holder's lock is only logged.
        /// </summary>
        public static void Release()
        {
            var t = sql.Table(GetLockSelect(), "Master");
            if (t.Rows.Count != 1)
            {
                Log.Error(null, "Missing tblLock record or more than one record?!");
                return;
            }
            var r = t.Rows[0];
            string machine = h.str(r, 0);
            DateTime? time = h.d(r, 1);

            if (string.IsNullOrEmpty(machine))
                return;

            if (machine == StageDB.MachineName)
            {
                var u = new Update(_table);
                u.AddColumn("Machine", DbType.String, "");
                // Time is stamped on release too, so the row records when the lock last changed
                // hands.
                u.AddColumn("Time", DbType.DateTime, DateTime.UtcNow);
                sql.Update(u, "Master");
            }
            else
            {
                Log.Error(null, "Tried to release other instance lock?");
            }
        }
    }

    /// <summary>
    /// Rows sharing Id and Time form one serialized object, ordered by Piece; Type holds the short
    /// class name used to filter reads.
    /// </summary>
    public class StageDBQueue
    {
        /// <summary>
        /// Hash keys range from 0 to MaxHashKey - 1 and index into the hashKeyMap arrays passed to
        /// Read and ReadStats.
        /// </summary>
        public const int MaxHashKey = 100;
        /// <summary>
        /// Also the width of the Data column, so no piece may exceed this size.
        /// </summary>
        const int BinaryChunkSize = 8000;
        const string _table = "tblQueue";

        static Select _select = null;
        static Select _selectStats = null;
        /// <summary>
        /// Set by Read from its running row counter as rows arrive, and reset to 0 at the start of
        /// each Read call.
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

            sql.Insert(buffer, "Master", t);
        }

        /// <summary>
        /// Non-final saves use the batch guid followed by the session id, so each session gets its
        /// own Id. The final save uses the guid plus "Final", so every session of a batch shares
        /// that Id.
        /// </summary>
        public static string GetQueueId(Session s, bool final)
        {
            if (!final)
                return s.BatchGuid + s.Id;
            else
                return s.BatchGuid + "Final";
        }

        /// <summary>
        /// Uses the batch guid of the Last session, or of the Final session when Last is null.
        /// </summary>
        public static string GetQueueId(Batch b)
        {
            return (b.Last == null ? b.Final : b.Last).Session.BatchGuid;
        }

        /// <summary>
        /// Adds rows to the caller's buffer without touching the database; the caller writes them
        /// later through Save(FastInsert, IDbTransaction). The time is the current UTC time rather
        /// than a session end time.
        /// </summary>
        public static void Buffer(Batch b, FastInsert buffer)
        {
            string id = GetQueueId(b);
            
            Buffer(id, DateTime.UtcNow,
                b, (b.Last == null ? b.Final : b.Last).Session.BatchReferenceId, typeof(Batch),
                buffer);
            Log.Trace("Save", id, b.Last == null ? (DateTime?)null : b.Last.SessionEndTime, b.Final == null ? (DateTime?)null : b.Final.SessionEndTime, string.Join("|", b.Sessions));
        }

        /// <summary>
        /// Tries up to six times, each on a new connection and transaction, with a one-second pause
        /// after each failure. If all attempts fail, the last exception is rethrown. s.EndTime must
        /// have a value.
        /// </summary>
        public static void Save(Session s, bool final)
        {
            string id = GetQueueId(s, final);

            Exception exception = null;
            for (int i = 0; i < 6; i++)
            {
                try
                {
                    using (var connection = sql.Connection("Master"))
                    {
                        using (var transaction = sql.Transaction(connection))
                        {
                            Save(id, s.EndTime.Value,
                                s, s.BatchReferenceId, typeof(Session),
                                transaction);
                            transaction.Commit();
                            Log.Trace("Save", id, s.EndTime);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                    Log.Error(ex, "Error saving Session {0} {1}", id, s.EndTime);
                }
                Thread.Sleep(1000);
            }
            Log.Trace("Failed to save session {0} {1}", id, s.EndTime);
            throw exception;
        }

        /// <summary>
        /// Builds a delete on tblQueue targeting the Id column and hands it, with lov and v, to
        /// sql.Multi inside the caller's transaction.
        /// </summary>
        public static void Clear(IEnumerable<string> lov, string v, IDbTransaction transaction)
        {
            var d = new Delete(_table);
            var c = new SQLColumn(d.From, "Id", DbType.String);
            sql.Multi(d, "Master", c, lov, v, transaction);
        }

        /// <summary>
        /// The column order here must match the order in which Buffer fills each row array.
        /// </summary>
        public static FastInsert CreateQueueInsert()
        {
            var buffer = new FastInsert(_table, false);
            buffer.AddColumn("Id", DbType.String);
            buffer.AddColumn("HashKey", DbType.Int32);
            buffer.AddColumn("Type", DbType.String);
            buffer.AddColumn("Time", DbType.DateTime);
            buffer.AddColumn("Piece", DbType.Int32);
            buffer.AddColumn("Data", DbType.Binary);
            return buffer;
        }

        static void Save(string id, DateTime time, object o, string batchRefId, Type t, IDbTransaction transaction)
        {
            var buffer = CreateQueueInsert();
            Buffer(id, time, o, batchRefId, t, buffer);
            sql.Insert(buffer, "Master", transaction);
        }

        /// <summary>
        /// Serializes o through gzip, then slices the compressed bytes into BinaryChunkSize pieces
        /// and adds one buffer row per piece, numbered from 0.
        /// </summary>
        static void Buffer(string id, DateTime time, object o, string batchRefId, Type t, FastInsert buffer)
        {
            MemoryStream ms = new MemoryStream();
            GZipStream zip = new GZipStream(ms, CompressionMode.Compress);
            var bformatter = new BinaryFormatter();
            bformatter.Serialize(zip, o);
            // Disposing the gzip stream flushes its final block into ms; reading ms before this
            // would return incomplete data.
            zip.Dispose();

            byte[] data = ms.ToArray();
            int dataLength = data.Length;
            int hashKey = h.GetHash(batchRefId, MaxHashKey);
            // For 20000 bytes: 20000 / 8000 = 2 full pieces, with a remainder of 4000, so there
            // are 3 pieces of 8000, 8000 and 4000 bytes. For exactly 16000 bytes the remainder is
            // 0, giving 2 full pieces.
            int pieceCount = dataLength / BinaryChunkSize;
            int rem = dataLength % BinaryChunkSize;
            pieceCount = pieceCount + (rem > 0 ? 1 : 0);
            for (int i = 0; i < pieceCount; i++)
            {
                object[] row = new object[buffer.Columns.Count];
                int j = 0;
                row[j++] = id;
                row[j++] = hashKey;
                row[j++] = t.Name;
                row[j++] = time;
                row[j++] = i;
                // Only the last piece is shorter, and only when the length is not a multiple of
                // the chunk size.
                byte[] piece = new byte[i == pieceCount - 1 && rem > 0 ? rem : BinaryChunkSize];
                Array.Copy(data, i * BinaryChunkSize, piece, 0, piece.Length);
                row[j++] = piece;
                buffer.AddRow(row);
            }
        }

        public static void CreateIfNotExists()
        {
            if (sql.Exists(_table, "Master"))
                return;

            CreateTable createTable = new CreateTable(_table);
            createTable.AddColumn("Id", DbType.String, 99, false);
            createTable.AddColumn("Type", DbType.String, 99, false);
            createTable.AddColumn("Time", DbType.DateTime, false);
            createTable.AddColumn("HashKey", DbType.Int32, false);
            createTable.AddColumn("Piece", DbType.Int32, false);
            createTable.AddColumn("Data", DbType.Binary, BinaryChunkSize, false);

            sql.Create(createTable, "Master");

            // A non-unique index on Id serves lookups by a single Id, such as Read with an id or
            // Clear.
            var index = new CreateIndex("tblQueue_IX_Id", _table, "Id");
            index.IsClustered = false;
            index.IsUnique = false;
            sql.Create(index, "Master");

            // Added a unique index to stop the saving of old messages in the queue
            index = new CreateIndex("tblQueue_IX_Type_Time_Id_Piece", _table, "Type", "Time", "Id", "Piece");
            // Being clustered on Type, Time, Id and Piece stores rows in roughly the order Read
            // requests, and uniqueness makes a repeated insert of the same piece fail.
            index.IsClustered = true;
            index.IsUnique = true;
            sql.Create(index, "Master");
        }

        /// <summary>
        /// count is the number of matching rows, so an object split into three pieces counts three
        /// times. oldest is the earliest Time. When this machine owns no hash keys, or nothing is
        /// returned, both are set to their defaults.
        /// </summary>
        public static void ReadStats<T>(string[] hashKeyMap, string machine, out int count, out DateTime oldest) where T : class
        {
            if (_selectStats == null)
            {
                _selectStats = new Select(_table);
                // The query is built once and cached; only its Where clause is replaced on each
                // call by SetHashKeyListAndType.
                _selectStats.AddColumn(new SQLMathExpression(new SQLFunction("COUNT", new SQLColumn(_selectStats.From, "Id"))));
                _selectStats.AddColumn(new SQLMathExpression(new SQLFunction("MIN", new SQLColumn(_selectStats.From, "Time"))));
            }

            var valid = SetHashKeyListAndType<T>(_selectStats, hashKeyMap, machine);

            var t = valid ? sql.Table(_selectStats, "Master") : null;
            if (t == null || t.Rows.Count <= 0)
            {
                count = 0;
                oldest = default(DateTime);
                return;
            }
            count = h.i32(t.Rows[0], 0);
            oldest = h.d(t.Rows[0], 1) ?? default(DateTime);
        }

        /// <summary>
        /// Collects every index i where hashKeyMap[i] equals machine and sets q.Where to HashKey IN
        /// (those indexes) AND Type = T's short name. For the map ["A","B","A"] and machine "A"
        /// that gives HashKey IN (0, 2). With no match it returns false and leaves q untouched.
        /// </summary>
        public static bool SetHashKeyListAndType<T>(Select q, string[] hashKeyMap, string machine)
            where T : class
        {
            var onems = new SQLList();
            for (int i = 0; i < hashKeyMap.Length; i++)
            {
                if (hashKeyMap[i] == machine)
                {
                    var n = new SQLConstant(DbType.Int32, i);
                    onems.Add(n);
                }
            }

            if (onems.Count <= 0)
                return false;

            q.Where = new SQLMathExpression(new SQLColumn(q.From, "HashKey"),
                SQLOperator.In, onems);

            q.Where.AddOperands(SQLOperator.And, new SQLColumn(q.From, "Type"), SQLOperator.Equal, new SQLConstant(typeof(T).Name));
            return true;
        }

        /// <summary>
        /// With id null, it reads up to max objects of type T from this machine's hash keys,
        /// optionally no later than until. With an id, it reads every row with that Id regardless
        /// of type or hash key. A null hashKeyMap yields nothing. Objects are yielded lazily while
        /// the reader and transaction stay open.
        /// </summary>
        public static IEnumerable<T> Read<T>(DateTime? until, int max, string id, string[] hashKeyMap)
            where T : class
        {
            LastRowsRead = 0;
            if (hashKeyMap != null)
            {
                // The cached query is shared across calls, and TopRecordsCount and Where are
                // overwritten below on every call. Ordering by Time, Id and Piece keeps an
                // object's pieces adjacent and in sequence.
                if (_select == null)
                {
                    _select = new Select(_table);
                    _select.AddColumn("Id");
                    _select.AddColumn("Time");
                    _select.AddColumn("Data");
                    _select.AddColumn("HashKey");
                    _select.AddOrderByColumn("Time");
                    _select.AddOrderByColumn("Id");
                    _select.AddOrderByColumn("Piece");
                }

                if (id == null)
                {
                    // TOP limits rows, not objects, so max is multiplied by 3 to allow for
                    // multi-piece objects. With max 10 that is TOP 30, which may still cut the
                    // final object short.
                    _select.TopRecordsCount = max <= 0 ? -1 : max * 3; //the more pieces of items we select the more we overshoot with our TOP

                    if (!SetHashKeyListAndType<T>(_select, hashKeyMap, StageDB.MachineName))
                        yield break;
                    if (until.HasValue)
                    {
                        _select.Where.AddOperands(SQLOperator.And, new SQLColumn(_select.From, "Time"), SQLOperator.LessOrEqual, new SQLParameter(DbType.DateTime, until.Value));
                    }
                }
                else
                {
                    _select.TopRecordsCount = -1;
                    _select.Where = new SQLMathExpression(new SQLColumn(_select.From, "Id"), SQLOperator.Equal, new SQLConstant(id));
                }

                // Dirty reads are used except on SQL Azure, which reads with ReadCommitted.
                var connectionInformation = sql.GetConnectionInformation("Master");
                bool IsAzure = connectionInformation.DatabaseType == EDatabaseType.SQLAzure;
                using (var cn = sql.Connection("Master"))
                using (var t = sql.Transaction(cn, IsAzure ? IsolationLevel.ReadCommitted : IsolationLevel.ReadUncommitted))
                using (var r = sql.Reader(_select, "Master", t))
                {
                    // The last* variables describe the object currently being assembled: its key,
                    // its accumulated bytes and its hash key.
                    string lastId = null;
                    DateTime lastTime = new DateTime(1900, 1, 1);
                    MemoryStream lastms = null;
                    int lastHashKey = -1;
                    int count = 0;
                    int totalRows = 0;

                    while (true)
                    {
                        Boolean full = r.Read();
                        StageDBInstance.Update();

                        object o = null;
                        T item = null;
                        string rowId = null;
                        DateTime time;
                        byte[] data = null;
                        int hashKey = -1;
                        if (full)
                        {
                            LastRowsRead = totalRows;
                            rowId = h.str(r, 0);
                            time = h.d(r, 1).Value;
                            data = h.bin(r, 2);
                            hashKey = h.i32(r, 3);
                        }
                        else
                        {
                            // At the end of the reader, a null rowId differs from any pending
                            // lastId and forces the last object to be flushed. When nothing was
                            // read, "" differs from the null lastId, so nothing is deserialized.
                            rowId = lastId != null ? null : "";
                            time = lastTime;
                            data = null;
                            hashKey = lastHashKey;
                        }

                        // A change of Id or Time means the previous object's pieces are complete.
                        if (rowId != lastId || time != lastTime)
                        {
                            // Checked before deserializing the pending object, so at most max
                            // objects are yielded; the object that would exceed the limit is never
                            // decoded.
                            if (max > 0 && count >= max)
                            {
                                break;
                            }
                            if (lastId != null)
                            {
                                try
                                {
                                    lastms.Position = 0;
                                    var gzip = new GZipStream(lastms, CompressionMode.Decompress);
                                    var bf = new BinaryFormatter();
                                    o = bf.Deserialize(gzip);
                                    item = o as T;
                                }
                                catch (Exception ex)
                                {
                                    // A failure on the final group after the reader ends is
                                    // treated as a truncated object, most likely cut off by TOP,
                                    // and ends the read quietly. Mid-stream failures are logged
                                    // and that object is skipped.
                                    if (full)
                                        Log.Error(ex, "Error deserializing {0} id={1} time={2} hashkey={3}!", typeof(T).Name, lastId, lastTime, lastHashKey);
                                    else
                                        break;
                                }
                                // An object of another type, or one that decoded to null, is
                                // logged and skipped without counting towards max.
                                if (item != null)
                                {
                                    Log.Trace("Read", item.GetType().Name, lastId, lastHashKey);
                                    count++;
                                    yield return item;
                                }
                                else
                                {
                                    Log.Trace("ReadAndSkip", o == null ? "NULL" : o.GetType().AssemblyQualifiedName, lastId, lastHashKey);
                                }
                            }
                            // Starts collecting bytes for the new group; the current row's data is
                            // appended just below.
                            lastId = rowId;
                            lastTime = time;
                            lastms = new MemoryStream();
                            lastHashKey = hashKey;
                        }

                        if (data != null && lastms != null)
                        {
                            lastms.Write(data, 0, data.Length);
                        }

                        // Reader exhaustion is the only way out of the loop apart from reaching
                        // max or failing on the final group.
                        if (full)
                            totalRows++;
                        else
                        {
                            break;
                        }
                    } //while 
                } //using
            }
        }
    }

}
