using System.Collections.Generic;
using System.ComponentModel;
using Ixbedor.Insight.InstallManager.Model.SQLSettings;
using Xunit;

namespace Insight.Tests.InstallManager
{
    public class ValidatorTests
    {
        [Fact]
        public void AnEmptyServerNameIsRejectedAsTheSettingsPageBindsIt()
        {
            // The SQL settings page binds ServerName with ValidatesOnDataErrors: WPF asks the indexer.
            IDataErrorInfo settings = new InsightMySQLSettings { ServerName = " " };
            Assert.Equal("Server Name is required.", settings["ServerName"]);

            // Not typed yet (null) is no error; a database name with a dot is.
            var untouched = new InsightMySQLSettings { AuthDBName = "insight.admin" };
            Assert.Null(((IDataErrorInfo)untouched)["ServerName"]);
            Assert.Contains("is invalid", ((IDataErrorInfo)untouched)["AuthDBName"]);
        }

        [Fact]
        public void ASettingsPageHearsThatUseExistingDBChanged()
        {
            // WPF listens through INotifyPropertyChanged, which the settings class implements itself.
            var settings = new InsightMsSQLSettings();
            var heard = new List<string>();
            ((INotifyPropertyChanged)settings).PropertyChanged += (sender, e) => heard.Add(e.PropertyName);

            settings.UseExistingDB = false;

            Assert.Contains("UseExistingDB", heard);
        }
    }
}
