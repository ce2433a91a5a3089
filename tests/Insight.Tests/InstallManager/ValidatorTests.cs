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
    }
}
