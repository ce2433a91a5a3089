/*
 * Starts the data service once for the test class through an xUnit class fixture. Its admin
 * database is seeded with two roles, one with the Administration right and one without, and with
 * one user in each role. The test logs both users into the Admin application: the first gets a
 * session Id, and the second is refused with a UserRightsException fault and a fixed message.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using Xunit;

namespace Insight.Tests.DataService
{
    /// <summary>
    /// The data service started on an admin database that holds two users who are not administrators: one in a role
    /// with the Administration right, one in a role without it.
    /// </summary>
    public sealed class RolesSite : IDisposable
    {
        public RolesSite()
        {
            // The callback is given the admin database and seeds it with the roles and users.
            Service = new DataServiceSite(admin =>
            {
                // Updates the admin schema first, so the role and user documents can be saved.
                DBVersionUpdater.SimpleUpdateInsightBase(admin.Connection);
                using (var storage = new IxbeDor.Insight.Storage.Repository.InsightDirectDocumentStorage(admin.Connection))
                {
                    // The flag is part of both the role name and the login, which gives userTrue
                    // and userFalse, the logins the test uses.
                    foreach (var administration in new[] { true, false })
                    {
                        var role = new Role { Id = Guid.NewGuid(), Name = "administration " + administration, ApplicationRights = new ApplicationRights { Administration = administration } };
                        storage.SaveDocument(role, new AdministratorUser());
                        // The Id is created first because GetHash takes it together with the
                        // password.
                        var id = Guid.NewGuid();
                        // The user is stored with the hash of secret, the password the test logs
                        // in with, and belongs only to the role just saved.
                        var user = new InsightUser(id, "user" + administration, "user" + administration, "", CryptoManager.GetHash("secret", id, 0), false, EPasswordChangeFrequency.NoPolicy, DateTime.Now, false)
                            { UserRoles = new List<Guid> { role.Id } };
                        storage.SaveDocument(user, new AdministratorUser());
                    }
                }
            });
        }

        public DataServiceSite Service { get; }

        /// <summary>
        /// Disposing the fixture disposes the service once, after all the tests of the class.
        /// </summary>
        public void Dispose() => Service.Dispose();
    }

    public class ApplicationRightsTests : IClassFixture<RolesSite>
    {
        private readonly RolesSite _site;

        /// <summary>
        /// xUnit injects the single RolesSite instance shared by the class.
        /// </summary>
        public ApplicationRightsTests(RolesSite site) => _site = site;

        [Fact]
        public void OnlyARoleWithTheAdministrationRightLetsAUserIntoTheAdminApplication()
        {
            var client = _site.Service.Client();

            // A non-empty session Id shows the login got past the rights check.
            Assert.NotEqual(Guid.Empty, client.Login(EApplicationType.Admin, "userTrue", "secret"));
            // The refusal arrives as a typed WCF fault, and its Message is compared in full.
            var refused = Assert.Throws<FaultException<UserRightsException>>(() => client.Login(EApplicationType.Admin, "userFalse", "secret"));
            Assert.Equal("User doesn't have access rights to application Admin", refused.Message);
        }
    }
}
