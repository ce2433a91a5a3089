/*
 * Tests buffered writes into the kpivalues table. A DBItemsSaver manager decides when to flush,
 * and the DefaultDBItemsSaver built by SaverWithTwoRows holds the rows together with a FastInsert
 * over the (Id, Value) columns. Each test gets its own TestDatabase, which is disposed afterwards.
 * The first test lets the manager's polling thread do the flushing, while the second calls SaveAll
 * directly to show that rows from a failed flush are kept for the next one.
 */
using System;
using System.Data;
using System.Threading;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.Storage;
using Xunit;

namespace Insight.Tests.Storage
{
    public class DBItemsSaverTests : IDisposable
    {
        private readonly TestDatabase _database = new TestDatabase();

        public void Dispose() => _database.Dispose();

        // A saver of (Id, Value) rows into kpivalues, holding rows 1 (1.5) and 2 (2.5).
        private DefaultDBItemsSaver SaverWithTwoRows(DBItemsSaver manager, IDbConnection connection)
        {
            ConnectionManager.OpenConnection(connection, _database.Connection);
            var insert = new FastInsert("kpivalues");
            insert.Columns.Add(new SQLColumn(insert.Table, "Id", DbType.Int32));
            insert.Columns.Add(new SQLColumn(insert.Table, "Value", DbType.Double));
            var saver = new DefaultDBItemsSaver(_database.Connection, manager, insert, connection);
            saver.AddRow(1, 1.5);
            saver.AddRow(2, 2.5);
            return saver;
        }

        [Fact]
        public void RowsAreWrittenFromThePollingThreadOnceTheCountIsPassed()
        {
            TestDatabase.Execute("CREATE TABLE kpivalues (Id INT, Value DOUBLE)", _database.ConnectionString);
            var info = _database.Connection;
            // No timeout: only more than two buffered rows trigger a write.
            var manager = new DBItemsSaver(0, 2);
            // The manager's loop runs on its own thread until Run is set to false; Join then waits
            // for that loop to stop before Count is read.
            var thread = new Thread(manager.ThreadMainFunction);
            thread.Start();
            using (var connection = ConnectionManager.GetDBConnection(info))
            {
                var saver = SaverWithTwoRows(manager, connection);
                // The 1200 ms sleep gives the polling loop time to run; with only two rows
                // buffered, which is not more than 2, the table stays empty.
                Thread.Sleep(1200);
                Assert.Equal(0L, Convert.ToInt64(_database.Scalar("SELECT COUNT(*) FROM kpivalues")));

                // A third row passes the count of 2, so the next poll writes all three rows: 1.5 +
                // 2.5 + 3.5 = 7.5, and Count falls to 0.
                saver.AddRow(3, 3.5);
                Thread.Sleep(1200);
                manager.Run = false;
                thread.Join();
                Assert.Equal(0, saver.Count);
            }
            Assert.Equal(7.5, Convert.ToDouble(_database.Scalar("SELECT SUM(Value) FROM kpivalues")));
        }

        [Fact]
        public void RowsOfAFailedFlushAreWrittenByTheNextOne()
        {
            var info = _database.Connection;
            // The thresholds are the same, but no thread is started, so only the explicit SaveAll
            // calls flush.
            var manager = new DBItemsSaver(0, 2);
            using (var connection = ConnectionManager.GetDBConnection(info))
            {
                var saver = SaverWithTwoRows(manager, connection);
                // The table is not there yet, so this flush fails (it is logged).
                manager.SaveAll();

                // Once the table exists, the second SaveAll writes the two rows kept from the
                // failed flush: 1.5 + 2.5 = 4.0 shows that neither row was lost or written twice.
                TestDatabase.Execute("CREATE TABLE kpivalues (Id INT, Value DOUBLE)", _database.ConnectionString);
                manager.SaveAll();
            }
            Assert.Equal(4.0, Convert.ToDouble(_database.Scalar("SELECT SUM(Value) FROM kpivalues")));
        }
    }
}
