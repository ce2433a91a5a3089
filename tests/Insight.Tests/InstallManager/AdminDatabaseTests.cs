using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseUpdater.Core;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Helpers;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Model.SQLSettings;
using Xunit;

namespace Insight.Tests.InstallManager
{
    /// <summary>
    /// The installer's database steps (InstallProgress.SqlWorkerDoWork) on MariaDB: the model holds
    /// the MySQL settings page's values, the settings are the installer's own.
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
        }

        public void Dispose() => TestDatabase.Execute("DROP DATABASE IF EXISTS `" + _name + "`");

        [Fact]
        public void TheAdministrationDatabaseIsCreatedAndUpdatedFromTheSettingsPage()
        {
            var info = DbConnectionManager.GetConnectionInformation(false);
            Assert.Equal("Server=127.0.0.1;Uid=insight;Pwd=insight;Database=" + _name + ";", info.ConnectionString);
            // InstallPage: a database that isn't there yet gives no storage.
            Assert.False(DbConnectionManager.CheckDbExist(info));
            Assert.Null(DbConnectionManager.GetInsightStorage(info));

            ConnectionManager.CreateInsightDBFromScript(info, _model.DBSetting.AuthDBName, true);

            Assert.True(DbConnectionManager.CheckDbExist(info));
            Assert.Equal("InsightDb", PropertyManager.GetProperty("DBType", info));
            DBVersionUpdater.SimpleUpdateInsightBase(info, new EmptyProcessingCallBack());

            Assert.Equal(DBVersion.InsightDBVersion, PropertyManager.GetProperty("DBVersion", info));
            Assert.NotNull(DbConnectionManager.GetInsightStorage(info));
        }
    }
}
