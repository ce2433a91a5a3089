/*
 * Starts the scheduler service as a separate mono process on a free port against a fresh test
 * database, then runs its command-line console and checks the exit codes and output. The
 * constructor creates the ServerLog table before starting the service. Dispose stops the service
 * before dropping the database. Start and Console are static and take the port, program and
 * database as arguments, so they do not depend on this class's fields.
 */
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
        /// <summary>
        /// Chosen once per test instance; both the service and the console calls use it.
        /// </summary>
        private readonly int _port = AdapterManagementTests.FreePort();
        private readonly MonoService _scheduler;

        public SchedulerTests()
        {
            // Created before Start, so the master database already holds ServerLog when the
            // service comes up.
            TestDatabase.Execute("CREATE TABLE ServerLog (Id INT AUTO_INCREMENT PRIMARY KEY, Pid CHAR(36), Date DATETIME, Level VARCHAR(50), ShortDescription TEXT, " +
                "Description TEXT, InformationType VARCHAR(50), Information TEXT)", _master.ConnectionString);
            _scheduler = Start(_port, "/bin/true", _master.ConnectionString);
        }

        /// <summary>The scheduler on this port running this data-load program, its master database this MariaDB database.</summary>
        internal static MonoService Start(int port, string serverPath, string master)
        {
            // The arguments after the executable name are key/value pairs. The port is passed
            // twice: as the listening port and as the SchedulerPort setting.
            return new MonoService("IxbeDor.Insight.Scheduler.exe", port, "SchedulerPort", port.ToString(), "ServerPath", serverPath,
                "MasterDBConnectionString", master, "MasterDBName", "MySql 5", "MasterDBProviderName", "cn", "HighAvailability", "false");
        }

        public void Dispose()
        {
            // The service is stopped first, then the database it points at is dropped.
            _scheduler.Dispose();
            _master.Dispose();
        }

        /// <summary>
        /// SchedulerConsole (041) run as from the command line for the project "sales" (from FromDate on: its arguments from FromDate);
        /// its exit code and output.
        /// </summary>
        internal static Tuple<int, string> Console(int port, string serverPath, string master, string fromDate = "\"\" \"\" True")
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(MonoService.Bin, "IxbeDor.Insight.SchedulerConsole.exe") + "\" 127.0.0.1 " + port + " sales \"" + serverPath + "\" " +
                "\"connectionString='" + master + "' dbName='MySql 5' providerName='cn'\" " + fromDate) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var console = Process.Start(start))
            {
                // All of stdout is read before WaitForExit, so a full output pipe cannot stall the
                // child while the test waits.
                var output = console.StandardOutput.ReadToEnd();
                console.WaitForExit();
                return Tuple.Create(console.ExitCode, output);
            }
        }

        [Fact]
        public void TheConsoleExitsWithTheLevelOfTheResultRowOrWith4WhenNoSchedulerListens()
        {
            // Runs against the live scheduler; on failure the message shows both the console
            // output and the service output.
            var run = Console(_port, "/bin/true", _master.ConnectionString);
            Assert.True(run.Item1 == 0 && run.Item2.Contains("Data load completed."), run.Item2 + _scheduler.Output);
            // A fresh free port where nothing listens must give exit code 4.
            Assert.Equal(4, Console(AdapterManagementTests.FreePort(), "/bin/true", _master.ConnectionString).Item1);
        }

        [Fact]
        public void TheConsoleExitsWith2WhenThePortIsNotANumber()
        {
            // The literal word "port" stands where the number goes; the other arguments match
            // Console's default.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(MonoService.Bin, "IxbeDor.Insight.SchedulerConsole.exe") + "\" 127.0.0.1 port sales /bin/true " +
                "\"connectionString='" + _master.ConnectionString + "' dbName='MySql 5' providerName='cn'\" \"\" \"\" True") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var console = Process.Start(start))
            {
                var output = console.StandardOutput.ReadToEnd();
                console.WaitForExit();
                Assert.True(console.ExitCode == 2 && output.Contains("Incorrect adapter port value."), output);
            }
        }
    }
}
