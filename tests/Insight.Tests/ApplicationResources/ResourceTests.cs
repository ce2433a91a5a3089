/*
 * Checks that Resource gives its English strings, that an unknown culture name in the
 * CurrentCulture setting makes Resource.TryToInitialize fail with CultureNotFoundException, and
 * that FileDataProvider replaces a file's content on save. The culture check runs in a new
 * AppDomain with a temporary config file, where CultureProbe calls the initializer and returns
 * only the exception's type name.
 */
using System;
using System.IO;
using IxbeDor.Insight.ApplicationResources;
using Xunit;

namespace Insight.Tests.ApplicationResources
{
    public class ResourceTests
    {
        [Fact]
        public void StringsLoadAndFollowTheCurrentCultureSetting()
        {
            Assert.Equal("Data", Resource.Data);
            Assert.Equal("Started execution at {0}", Resource.BeginExecuteExecutionPlan);

            // A culture name the framework doesn't know makes the setting fail at initialization.
            var config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"CurrentCulture\" value=\"no-such-culture-xx\" /></appSettings></configuration>");
            // The setting is read from the new domain's own config file, so the test domain's
            // settings stay as they are.
            var domain = AppDomain.CreateDomain("culture", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = config
            });
            try
            {
                var probe = (CultureProbe)domain.CreateInstanceAndUnwrap(typeof(CultureProbe).Assembly.FullName, typeof(CultureProbe).FullName);
                var error = probe.Initialize();
                Assert.Equal(typeof(System.Globalization.CultureNotFoundException).Name, error);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        [Fact]
        public void FileDataProviderSavesAndOpensAFile()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                FileDataProvider.SaveFile(path, new byte[] { 1, 2, 3 });
                // A shorter second save must leave exactly 7, 8; writing over 1, 2, 3 in place
                // would leave 7, 8, 3.
                FileDataProvider.SaveFile(path, new byte[] { 7, 8 });
                Assert.Equal(new byte[] { 7, 8 }, FileDataProvider.OpenFile(path));
            }
            finally
            {
                File.Delete(path);
            }
            Assert.Throws<FileNotFoundException>(() => FileDataProvider.OpenFile(path));
        }

        public class CultureProbe : MarshalByRefObject
        {
            public string Initialize()
            {
                try
                {
                    Resource.TryToInitialize();
                    return null;
                }
                catch (Exception ex)
                {
                    // The failure may arrive wrapped in another exception, so the inner
                    // exception's type is reported when there is one.
                    return (ex.InnerException ?? ex).GetType().Name;
                }
            }
        }
    }
}
