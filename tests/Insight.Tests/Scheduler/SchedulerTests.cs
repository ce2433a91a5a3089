using System;
using System.Diagnostics;
using System.IO;
using Insight.Tests.CommLib;
using Xunit;

namespace Insight.Tests.Scheduler
{
    /// <summary>
    /// The scheduler service (027) under mono-service on a free port, its master database a
    /// TestDatabase holding ServerLog; the data-load program it runs is /bin/true (exit code 0).
    /// </summary>
    public class SchedulerTests : IDisposable
    {
        private readonly TestDatabase _master = new TestDatabase();
        private readonly int _port = AdapterManagementTests.FreePort();
        private readonly MonoService _scheduler;

        public SchedulerTests()
        {
            TestDatabase.Execute("CREATE TABLE ServerLog (Id INT AUTO_INCREMENT PRIMARY KEY, Pid CHAR(36), Date DATETIME, Level VARCHAR(50), ShortDescription TEXT, " +
                "Description TEXT, InformationType VARCHAR(50), Information TEXT)", _master.ConnectionString);
            _scheduler = new MonoService("IxbeDor.Insight.Scheduler.exe", _port, "SchedulerPort", _port.ToString(), "ServerPath", "/bin/true",
                "MasterDBConnectionString", _master.ConnectionString, "MasterDBName", "MySql 5", "MasterDBProviderName", "cn", "HighAvailability", "false");
        }

        public void Dispose()
        {
            _scheduler.Dispose();
            _master.Dispose();
        }

        /// <summary>SchedulerConsole (041) run as from the command line; its exit code and output.</summary>
        private Tuple<int, string> Console(int port)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(MonoService.Bin, "IxbeDor.Insight.SchedulerConsole.exe") + "\" 127.0.0.1 " + port + " sales /bin/true " +
                "\"connectionString='" + _master.ConnectionString + "' dbName='MySql 5' providerName='cn'\" \"\" \"\" True") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var console = Process.Start(start))
            {
                var output = console.StandardOutput.ReadToEnd();
                console.WaitForExit();
                return Tuple.Create(console.ExitCode, output);
            }
        }

        [Fact]
        public void TheConsoleExitsWithTheLevelOfTheResultRowOrWith4WhenNoSchedulerListens()
        {
            var run = Console(_port);
            Assert.True(run.Item1 == 0 && run.Item2.Contains("Data load completed."), run.Item2 + _scheduler.Output);
            Assert.Equal(4, Console(AdapterManagementTests.FreePort()).Item1);
        }
    }
}
