/*
 * Persists Session and Batch objects in tblQueue on the Master connection and reads them back.
 * Each object is serialized with BinaryFormatter, gzip-compressed and cut into pieces of at most
 * 8000 bytes. Each piece becomes a row carrying the queue Id, a HashKey shard, the type name, a
 * time and the piece index. Rows are inserted either directly or through a FastInsert buffer
 * flushed later. Read reassembles the pieces in Time, Id, Piece order and lazily yields objects of
 * the requested type, while ReadStats counts rows under the same hash-key filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer.Expressions;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace PADService
{
    public class StageDBQueue
    {
        /// <summary>
        /// Number of hash-key shards. Hash-key maps such as the turf array are sized by it, and
        /// each map index is compared with the stored HashKey value.
        /// </summary>
        public const int MaxHashKey = 100;
        /// <summary>
        /// Largest piece written per row: Buffer splits payloads at this size, and the Data column
        /// is created with this length.
        /// </summary>
        private const int BinaryChunkSize = 8000;

        private const string _table = "tblQueue";
        /// <summary>
        /// Built once and cached in static fields. Their column lists stay fixed, while Where is
        /// rebuilt on every call.
        /// </summary>
        private static Select _select = null;
        private static Select _selectStats = null;

        public static int GetHash(Session s)
        {
            // Uses the same arguments Buffer passes for the HashKey column, so the result matches
            // the shard of this session's stored rows.
            return h.GetHash(s.BatchReferenceId, StageDBQueue.MaxHashKey);
        }

        public static void Save(FastInsert buffer, IDbTransaction t)
        {
            // An empty buffer is skipped, so no insert is issued for zero rows.
            if (buffer.RowsCount <= 0) return;
            sql.Insert(buffer, "Master", t);
        }

        // final => last time
        public static string GetQueueId(Session s, bool final)
        {
            // Guid "G" with session Id "5" gives "G5" for a non-final session and "GFinal" for the
            // final one.
            string qid = final ? s.BatchGuid + "Final" : s.BatchGuid + s.Id;
            return qid;
        }
        public static string GetQueueId(Batch b)
        {
            // Takes the last session when present, otherwise the final one. Batch queue ids are
            // the bare guid, without the suffixes the session overload adds.
            var s = (b.Last == null) ? b.Final : b.Last;
            return s.Session.BatchGuid;
        }
        // All sessions (except final) are one per batch queue id which is derived from s
        // Final session is also a single member of the queue id also dervied from s (the last session of the batch)
        public static void Buffer(Batch b, FastInsert buffer)
        {
            string queueId = GetQueueId(b);
            // Batch rows are stamped with the current UTC time and sharded by the BatchReferenceId
            // of the same session GetQueueId picked.
            Buffer(queueId, DateTime.UtcNow, b, (b.Last == null) ? b.Final.Session.BatchReferenceId : b.Last.Session.BatchReferenceId, typeof(Batch), buffer);
            Log.Trace("Save", (object)queueId, b.Last == null ? null : (DateTime?)b.Last.SessionEndTime, b.Final == null ? null : (DateTime?)b.Final.SessionEndTime, String.Join("|", b.Sessions));
        }
        // final => last time
        public static void Save(Session s,bool final)
        {
            // Each attempt opens its own connection and transaction. After a failure it logs,
            // waits one second and tries again, up to six attempts, then rethrows the last
            // exception; the wait also follows the sixth failure.
            const int maxTries = 6;
            string qid = GetQueueId(s, final);
            Exception ex = null;
            for (int i = 0; i < maxTries; i++)
            {
                try
                {
                    using (IDbConnection conn = sql.Connection("Master"))
                    {
                        using (IDbTransaction transaction = sql.Transaction(conn))
                        {
                            // The session's EndTime becomes the row Time, so Read returns sessions
                            // in end-time order.
                            Save(qid, s.EndTime.Value, s, s.BatchReferenceId, typeof(Session), transaction);
                            transaction.Commit();
                            Log.Trace("Save", qid, s.EndTime);
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    ex = e;
                    Log.Error(e, "Error saving Session {0} {1}", qid, s.EndTime);
                }
                Thread.Sleep(1000);
            }
            Log.Trace("Failed to save session {0} {1}", qid, s.EndTime);
            throw ex;
        }

        public static void Clear(IEnumerable<string> lov, string v, IDbTransaction transaction)
        {
            Delete q = new Delete(_table);
            SQLColumn column_Id = new SQLColumn(q.From, "Id", DbType.String);

            // Hands a delete on tblQueue, keyed by the Id column, together with lov and v to
            // sql.Multi inside the caller's transaction.
            sql.Multi(q, "Master", column_Id, lov, v, transaction, -1);
        }
        public static FastInsert CreateQueueInsert()
        {
            // Column order is a contract with Buffer, which fills each row by position as Id,
            // HashKey, Type, Time, Piece, Data.
            FastInsert insert = new FastInsert(StageDBQueue._table);

            // Arrange precedure columns
            insert.AddColumn("Id", DbType.String, null);
            insert.AddColumn("HashKey", DbType.Int32, null);
            insert.AddColumn("Type", DbType.String, null);
            insert.AddColumn("Time", DbType.DateTime, null);
            insert.AddColumn("Piece", DbType.Int32, null);
            insert.AddColumn("Data", DbType.Binary, null);
            return insert;
        }
        static void Save(string id, DateTime time, object o, string batchRefId, Type t, IDbTransaction transaction)
        {
            FastInsert insert = StageDBQueue.CreateQueueInsert();
            Buffer(id, time, o, batchRefId, t, insert);
            // All pieces of the object go in one insert within the given transaction, so they
            // commit together.
            sql.Insert(insert, "Master", transaction);
        }
        static void Buffer(string id, DateTime time, object o, string batchRefId, Type t, FastInsert insert)
        {
            MemoryStream memoryStream = new MemoryStream();
            GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress);
            BinaryFormatter serializer = new BinaryFormatter();
            serializer.Serialize(gZipStream, o);
            // Disposing the GZip stream flushes its final compressed block; reading memoryStream
            // earlier would give truncated data. ToArray still works after the MemoryStream is
            // closed.
            gZipStream.Dispose();

            byte[] all = memoryStream.ToArray();
            int l = all.Length;

            int shard = h.GetHash(batchRefId, StageDBQueue.MaxHashKey);

            // The piece count rounds up. For example, 20,000 bytes gives n = 2 and rem = 4,000, so
            // three rows of 8,000, 8,000 and 4,000 bytes are written. 16,000 bytes gives two full
            // pieces.
            int n = l / StageDBQueue.BinaryChunkSize;
            int rem = l % StageDBQueue.BinaryChunkSize;
            n += (rem > 0) ? 1 : 0;
            for (int i = 0; i < n; i++)
            {
                // Arrange insert plan column order
                object[] row = new object[insert.Columns.Count];
                int j = 0;
                row[j++] = id;
                row[j++] = shard;
                // The short type name, such as Session or Batch, is what Read and ReadStats
                // compare against typeof(T).Name.
                row[j++] = t.Name;
                row[j++] = time;
                // Zero-based piece index; Read sorts by it to join the chunks back in sequence.
                row[j++] = i;

                byte[] binary = new byte[(i == n - 1 && rem > 0) ? rem : StageDBQueue.BinaryChunkSize];
                Array.Copy(all, i * BinaryChunkSize, binary, 0, binary.Length);
                row[j++] = binary;

                insert.AddRow(row);
            }
        }

        public static void CreateIfNotExists()
        {
            // When the table already exists nothing is done, so the indexes are created only
            // together with a new table.
            if (!sql.Exists(_table, "Master"))
            {
                CreateTable create = new CreateTable(_table);
                create.AddColumn("Id", DbType.String, 99);
                create.AddColumn("Type", DbType.String, 99);
                create.AddColumn("Time", DbType.DateTime);
                create.AddColumn("HashKey", DbType.Int32);
                create.AddColumn("Piece", DbType.Int32);
                // Sized to BinaryChunkSize so every piece Buffer writes fits in one value.
                create.AddColumn("Data", DbType.Binary, BinaryChunkSize);
                sql.Create(create, "Master");

                // dialect independet way to create index:
                CreateIndex si = new CreateIndex(StageDBQueue._table + "_IX_Id", StageDBQueue._table, "Id");
                si.IsClustered = false;
                si.IsUnique = false;
                sql.Create(si, "Master");

                // for wamse we need to spell out what will the cluster key be:
                CreateIndex si2 = new CreateIndex(StageDBQueue._table + "_IX_Type_Time_Id_Piece", StageDBQueue._table, "Type", "Time", "Id", "Piece");
                si2.IsClustered = true;
                si2.IsUnique = true;
                sql.Create(si2, "Master");
            }
        }

        public static void ReadStats<T>(string[] hashKeyMap, string machine, out int count, out DateTime oldest) where T : class
        {
            // The COUNT(Id) and MIN(Time) query is built on first use, and its Where is replaced
            // on every call.
            if (StageDBQueue._selectStats == null)
            {
                StageDBQueue._selectStats = new Select(_table);
                StageDBQueue._selectStats.AddColumn(new SQLMathExpression(new SQLFunction("COUNT", new SQLColumn(_selectStats.From, "Id"))));
                StageDBQueue._selectStats.AddColumn(new SQLMathExpression(new SQLFunction("MIN", new SQLColumn(_selectStats.From, "Time"))));
            }

            if (!SetHashKeyListAndType<T>(_selectStats, hashKeyMap, machine))
            {
                oldest = new DateTime();
                count = 0; // no overlap between machine key and tuf
                return;
            }

            // COUNT(Id) counts rows, not objects, so an object stored in three pieces adds three
            // to count.
            DataTable result = sql.Table(_selectStats, "Master");
            if (result.Rows.Count <= 0)
            {
                count = 0;
                oldest = new DateTime();
            }
            else
            {
                count = h.i32(result.Rows[0], 0);
                // A null MIN becomes a default DateTime.
                oldest = h.d(result.Rows[0], 1) ?? new DateTime();
            }
        }

        /// <summary>
        /// Each index of hashKeyMap is a hash key, and its entry names the machine owning it. If
        /// map[3] and map[7] are "A" and machine is "A", Where becomes HashKey IN (3, 7) AND Type =
        /// typeof(T).Name. Returns false and leaves Where untouched when no entry matches.
        /// </summary>
        public static bool SetHashKeyListAndType<T>(Select q, string[] hashKeyMap, string machine) where T : class
        {
            SQLList keys = new SQLList();
            for (int i = 0; i < hashKeyMap.Length; i++)
            {
                if (hashKeyMap[i] == machine)
                {
                    keys.Add(new SQLConstant(DbType.Int32, i));
                }
            }
            if (keys.Count <= 0)
            {
                return false;
            }
            q.Where = new SQLMathExpression(
                new SQLColumn(q.From, "HashKey"),
                SQLOperator.In,
                keys,
                SQLOperator.And,
                new SQLColumn(q.From, "Type"),
                SQLOperator.Equal,
                new SQLConstant(typeof(T).Name));
            return true;
        }

        /// <summary>
        /// Rows read by the latest enumeration of Read. Because Read is an iterator, the reset and
        /// counting happen only as the caller enumerates, not when Read is called.
        /// </summary>
        public static int LastRowsRead = 0;
        public static IEnumerable<T> Read<T>(DateTime? until, int max, string id, string[] hashKeyMap) where T : class
        {
            LastRowsRead = 0;
            // With a null hashKeyMap the iterator ends without querying.
            if (hashKeyMap != null)
            {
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

                // A null id reads items of type T for the hash keys this machine owns, optionally
                // up to until. A given id reads every row with that exact queue id, whatever its
                // type or hash key.
                if (id == null)
                {
                    //
                    // read non-final items:
                    //
                    _select.TopRecordsCount = -1;  // no row cap; the loop stops after max objects

                    if (!SetHashKeyListAndType<T>(_select, hashKeyMap, StageDB.MachineName))
                    {
                        yield break;
                    }

                    if (until != null)
                    {
                        // Appended after SetHashKeyListAndType rebuilt Where in this same call, so
                        // the until condition does not pile up across calls.
                        _select.Where.AddOperands(SQLOperator.And, new SQLColumn(_select.From, "Time"), SQLOperator.LessOrEqual, new SQLParameter(DbType.DateTime, until.Value));
                    }
                }
                else
                {
                    //
                    // read final item of a given batch:
                    //
                    _select.TopRecordsCount = -1;
                    _select.Where = new SQLMathExpression(new SQLColumn(_select.From, "Id"), SQLOperator.Equal, new SQLConstant(id));
                }

                ConnectionInformation cInfo = sql.GetConnectionInformation("Master");
                bool _mem = cInfo.DatabaseType == EDatabaseType.WACS;

                //
                // read items
                //
                using (IDbConnection conn = sql.Connection("Master"))
                {
                    // WACS unstable connections - only use ReadUncommitted when not WACS
                    IsolationLevel dirtyReadOption = _mem ? IsolationLevel.ReadCommitted : IsolationLevel.ReadUncommitted;
                    using (IDbTransaction transaction = sql.Transaction(conn, dirtyReadOption))
                    {
                        using (ReaderWrapper r = sql.Reader(_select, "Master", transaction))
                        {
                            // State of the object being assembled: its Id, Time, pieces so far and
                            // HashKey. The 1900 date only serves as a starting value for
                            // comparisons.
                            string curId = null;
                            DateTime curTime = new DateTime(1900, 1, 1);
                            MemoryStream curStream = null;
                            int curHash = -1;
                            int sessionCount = 0;
                            int rowsRead = 0;
                            while (true)
                            {
                                bool read = r.Read();
                                StageDBInstance.Update(); // give our HB a chance
                                object curRecord = null;
                                T curSession = default(T);
                                string rowId = null;
                                DateTime rowTime = new DateTime();
                                byte[] rowBinary = null;
                                int rowHash = -1;
                                if (read)
                                {
                                    ++LastRowsRead;
                                    rowId = h.str(r, 0);
                                    rowTime = h.d(r, 1).Value;
                                    rowBinary = h.bin(r, 2);
                                    rowHash = h.i32(r, 3);
                                }
                                else
                                {
                                    // After the last row, one sentinel pass runs. If an object is
                                    // pending, rowId becomes "", which differs from curId and
                                    // flushes it; if nothing was read, rowId stays null, equal to
                                    // curId, and the loop just breaks.
                                    rowId = curId == null ? null : "";
                                    rowTime = curTime;
                                    rowBinary = null;
                                    rowHash = curHash;
                                }

                                // Consecutive rows with equal Id and Time are pieces of one
                                // object, because the query orders by Time, Id, Piece. A change in
                                // either marks the next object.
                                if (rowId != curId || rowTime != curTime)
                                {
                                    // record is changing -> check batch count first, if batch limit is reached - stop enumeration
                                    if (max > 0 && sessionCount >= max)
                                    {
                                        break;
                                    }

                                    // record is changing -> let's deserialize current record
                                    if (curId != null)
                                    {
                                        try
                                        {
                                            curStream.Position = 0;
                                            BinaryFormatter deserializer = new BinaryFormatter();
                                            curRecord = deserializer.Deserialize(new GZipStream(curStream, CompressionMode.Decompress));
                                            curSession = curRecord as T;
                                        }
                                        catch (Exception ex)
                                        {
                                            // A record that fails to deserialize is logged and
                                            // skipped while rows remain. If it fails during the
                                            // sentinel pass, enumeration ends without a log entry.
                                            if (read)
                                            {
                                                Log.Error(ex, "Error deserializing {0} id={1} time={2} hashkey={3}!", typeof(T).Name, curId, curTime, curHash);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }

                                        // Records that are not T, or that failed to deserialize,
                                        // are traced as ReadAndSkip instead of yielded.
                                        if (curSession != null)
                                        {
                                            Log.Trace("Read", curSession.GetType().Name, curId, curHash);
                                            ++sessionCount;
                                            // Yielding suspends the iterator with connection,
                                            // transaction and reader still open until the caller
                                            // asks for the next item or disposes the enumerator.
                                            yield return curSession;
                                        }
                                        else
                                        {
                                            Log.Trace("ReadAndSkip", (curRecord == null) ? "NULL" : curRecord.GetType().AssemblyQualifiedName, curId, curHash);
                                        }
                                    }

                                    curId = rowId;
                                    curTime = rowTime;
                                    curStream = new MemoryStream();
                                    curHash = rowHash;
                                }

                                if (rowBinary != null)
                                {
                                    curStream.Write(rowBinary, 0, rowBinary.Length);
                                }

                                // End of data breaks only here, after the sentinel pass above has
                                // flushed the pending object.
                                if (read)
                                {
                                    rowsRead++;
                                    continue;
                                }
                                break;
                            }
                            r.Dispose();
                        }
                    }
                }
            }
        }

    }
}
