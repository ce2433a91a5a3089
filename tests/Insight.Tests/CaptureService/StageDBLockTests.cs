using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using MySql.Data.MySqlClient;
using PADService;
using Xunit;

namespace Insight.Tests.CaptureService
{
    /// <summary>
    /// The listeners' shared lock (StageDBLock, tblLock in the stage database), run in a domain whose config names the
    /// stage database as the listener's web.config does.
    /// </summary>
    public class StageDBLockTests
    {
        [Fact]
        public void AMachineDoesNotTakeALockThatAnotherMachineClaimedAfterItFoundTheLockFree()
        {
            using (var stage = new TestDatabase())
            {
                var config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
                File.WriteAllText(config, "<configuration><appSettings><add key=\"MasterDBConnectionString\" value=\"" + stage.ConnectionString +
                    "AutoEnlist=false;\" /><add key=\"MasterDBName\" value=\"MySql 5\" /><add key=\"MasterDBProviderName\" value=\"cn\" /></appSettings></configuration>");
                var domain = AppDomain.CreateDomain("stage", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                try
                {
                    var machine = (LockProbe)domain.CreateInstanceAndUnwrap(typeof(LockProbe).Assembly.FullName, typeof(LockProbe).FullName);
                    machine.Create("listener-a");
                    using (var other = new MySqlConnection(stage.ConnectionString))
                    {
                        // Another machine claims the free lock; its claim is not committed yet when this machine reads the lock.
                        other.Open();
                        var claim = other.BeginTransaction();
                        new MySqlCommand("UPDATE tblLock SET Machine = 'listener-b', Time = UTC_TIMESTAMP()", other, claim).ExecuteNonQuery();
                        var acquired = Task.Run(() => machine.Acquire());
                        for (var i = 0; i < 300 && !acquired.IsCompleted && Convert.ToInt64(stage.Scalar("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE DB = DATABASE() AND INFO LIKE 'UPDATE%'")) == 0; i++)
                            Thread.Sleep(100);
                        claim.Commit();
                        Assert.False(acquired.Result);
                    }
                    Assert.Equal("listener-b", stage.Scalar("SELECT Machine FROM tblLock"));
                }
                finally
                {
                    AppDomain.Unload(domain);
                    File.Delete(config);
                }
            }
        }

        public class LockProbe : MarshalByRefObject
        {
            public void Create(string machine)
            {
                // As the listener does at its start (Processor.InitExternalLibraries): settings come from the config file.
                GlobalServiceProvider.RegisterService<ISettingsManager>(new FileConfigurationSettingsManager());
                StageDB.MachineName = machine;
                StageDBLock.CreateIfNotExists();
            }

            /// <summary>A lock untouched for ten minutes counts as stale.</summary>
            public bool Acquire() => StageDBLock.Acquire(DateTime.UtcNow.AddMinutes(-10));
        }
    }
}
