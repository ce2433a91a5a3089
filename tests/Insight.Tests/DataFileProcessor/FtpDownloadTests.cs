/*
 * Starts a local FTP server process for each test instance on a free loopback port. Its root has
 * an in folder holding two files that match the task's masks and one that does not. Each test
 * saves a server and a download task through the base class's repository and runs the task with
 * TaskRunner. One test checks that two runs leave each matching file downloaded once and logged as
 * completed with its ftp URL. The other checks that a password not on the server's list makes the
 * run throw with 530 in the message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader;
using Xunit;

namespace Insight.Tests.DataFileProcessor
{
    /// <summary>
    /// Download tasks against Debian's vsftpd, started here on 127.0.0.1 with its own config:
    /// anonymous login whose password must be on the server's list.
    /// </summary>
    public class FtpDownloadTests : FileProcessorTest
    {
        private readonly Process _server;
        private readonly int _port;

        public FtpDownloadTests()
        {
            // Applies this update script step to the base class's database before any task is run.
            new DeployUpdateScriptContainer(Guid.Empty, null).AddNamesToFileParserTaskLog(Database.Connection, null);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Binding to port 0 and stopping at once gives a port that was free a moment ago, and
            // the server is then started on it.
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var root = Path.Combine(Folder, "root");
            Directory.CreateDirectory(Path.Combine(root, "in"));
            // An empty directory for the server's secure_chroot_dir setting.
            Directory.CreateDirectory(Path.Combine(Folder, "empty"));
            File.WriteAllText(Path.Combine(root, "in", "sales.csv"), "Id,Name\n1,Alpha\n");
            File.WriteAllText(Path.Combine(root, "in", "orders.xml"), "<orders/>");
            // notes.doc matches neither *.csv nor *.xml, so it must not appear in the download
            // folder.
            File.WriteAllText(Path.Combine(root, "in", "notes.doc"), "-");
            // The config allows only anonymous logins whose password is in the list file, which
            // holds secret. background=NO keeps the server in the started process, so Kill in
            // Dispose stops it.
            var config = Write("vsftpd.conf", $"listen=YES\nlisten_address=127.0.0.1\nlisten_port={_port}\nbackground=NO\nanonymous_enable=YES\nlocal_enable=NO\n" +
                $"anon_root={root}\nsecure_email_list_enable=YES\nemail_password_file={Write("passwords", "secret\n")}\nsecure_chroot_dir={Folder}/empty\npasv_address=127.0.0.1\nseccomp_sandbox=NO\n");
            _server = Process.Start(new ProcessStartInfo("/usr/sbin/vsftpd", config) { UseShellExecute = false });
            // Polls every 100 ms, for about five seconds at most, until the server accepts a
            // connection; if it never does, the constructor goes on and the tests fail when they
            // download.
            for (var i = 0; i < 50; i++)
                try { using (new TcpClient("127.0.0.1", _port)) break; }
                catch (SocketException) { Thread.Sleep(100); }
        }

        public override void Dispose()
        {
            // The server is killed before the base class deletes the folder it serves.
            _server.Kill();
            base.Dispose();
        }

        private TaskDS Task(string password)
        {
            var server = new ServerDS { Id = Guid.NewGuid(), Name = "local", ServerType = ServerType.Ftp, Host = "127.0.0.1", Port = _port, UserName = "anonymous", Password = password, Folder = "in", PassiveMode = true };
            // The mask joins two patterns with a pipe, and the download folder is not created
            // beforehand.
            var task = new TaskDS { Id = Guid.NewGuid(), Name = "pull", ServerId = server.Id, FileMask = "*.csv|*.xml", LocalFolder = Path.Combine(Folder, "download") };
            Save(server, task);
            return task;
        }

        [Fact]
        public void ATaskDownloadsTheFilesOfItsMasksOnce()
        {
            var task = Task("secret");

            new TaskRunner(Manager).Run(task.Id);
            // The second run must not add copies; the assert below expects exactly two files.
            new TaskRunner(Manager).Run(task.Id);

            Assert.Equal(new[] { "orders.xml", "sales.csv" }, Directory.GetFiles(task.LocalFolder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("Id,Name\n1,Alpha\n", File.ReadAllText(Path.Combine(task.LocalFolder, "sales.csv")));
            // Only the completed entries that have a SourceFile are kept; the test expects one for
            // each downloaded file.
            var completed = Manager.GetTaskLog(null, new[] { TaskLogEventType.Completed }, null, null).Where(log => log.SourceFile != null);
            // Two runs still give only two completed entries, so the second run downloaded nothing
            // again.
            Assert.Equal(new[] { $"ftp://127.0.0.1:{_port}/in/orders.xml", $"ftp://127.0.0.1:{_port}/in/sales.csv" }, completed.Select(log => log.SourceFile.ToString()).OrderBy(n => n));
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            var task = Task("wrong");

            var error = Assert.ThrowsAny<Exception>(() => new TaskRunner(Manager).Run(task.Id));
            Assert.Contains("530", error.Message);
        }
    }
}
