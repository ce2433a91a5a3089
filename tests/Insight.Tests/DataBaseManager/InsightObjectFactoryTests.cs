/*
 * Runs InsightObjectFactory and LoginLog against an admin database that the constructor builds and
 * Dispose drops. xUnit makes a new instance for each test, so every test gets its own database.
 * The first test saves through one cache and reads back through a second one opened on the same
 * database. The second test counts failed logins for each pair of login and address.
 */
using System;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.Storage.Repository;
using Xunit;

namespace Insight.Tests.DataBaseManager
{
    public class InsightObjectFactoryTests : IDisposable
    {
        /// <summary>
        /// This is a new database for each test instance, so saved users and login failures do not
        /// carry over between tests.
        /// </summary>
        private readonly TestDatabase _database = new TestDatabase();
        private readonly InsightServiceCache _cache;

        public InsightObjectFactoryTests()
        {
            // The admin database as the service makes it: the shipped script, then the updater.
            ConnectionManager.CreateInsightDBFromScript(_database.Connection, _database.Name, false);
            // The updater runs after the script has made the base schema, and the cache is built
            // only once both have finished.
            DBVersionUpdater.SimpleUpdateInsightBase(_database.Connection);
            _cache = new InsightServiceCache(new InsightDirectDocumentStorage(_database.Connection));
        }

        public void Dispose()
        {
            // The cache is disposed before the database it reads from is dropped.
            _cache.Dispose();
            _database.Dispose();
        }

        [Fact]
        public void AUserWithARoleIsSavedAndLoadedBack()
        {
            var admin = new AdministratorUser();
            var role = new Role { Id = Guid.NewGuid(), Name = "Analysts" };
            role.AccessRights.Add("dashboard-1", 2);
            var user = new InsightUser(Guid.NewGuid(), "jdoe", "John Doe", "jdoe@example.com", "secret", true, default(EPasswordChangeFrequency), DateTime.Now, false);
            user.UserRoles.Add(role.Id);
            // The role is saved before the user whose UserRoles lists its Id.
            InsightObjectFactory.Save(admin, _cache, role);
            InsightObjectFactory.Save(admin, _cache, user);

            using (var reader = new InsightServiceCache(new InsightDirectDocumentStorage(_database.Connection)))
            {
                var loaded = InsightObjectFactory.GetById<InsightUser>(admin, reader, user.Id);
                Assert.Equal("jdoe", loaded.Login);
                // Assert.Single also checks that the user came back with exactly one role.
                Assert.Equal("Analysts", InsightObjectFactory.GetObjectName<Role>(admin, reader, Assert.Single(loaded.UserRoles)));
                Assert.Equal(2, InsightObjectFactory.GetById<Role>(admin, reader, role.Id).AccessRights["dashboard-1"]);
            }
        }

        [Fact]
        public void RepeatedBadLoginsBlockTheLoginFromThatAddress()
        {
            // App.config: 3 failures within 10 minutes block the login for 15 minutes.
            LoginLog.Log(_cache, "jdoe", "127.0.0.1", false, "Wrong password");
            LoginLog.Log(_cache, "jdoe", "127.0.0.1", false, "Wrong password");
            // Two failures stay below the limit of three, so the login is still allowed.
            Assert.True(LoginLog.Allow(_cache, "jdoe", "127.0.0.1"));

            LoginLog.Log(_cache, "jdoe", "127.0.0.1", false, "Wrong password");
            // The third failure blocks only this pair of login and address. The same login from
            // another address is still let in, as the next line shows.
            Assert.False(LoginLog.Allow(_cache, "jdoe", "127.0.0.1"));
            Assert.True(LoginLog.Allow(_cache, "jdoe", "127.0.0.2"));
        }
    }
}
