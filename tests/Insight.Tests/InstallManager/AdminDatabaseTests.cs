using System;
using System.IO;
using System.Linq;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.StylesAndThemes;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager.CommonInsightSettings;
using IxbeDor.Insight.Storage.Repository;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Model.SQLSettings;
using Xunit;

namespace Insight.Tests.InstallManager
{
    /// <summary>
    /// The installer's database step (InstallProgress.StartInstallation and SqlWorkerDoWork) for a new
    /// install on MariaDB: the model holds the MySQL settings page's values, the settings are the
    /// installer's own.
    /// </summary>
    [Collection("InstallationModel")]
    public class AdminDatabaseTests : IDisposable
    {
        private readonly InstallationModel _model = InstallationModel.Instance;
        private readonly string _name = "insight_im_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public AdminDatabaseTests()
        {
            GlobalServiceProvider.RegisterService<ISettingsManager>(new InstallManagerSettings());
            _model.ConnectionType = SQLTypeEnum.SQLServerTypes.MySQL;
            _model.DBSetting = new InsightMySQLSettings { ServerName = "127.0.0.1", User = "insight", Password = "insight", AuthDBName = _name };
            _model.MultiTenant = true;
        }

        public void Dispose()
        {
            _model.MultiTenant = false;
            TestDatabase.Execute("DROP DATABASE IF EXISTS `" + _name + "`");
        }

        [Fact]
        public void ANewMultiTenantInstallCreatesTheTenantsDatabaseAndUpdatesIt()
        {
            // StartInstallation: the connection the update and config steps use.
            var authConInfo = DbConnectionManager.GetConnectionInformation(false);
            Assert.Equal("Server=127.0.0.1;Uid=insight;Pwd=insight;Database=" + _name + ";", authConInfo.ConnectionString);

            // SqlWorkerDoWork: create the database from the script, then update it.
            ConnectionManager.CreateMultiTenantDBFromScript(DbConnectionManager.GetConnectionInformation(false), _model.DBSetting.AuthDBName, true);
            DBVersionUpdater.SimpleUpdateMultiTenantBase(authConInfo, new EmptyProcessingCallBack());

            // The type and version the install page accepts for multi-tenant mode, and the update's default
            // database server: this server, without a database.
            Assert.Equal(DBVersion.MultiTenantDBVersion, DBVersion.GetCurrentVersion(authConInfo, out var type));
            Assert.Equal(EDBType.MultiTenantDb, type);
            var server = Assert.Single(new MultiTenancyRepository(authConInfo, false, null).GetAllDocuments<DatabaseServer>());
            Assert.Equal("MySql 5", server.Connection.DatabaseTypeName);
            Assert.DoesNotContain(_name, server.Connection.ConnectionString);
            Assert.Contains("127.0.0.1", server.Connection.ConnectionString);
        }

        [Fact]
        public void ANewSingleTenantInstallStoresTheDefaultThemeOnce()
        {
            _model.MultiTenant = false;
            var authConInfo = DbConnectionManager.GetConnectionInformation(false);

            // SqlWorkerDoWork: create the database and the storage the themes step uses, update it, then
            // load the default themes; a second install over the same database stores none. InstallProgress
            // is a WPF page that Mono can't load: the themes are loaded as 016's DashboardThemeHelper does it,
            // from the same file beside the program.
            ConnectionManager.CreateInsightDBFromScript(DbConnectionManager.GetConnectionInformation(false), _model.DBSetting.AuthDBName, true);
            _model.DBSetting.AuthConnectionInfo = new InsightDirectDocumentStorage(DbConnectionManager.GetConnectionInformation(false));
            DBVersionUpdater.SimpleUpdateInsightBase(authConInfo, new EmptyProcessingCallBack());
            DashboardThemeHelper.LoadDefaultThemes(_model.DBSetting.AuthConnectionInfo, new AdministratorUser());
            DashboardThemeHelper.LoadDefaultThemes(new InsightDirectDocumentStorage(authConInfo), new AdministratorUser());

            var theme = Assert.Single(new InsightDirectDocumentStorage(authConInfo).GetAllDocuments<DashboardTheme>());
            Assert.True(theme.IsDefault);
        }
    }
}
