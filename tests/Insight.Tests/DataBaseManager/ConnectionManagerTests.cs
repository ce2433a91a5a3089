/*
 * Exercises the database layer against a live MySQL-compatible server. Each test takes the
 * connection information of its own TestDatabase and builds statements either with the Sql*
 * builder classes or as plain SQL. It runs them through ConnectionManager, SqlDirectQueryExecutor
 * or the connection information's own execute methods. Results are read back through a reader or
 * through the test database's Scalar helper. Schema lookups, the stored database version checks, a
 * caller's transaction, connection retries and reads through a bridge service are covered the same
 * way. Every table is created inside the test that uses it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using Xunit;

namespace Insight.Tests.DataBaseManager
{
    /// <summary>
    /// xUnit builds a new instance for every test and disposes it afterwards, so each test gets a
    /// TestDatabase of its own and Dispose releases it when that test ends.
    /// </summary>
    public class ConnectionManagerTests : IDisposable
    {
        private readonly TestDatabase _database = new TestDatabase();

        public void Dispose() => _database.Dispose();

        [Fact]
        public void StatementsBuiltByTheSqlLayerRunOnMariaDb()
        {
            var info = _database.Connection;
            // Opening a connection directly first shows the connection information is usable
            // before any table is built; the using block closes that connection again before the
            // builder calls run.
            using (var connection = ConnectionManager.GetDBConnection(info))
            {
                ConnectionManager.OpenConnection(connection, info);
                Assert.Equal(ConnectionState.Open, connection.State);
            }

            // GetMultiSql may return more than one statement for a single table, so each one is
            // run in turn; the same pattern is used for every table built in this file.
            var create = new SqlCreateTable("orders", true);
            create.AddColumn("Id", DbType.Int32, false);
            create.AddColumn("Customer", DbType.String, 50, true);
            create.AddColumn("Amount", DbType.Double, true);
            foreach (var sql in create.GetMultiSql(new SqlQueryEnvironment(info)))
                SqlDirectQueryExecutor.ExecuteNonQuery(info, sql);

            var insert = new SqlInsert("orders", "Id", "Customer", "Amount");
            insert.AddValue(1);
            // The customer name goes in as a named parameter while the other two values are added
            // as plain values; the name holds a quote character, so reading it back unchanged
            // shows the parameter carried it intact.
            insert.AddValue(new SqlParam("customer", "O'Brien", DbType.String));
            insert.AddValue(12.5);
            // ExecuteNonQuery returns the affected row count, which is one for the single inserted
            // row.
            Assert.Equal(1, info.ExecuteNonQuery(insert));

            var select = new SqlSelect("orders", "Id", "Customer", "Amount");
            using (var reader = info.ExecuteReader(select))
            {
                Assert.True(reader.Read());
                Assert.Equal(1, Convert.ToInt32(reader.GetValue(0)));
                Assert.Equal("O'Brien", reader.GetValue(1));
                Assert.Equal(12.5, Convert.ToDouble(reader.GetValue(2)));
                Assert.False(reader.Read());
            }
            Assert.True(ConnectionManager.IsTableExist(info, "orders"));

            // The product's table list: names already listed are not added again.
            ConnectionManager.CreateInsightTableNameTable(info, null);
            ConnectionManager.InsertTableName(new[] { "orders", "items" }, info);
            ConnectionManager.InsertTableName(new[] { "orders" }, info);
            // The first InsertTableName call adds orders and items. The second passes orders
            // again, which is already listed, so the count stays at two rather than three.
            Assert.Equal(2L, Convert.ToInt64(_database.Scalar("SELECT COUNT(*) FROM INSIGHTTTABLES")));
        }

        [Fact]
        public void AnInt64ColumnHoldsAValuePastTheInt32Range()
        {
            var info = _database.Connection;
            var create = new SqlCreateTable("files", true);
            create.AddColumn("Size", DbType.Int64, false);
            foreach (var sql in create.GetMultiSql(new SqlQueryEnvironment(info)))
                SqlDirectQueryExecutor.ExecuteNonQuery(info, sql);

            var insert = new SqlInsert("files", "Size");
            // 5,000,000,000 is above Int32.MaxValue (2,147,483,647), so it only comes back
            // unchanged if the Int64 column is created as a 64-bit database type.
            insert.AddValue(5000000000L);
            Assert.Equal(1, info.ExecuteNonQuery(insert));
            Assert.Equal(5000000000L, Convert.ToInt64(_database.Scalar("SELECT Size FROM files")));
        }

        [Fact]
        public void ACaseWithParametersInItsBranchRunsOnMariaDb()
        {
            var info = _database.Connection;
            SqlDirectQueryExecutor.ExecuteNonQuery(info, "CREATE TABLE items (id INT NOT NULL)");
            SqlDirectQueryExecutor.ExecuteNonQuery(info, "INSERT INTO items VALUES (1), (2)");

            var select = new SqlSelect("items");
            // The CASE compares id with the parameter one and yields the parameter label on a
            // match, otherwise the constant. Row 1 therefore gives first and row 2 gives other.
            select.AddColumn(new SqlCase(new SqlColumn(select.From, "id", DbType.Int32), new SqlConstant("other"),
                new KeyValuePair<ISqlExpression, ISqlExpression>(new SqlParam("one", 1, DbType.Int32), new SqlParam("label", "first", DbType.String))));
            var labels = new List<string>();
            using (var reader = info.ExecuteReader(select))
                while (reader.Read())
                    labels.Add(Convert.ToString(reader.GetValue(0)));
            // The labels are sorted before the comparison because the SELECT has no ORDER BY, so
            // the server may return the two rows in either order.
            Assert.Equal(new[] { "first", "other" }, labels.OrderBy(label => label).ToArray());
        }

        [Fact]
        public void ADateColumnTakesItsDefaultDate()
        {
            var info = _database.Connection;
            var create = new SqlCreateTable("events", true);
            create.AddColumn("Id", DbType.Int32, false);
            // The last AddColumn argument is the column's default. The insert below names only Id,
            // so Day can only be filled from that default.
            create.AddColumn("Day", DbType.Date, false, new DateTime(2024, 3, 15));
            foreach (var sql in create.GetMultiSql(new SqlQueryEnvironment(info)))
                SqlDirectQueryExecutor.ExecuteNonQuery(info, sql);

            SqlDirectQueryExecutor.ExecuteNonQuery(info, "INSERT INTO events (Id) VALUES (1)");
            Assert.Equal(new DateTime(2024, 3, 15), Convert.ToDateTime(_database.Scalar("SELECT Day FROM events")));
        }

        [Fact]
        public void TheMySqlSchemaReadsATablesFields()
        {
            var info = _database.Connection;
            SqlDirectQueryExecutor.ExecuteNonQuery(info, "CREATE TABLE items (id INT NOT NULL, name VARCHAR(40), amount DECIMAL(10,2))");

            // GetTableFields reads the table's fields back from the server. The columns must
            // arrive in their declared order: id, name, amount.
            var table = ConnectionManager.GetSchema(info).GetTableFields(info, "items");

            Assert.Equal(new[] { "id", "name", "amount" }, table.Columns.Select(c => ((DBColumn)c).ColumnName).ToArray());
            // ColumnExists is checked both for a column the table has and for a name it does not
            // have.
            Assert.True(ConnectionManager.ColumnExists(info, "items", "amount"));
            Assert.False(ConnectionManager.ColumnExists(info, "items", "price"));
        }

        [Fact]
        public void DatabaseVersionIsCheckedAgainstTheProductVersion()
        {
            var info = _database.Connection;
            SqlDirectQueryExecutor.ExecuteNonQuery(info, "CREATE TABLE DatabaseInformation (Name VARCHAR(255) NOT NULL, Value TEXT)");
            PropertyManager.SetProperty("DBType", EDBType.DeployDb.ToString(), info);
            PropertyManager.SetProperty("DBVersion", DBVersion.DeployDBVersion, info);

            // Check passes while the stored DBVersion equals DeployDBVersion, and GetCurrentDBType
            // returns the DBType written just before.
            DBVersion.Check(info);
            Assert.Equal(EDBType.DeployDb, DBVersion.GetCurrentDBType(info));

            // Overwriting DBVersion with a different value makes the same Check throw
            // DbVersionException.
            PropertyManager.SetProperty("DBVersion", "6.0.0.1", info);
            Assert.Throws<DbVersionException>(() => DBVersion.Check(info));
        }

        [Fact]
        public void ADatabaseNewerThanTheProductIsReportedAsNewer()
        {
            var info = _database.Connection;
            ConnectionManager.CreateInsightTableNameTable(info, null);
            SqlDirectQueryExecutor.ExecuteNonQuery(info, "CREATE TABLE DatabaseInformation (Name VARCHAR(255) NOT NULL, Value TEXT)");
            PropertyManager.SetProperty("DBType", EDBType.DeployDb.ToString(), info);
            PropertyManager.SetProperty("DBVersion", "6.2.0.961", info);

            // A stored version the product treats as later than its own makes CompareVersions
            // throw NewerDbException, not the general version exception.
            Assert.Throws<NewerDbException>(() => DBVersion.CompareVersions(info));
        }

        [Fact]
        public void AReaderOnTheCallersTransactionLeavesThatTransactionToTheCaller()
        {
            var info = _database.Connection;
            SqlDirectQueryExecutor.ExecuteNonQuery(info, "CREATE TABLE items (id INT NOT NULL)");
            using (var connection = ConnectionManager.GetDBConnection(info))
            {
                ConnectionManager.OpenConnection(connection, info);
                // The insert and the reader both receive the caller's transaction, so the reader
                // sees the uncommitted row. Commit runs only after the reader has been disposed.
                using (var transaction = connection.BeginTransaction())
                {
                    SqlDirectQueryExecutor.ExecuteNonQuery(info, "INSERT INTO items VALUES (1)", transaction);
                    using (var reader = info.ExecuteReader(new SqlSelect("items", "id"), transaction))
                        Assert.True(reader.Read());
                    transaction.Commit();
                }
            }
            // Scalar runs outside the transaction, so the row is counted only if the caller's
            // commit took effect after the reader was done with the transaction.
            Assert.Equal(1L, Convert.ToInt64(_database.Scalar("SELECT COUNT(*) FROM items")));
        }

        [Fact]
        public void AWrongPasswordFailsWithTheProductsErrorAfterItsTries()
        {
            // The bad connection string is the test server's string with its password swapped,
            // plus this test's database name appended.
            var bad = new ConnectionInformation("MySql 5", "cn", TestDatabase.Server.Replace("Pwd=insight", "Pwd=wrong") + "Database=" + _database.Name + ";")
            {
                TriesCount = 3,
                TimeBetweenTries = 1
            };
            var watch = Stopwatch.StartNew();
            // The failure must surface as the product's own IxbeDorDBException rather than the
            // driver's exception type.
            Assert.Throws<IxbeDorDBException>(() =>
            {
                using (var connection = ConnectionManager.GetDBConnection(bad))
                    ConnectionManager.OpenConnection(connection, bad);
            });
            // Three tries with one second between them leave two waits (3 tries → 2 gaps × 1 s),
            // so two seconds is the least the whole attempt can take.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(2), "three tries one second apart");
        }

        [Fact]
        public void BytesAndCharsReadThroughTheBridgeFillTheCallersBuffer()
        {
            // The bridge port comes from the test configuration and is handed to the service both
            // as its port and as its BridgeServicePort setting.
            var port = ConfigurationManager.AppSettings["BridgeServicePort"];
            // The hex literal stores the bytes 1, 2, 3 and the name holds three characters, so
            // each read exactly fills a three-element buffer.
            TestDatabase.Execute("CREATE TABLE files (Data BLOB, Name VARCHAR(10)); INSERT INTO files VALUES (x'010203', 'abc')", _database.ConnectionString);
            var info = _database.Connection;
            // UseProxy sends the reader's calls through the bridge service started below instead
            // of a direct driver connection.
            info.UseProxy = true;

            // The using blocks dispose in reverse order, so the reader is closed before the bridge
            // service is stopped.
            using (new MonoService("Ixbedor.Insight.BridgeService.exe", int.Parse(port), "BridgeServicePort", port))
            using (var reader = info.ExecuteReaderDirect(new SqlSelect("files", "Data", "Name")))
            {
                Assert.True(reader.Read());
                var bytes = new byte[3];
                var chars = new char[3];
                // GetBytes returns the count of bytes copied: three, starting at offset zero.
                Assert.Equal(3L, reader.GetBytes(0, 0, bytes, 0, 3));
                // The wrappers this side dropped are finalized, as a collection may do at any time.
                GC.Collect();
                // Both buffers are compared only after the collection, so a buffer that lost its
                // contents when a wrapper was finalized would show up in the comparisons below.
                GC.WaitForPendingFinalizers();
                Assert.Equal(3L, reader.GetChars(1, 0, chars, 0, 3));
                Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
                Assert.Equal("abc", new string(chars));
            }
        }
    }
}
