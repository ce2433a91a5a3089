/*
 * Checks against a real MySQL database that the SQL DBManager builds to rename an index works when
 * it is run.
 */
using System;
using IxbeDor.Insight.DBCore;
using Xunit;

namespace Insight.Tests.DBCore
{
    public class MySqlSettingsTests : IDisposable
    {
        private readonly TestDatabase _database = new TestDatabase();

        public void Dispose() => _database.Dispose();

        [Fact]
        public void TheRenameIndexQueryKeepsTheIndexUnderItsNewName()
        {
            TestDatabase.Execute("CREATE TABLE Sales (Region VARCHAR(20), INDEX ix_old (Region))", _database.ConnectionString);

            // The table name is passed already back-quoted. GROUP_CONCAT over all of the table's
            // index names must give only ix_new, so ix_old is gone.
            TestDatabase.Execute(DBManager.GetRenameIndexQuery("ix_old", "ix_new", "`Sales`", _database.Connection), _database.ConnectionString);

            Assert.Equal("ix_new", _database.Scalar("SELECT GROUP_CONCAT(INDEX_NAME) FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'Sales'"));
        }
    }
}
