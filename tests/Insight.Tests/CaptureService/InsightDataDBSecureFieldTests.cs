using System;
using System.IO;
using IxbeDor.Insight.Common;
using PADService;
using Xunit;

namespace Insight.Tests.CaptureService
{
    /// <summary>
    /// The listener's dictionary of secure fields (InsightDataDBSecureField, FieldDictionary in the InsightData
    /// database), read in a domain whose config names the InsightData database as the listener's web.config does.
    /// </summary>
    public class InsightDataDBSecureFieldTests
    {
        [Fact]
        public void AFieldNamedInOtherLetterCaseThanItsSecureDictionaryEntryIsSecure()
        {
            using (var data = new TestDatabase())
            {
                TestDatabase.Execute(File.ReadAllText(Path.Combine(ListenerTests.Root, "039_PADService/Schema/MySql/InsightData.sql")), data.ConnectionString);
                TestDatabase.Execute("INSERT INTO FieldDictionary (FieldName, MakeSecure) VALUES ('SSN', 1)", data.ConnectionString);
                var config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
                File.WriteAllText(config, "<configuration><appSettings><add key=\"InsightDataDBConnectionString\" value=\"" + data.ConnectionString +
                    "AutoEnlist=false;\" /><add key=\"InsightDataDBName\" value=\"MySql 5\" /><add key=\"InsightDataDBProviderName\" value=\"cn\" /></appSettings></configuration>");
                var domain = AppDomain.CreateDomain("data", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                try
                {
                    var probe = (SecureFieldProbe)domain.CreateInstanceAndUnwrap(typeof(SecureFieldProbe).Assembly.FullName, typeof(SecureFieldProbe).FullName);
                    Assert.True(probe.IsSecure("ssn"));
                }
                finally
                {
                    AppDomain.Unload(domain);
                    File.Delete(config);
                }
            }
        }

        public class SecureFieldProbe : MarshalByRefObject
        {
            /// <summary>As the listener does: settings come from the config file, the dictionary is loaded at its start.</summary>
            public bool IsSecure(string fieldName)
            {
                GlobalServiceProvider.RegisterService<ISettingsManager>(new FileConfigurationSettingsManager());
                InsightDataDBSecureField.Load();
                return InsightDataDBSecureField.IsSecure(new Field { FieldName = fieldName });
            }
        }
    }
}
