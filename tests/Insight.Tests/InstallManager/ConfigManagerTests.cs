/*
 * Checks that ConfigManager.ChangeConfig turns a data service Web.config left by a multi-tenant
 * install into a single-tenant one. The test writes an old Web.config into a temporary folder and
 * gives the shared InstallationModel a plain HTTP address. It then calls ChangeConfig and reads
 * the file back with XPath. Each test instance gets its own folder, created with a WcfDataService
 * subfolder by the constructor and deleted with its contents by Dispose. Classes in the shared
 * "InstallationModel" collection do not run in parallel, so the changes to the singleton do not
 * race.
 */
using System;
using System.IO;
using System.Xml;
using IxbeDor.Insight.DBCore;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Model;
using Xunit;

namespace Insight.Tests.InstallManager
{
    [Collection("InstallationModel")]
    public class ConfigManagerTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no hyphens) makes the folder name unique, so
        /// parallel or leftover runs do not collide.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "im-config-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The subfolder must exist before the Web.Config is written into it, or File.WriteAllText
        /// throws DirectoryNotFoundException.
        /// </summary>
        public ConfigManagerTests() => Directory.CreateDirectory(Path.Combine(_dir, "WcfDataService"));

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ChangeConfigRewritesTheDataServicesWebConfig()
        {
            // The data service's Web.config as an earlier multi-tenant install left it.
            var path = Path.Combine(_dir, @"WcfDataService\Web.Config");
            // The stale values are the TenantAdmin keys, an old DataServiceUrl, an empty
            // HtmlServiceUrl, Debug true and Transport security on webBinding; each one is checked
            // afterwards to confirm it was replaced or removed.
            File.WriteAllText(path, @"<configuration><appSettings>
<add key='Insight.TenantAdmin.MasterDBConnectionString' value='old' />
<add key='Insight.TenantAdmin.MasterDBName' value='MS SQL Server' />
<add key='Insight.TenantAdmin.MasterDBProviderName' value='sql' />
<add key='DataServiceUrl' value='http://old/WcfDataService/DataService.svc' />
<add key='HtmlServiceUrl' value='' /><add key='Debug' value='true' />
</appSettings><system.serviceModel><bindings><basicHttpBinding><binding name='webBinding'><security mode='Transport' /></binding></basicHttpBinding></bindings></system.serviceModel></configuration>");
            var web = InstallationModel.Instance.WebDirectoryContext;
            web.ComputerName = "127.0.0.1";
            web.Port = 8080;
            web.UseSSL = false;
            web.UseRemoteWcf = false;
            var info = new ConnectionInformation("MySql 5", "cn", "Server=127.0.0.1;Uid=insight;Pwd=insight;Database=insight_admin;");

            // As the installer calls it for a single-tenant Db install.
            ConfigManager.ChangeConfig(path, info, false, false, false);

            var doc = new XmlDocument();
            doc.Load(path);
            // Returns null when no add element carries the key, because ?. stops before
            // Attributes; that is how the removed TenantAdmin key is detected.
            string Setting(string key) => doc.SelectSingleNode("configuration/appSettings/add[@key='" + key + "']")?.Attributes["value"].Value;
            // The connection string is stored encrypted, so decrypting it must give back exactly
            // what was passed in.
            Assert.Equal(info.ConnectionString, CryptoManager.Decrypt(Setting("Insight.Admin.MasterDBConnectionString")));
            Assert.Equal("MySql 5", Setting("Insight.Admin.MasterDBName"));
            Assert.Equal("cn", Setting("Insight.Admin.MasterDBProviderName"));
            Assert.Null(Setting("Insight.TenantAdmin.MasterDBName"));
            Assert.Equal("http://127.0.0.1:8080/WcfDataService/DataService.svc", Setting("DataServiceUrl"));
            Assert.Equal("http://127.0.0.1:8080/WcfDataService/HtmlDataService.svc", Setting("HtmlServiceUrl"));
            Assert.Equal("false", Setting("Debug"));
            // With UseSSL false, the test expects the binding's Transport security to be switched
            // to None.
            Assert.Equal("None", doc.SelectSingleNode("//binding[@name='webBinding']/security").Attributes["mode"].Value);
            // The installer keeps the same connection in its own config for its next start.
            Assert.Equal(info.ConnectionString, ConfigManager.LoadConnectionInformation().ConnectionString);
        }
    }
}
