using System;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseUpdater.Core;
using Xunit;

namespace Insight.Tests.DatabaseUpdater
{
    public class DBVersionUpdaterTests : IDisposable
    {
        private readonly TestDatabase _database = new TestDatabase();

        public void Dispose() => _database.Dispose();

        [Fact]
        public void AdminDatabaseIsUpdatedToTheCurrentVersionOnceAsTheInstallerDoes()
        {
            // As the install manager: the admin tables from the shipped script, then the update.
            ConnectionManager.CreateInsightDBFromScript(_database.Connection, _database.Name, false);
            Assert.Equal("0", DBVersion.GetCurrentVersion(_database.Connection));

            Assert.True(DBVersionUpdater.SimpleUpdateInsightBase(_database.Connection));
            Assert.Equal(DBVersion.InsightDBVersion, DBVersion.GetCurrentVersion(_database.Connection));

            var tables = _database.Scalar("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()");
            Assert.False(DBVersionUpdater.SimpleUpdateInsightBase(_database.Connection));
            Assert.Equal(DBVersion.InsightDBVersion, DBVersion.GetCurrentVersion(_database.Connection));
            Assert.Equal(tables, _database.Scalar("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()"));
        }
    }
}
