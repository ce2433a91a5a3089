using System;
using System.IO;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.Storage.Repository;
using Xunit;

namespace Insight.Tests.Storage
{
    public class InsightObjectRepositoryTests : IDisposable
    {
        private readonly TestDatabase _database = new TestDatabase();

        public InsightObjectRepositoryTests()
        {
            // The admin database: its own tables, then the document tables it also holds.
            foreach (var file in new[] { "Admin.sql", "Repository.sql" })
                TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", file)), _database.ConnectionString);
        }

        public void Dispose() => _database.Dispose();

        [Fact]
        public void UsersAndRolesAreSavedAndLoadedThroughTheirRepositories()
        {
            var admin = new User { ID = Guid.NewGuid().ToString(), Name = "admin" };
            var role = new Role { Id = Guid.NewGuid(), Name = "Analysts", Priority = 3 };
            role.AccessRights.Add("dashboard-1", 2);
            role.ApplicationRights.Studio = true;
            var user = new InsightUser(Guid.NewGuid(), "jdoe", "John Doe", "jdoe@example.com", "secret", true, default(EPasswordChangeFrequency), DateTime.Now, false);
            user.UserRoles.Add(role.Id);

            var storage = new InsightDirectDocumentStorage(_database.Connection);
            storage.SaveDocument(role, admin);
            storage.SaveDocument(user, admin);

            var reader = new InsightDirectDocumentStorage(_database.Connection);
            var loadedRole = reader.LoadDocument<Role>(role.Id);
            Assert.Equal("Analysts", loadedRole.Name);
            Assert.Equal(2, loadedRole.AccessRights["dashboard-1"]);
            Assert.True(loadedRole.ApplicationRights.Studio);
            var loadedUser = reader.LoadDocument<InsightUser>(user.Id);
            Assert.Equal("jdoe", loadedUser.Login);
            Assert.Equal(new[] { role.Id }, loadedUser.UserRoles);
        }
    }
}
