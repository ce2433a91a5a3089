using System;
using System.Collections.Generic;
using System.IO;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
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
        private readonly TestDatabase _database = new TestDatabase();
        private readonly InstallationModel _model = InstallationModel.Instance;

        public SecurityManagerTests()
        {
            // An administration database (029's tables) and the installer's settings with a custom key.
            foreach (var file in new[] { "Admin.sql", "Repository.sql" })
                TestDatabase.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "MySql", file)), _database.ConnectionString);
            GlobalServiceProvider.RegisterService<ISettingsManager>(new InstallManagerSettings());
            _model.MultiTenant = false;
            _model.CustomKey = true;
            _model.InstallDirectory = Path.GetTempPath();
            Directory.CreateDirectory(Path.GetDirectoryName(_model.KeyFilePath));
        }

        public void Dispose()
        {
            File.Delete(_model.KeyFilePath);
            File.Delete(Path.ChangeExtension(_model.KeyFilePath, "bak"));
            _model.CustomKey = false;
            _database.Dispose();
        }

        [Fact]
        public void ChangeKeyReencryptsAStoredConnectionUnderANewKey()
        {
            SecurityManager.GenerateKey();
            var firstKey = File.ReadAllText(_model.KeyFilePath);
            var storage = new InsightDirectDocumentStorage(_database.Connection);
            _model.DBSetting.AuthConnectionInfo = storage;
            const string sales = "Server=127.0.0.1;Uid=insight;Pwd=insight;Database=sales;";
            storage.SaveDocument(new Connection(Guid.NewGuid(), Guid.Empty, "sales", new List<ConnectionContainerWithId> { new ConnectionContainerWithId(Guid.NewGuid(), new ConnectionInformation("MySql 5", "cn", sales)) }), new AdministratorUser());
            Assert.Equal(CryptoManager.Crypt(sales, Convert.FromBase64String(firstKey)), _database.Scalar("SELECT CONNECTIONSTRING FROM PROJECTDBCONNECTIONS"));

            SecurityManager.ChangeKey();

            var newKey = File.ReadAllText(_model.KeyFilePath);
            Assert.NotEqual(firstKey, newKey);
            Assert.Equal(firstKey, File.ReadAllText(Path.ChangeExtension(_model.KeyFilePath, "bak")));
            Assert.Equal(CryptoManager.Crypt(sales, Convert.FromBase64String(newKey)), _database.Scalar("SELECT CONNECTIONSTRING FROM PROJECTDBCONNECTIONS"));
        }
    }
}
