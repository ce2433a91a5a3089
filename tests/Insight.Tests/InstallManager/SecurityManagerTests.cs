/*
 * Checks that SecurityManager.ChangeKey re-encrypts stored connection strings under a newly
 * generated key, in single-tenant and multi-tenant installs. Each test first generates a key file
 * and then builds MySQL test databases whose saved connections are encrypted under that key. It
 * points the shared InstallationModel at the administration storage and calls ChangeKey. Finally
 * it compares the stored ciphertexts with CryptoManager.Crypt run under the new key read from the
 * key file. The constructor enables a custom key under the temp install directory. Dispose removes
 * the key, its backup and every database, and resets the singleton's flags for the other classes
 * in the collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.Repository;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Model;
using Xunit;

namespace Insight.Tests.InstallManager
{
    [Collection("InstallationModel")]
    public class SecurityManagerTests : IDisposable
    {
        /// <summary>
        /// This plain connection string is saved as "sales" in every administration database; only
        /// its encrypted form is ever stored.
        /// </summary>
        private const string Sales = "Server=127.0.0.1;Uid=insight;Pwd=insight;Database=sales;";
        private readonly TestDatabase _database = new TestDatabase();
        /// <summary>
        /// Two tenants make sure ChangeKey re-encrypts each tenant and not only the first one.
        /// </summary>
        private readonly TestDatabase[] _tenants = { new TestDatabase(), new TestDatabase() };
        /// <summary>
        /// This database gets only the Repository tables; it serves as the metadata connection of
        /// the first tenant's project.
        /// </summary>
        private readonly TestDatabase _meta = new TestDatabase();
        private readonly InstallationModel _model = InstallationModel.Instance;

        public SecurityManagerTests()
        {
            // The installer's settings with a custom key (after the databases: a TestDatabase registers the file settings).
            GlobalServiceProvider.RegisterService<ISettingsManager>(new InstallManagerSettings());
            // With CustomKey on, the key is kept in the file at KeyFilePath, which the tests read
            // directly.
            _model.CustomKey = true;
            _model.InstallDirectory = Path.GetTempPath();
            // GenerateKey writes into this folder, so the folder has to exist first.
            Directory.CreateDirectory(Path.GetDirectoryName(_model.KeyFilePath));
        }

        public void Dispose()
        {
            // The .bak file holds the previous key after ChangeKey, so both files are removed for
            // the next test.
            File.Delete(_model.KeyFilePath);
            File.Delete(Path.ChangeExtension(_model.KeyFilePath, "bak"));
            // Both flags are reset because the singleton outlives this class and other classes in
            // the collection read it.
            _model.CustomKey = false;
            _model.MultiTenant = false;
            _database.Dispose();
            foreach (var tenant in _tenants)
                tenant.Dispose();
            _meta.Dispose();
        }

        /// <summary>An administration database (029's tables) holding a stored connection.</summary>
        private static void CreateAdminDatabase(TestDatabase database)
        {
            foreach (var file in new[] { "Admin.sql", "Repository.sql" })
                TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", file)), database.ConnectionString);
            // Saving the Connection document stores Sales encrypted under the current key, so
            // GenerateKey must run before this helper is called.
            new InsightDirectDocumentStorage(database.Connection).SaveDocument(new Connection(Guid.NewGuid(), Guid.Empty, "sales", new List<ConnectionContainerWithId> { new ConnectionContainerWithId(Guid.NewGuid(), new ConnectionInformation("MySql 5", "cn", Sales)) }), new AdministratorUser());
        }

        /// <summary>
        /// The key file holds Base64 text, while Crypt takes the raw key bytes.
        /// </summary>
        private static string Crypt(string text, string key) => CryptoManager.Crypt(text, Convert.FromBase64String(key));

        [Fact]
        public void ChangeKeyReencryptsAStoredConnectionUnderANewKey()
        {
            SecurityManager.GenerateKey();
            var firstKey = File.ReadAllText(_model.KeyFilePath);
            CreateAdminDatabase(_database);
            _model.MultiTenant = false;
            _model.DBSetting.AuthConnectionInfo = new InsightDirectDocumentStorage(_database.Connection);
            // Before the change, the stored ciphertext must match the first key; this proves that
            // the later match comes from re-encryption.
            Assert.Equal(Crypt(Sales, firstKey), _database.Scalar("SELECT CONNECTIONSTRING FROM PROJECTDBCONNECTIONS"));

            SecurityManager.ChangeKey();

            var newKey = File.ReadAllText(_model.KeyFilePath);
            Assert.NotEqual(firstKey, newKey);
            // ChangeKey keeps the old key beside the key file with a .bak extension.
            Assert.Equal(firstKey, File.ReadAllText(Path.ChangeExtension(_model.KeyFilePath, "bak")));
            Assert.Equal(Crypt(Sales, newKey), _database.Scalar("SELECT CONNECTIONSTRING FROM PROJECTDBCONNECTIONS"));
        }

        [Fact]
        public void ChangeKeyReencryptsEveryTenantsConnectionsAndTheTenantsList()
        {
            SecurityManager.GenerateKey();
            var firstKey = File.ReadAllText(_model.KeyFilePath);
            // The tenants' list as the multi-tenant install creates it; two tenants with their administration
            // databases, the first with a project.
            ConnectionManager.CreateMultiTenantDBFromScript(_database.Connection, _database.Name, false);
            DBVersionUpdater.SimpleUpdateMultiTenantBase(_database.Connection);
            var tenants = new MultiTenancyRepository(_database.Connection, false, null);
            foreach (var tenant in _tenants)
            {
                CreateAdminDatabase(tenant);
                // Each Tenant document records that tenant's connection, which is checked
                // afterwards inside the stored document data.
                tenants.SaveDocument(new Tenant(tenant.Name, tenant.Connection) { IsActive = true }, new AdministratorUser());
            }
            TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", "Repository.sql")), _meta.ConnectionString);
            new InsightDirectDocumentStorage(_tenants[0].Connection).SaveDocument(new ProjectDefinition(Guid.NewGuid(), "project") { MetaConnection = _meta.Connection }, new AdministratorUser());
            _model.MultiTenant = true;
            // The administration storage here is the tenants' list, so the test expects ChangeKey
            // to reach every tenant's database through it.
            _model.DBSetting.AuthConnectionInfo = DbConnectionManager.GetInsightStorage(_database.Connection);

            SecurityManager.ChangeKey();

            var newKey = File.ReadAllText(_model.KeyFilePath);
            Assert.NotEqual(firstKey, newKey);
            // The project's metadata connection, held in the first tenant's database, must also be
            // re-encrypted.
            Assert.Equal(Crypt(_meta.ConnectionString, newKey), _tenants[0].Scalar("SELECT CONNECTIONSTRING FROM PROJECTDBCONNECTIONS WHERE NAME = 'project'"));
            foreach (var tenant in _tenants)
            {
                Assert.Equal(Crypt(Sales, newKey), tenant.Scalar("SELECT CONNECTIONSTRING FROM PROJECTDBCONNECTIONS WHERE NAME = 'sales'"));
                // The tenant's administration database as the tenants' list keeps it.
                Assert.Contains(Crypt(tenant.ConnectionString, newKey), (string)_database.Scalar(
                    "SELECT CONVERT(DOCUMENTDATA USING utf8mb4) FROM TBLDOCUMENT WHERE DOCUMENTCATEGORY = 'Tenant' AND DOCUMENTNAME = '" + tenant.Name + "'"));
            }
        }
    }
}
