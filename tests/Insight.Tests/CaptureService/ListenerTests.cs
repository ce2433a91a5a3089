/*
 * Serves the listener site, copied from 039_PADService's build output, with its web.config pointed
 * at three fresh databases, and drives it through WCF channels for IPADService and IAPI. Each test
 * sends sessions to eventListener.svc. It then checks tblQueue in the stage database and polls
 * HistoryOfBatch in the InsightData database until background processing writes a batch. Start
 * repeats the first test's setup so later tests can add one setting, and Session builds the
 * one-document, one-page session they all start from.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using PADService;
using Xunit;

namespace Insight.Tests.CaptureService
{
    /// <summary>
    /// The listener service (eventListener.svc, API/api.svc) served from its built site folder by
    /// nginx + fastcgi-mono-server4, on three MariaDB databases: stage, InsightData and capture.
    /// </summary>
    public class ListenerTests : IDisposable
    {
        /// <summary>
        /// There is one database per role. Since xUnit creates the class anew for each test, every
        /// test gets new ones, and Dispose releases them.
        /// </summary>
        private readonly TestDatabase _stage = new TestDatabase(), _data = new TestDatabase(), _capture = new TestDatabase();
        /// <summary>
        /// A unique folder per test, so runs never share a copied site.
        /// </summary>
        private readonly string _site = Path.Combine(Path.GetTempPath(), "listener-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _stage.Dispose();
            _data.Dispose();
            _capture.Dispose();
            // The folder exists only once a test has copied the site into it.
            if (Directory.Exists(_site))
                Directory.Delete(_site, true);
        }

        /// <summary>The folder holding Insight.sln.</summary>
        public static string Root
        {
            get
            {
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                // Each pass climbs one parent folder. The trailing '/' is trimmed because
                // GetDirectoryName of a path ending in '/' returns that same folder.
                while (!File.Exists(Path.Combine(folder, "Insight.sln")))
                    folder = Path.GetDirectoryName(folder.TrimEnd('/'));
                return folder;
            }
        }

        [Fact]
        public void ASentSessionIsBatchedAndReturnedByTheApiToItsLoginOnly()
        {
            var part = Path.Combine(Root, "039_PADService");
            TestDatabase.Execute(File.ReadAllText(Path.Combine(part, "Schema/MySql/InsightData.sql")), _data.ConnectionString);
            TestDatabase.Execute(File.ReadAllText(Path.Combine(part, "Schema/MySql/Capture.sql")), _capture.ConnectionString);
            // The name of the test output folder, for example Debug for …/bin/Debug, picks the
            // listener build of the same configuration.
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name;
            Copy(Path.Combine(part, "bin", configuration, "site"), _site);

            // As the installer writes them: the login and password hashed, databases on this machine.
            var config = XDocument.Load(Path.Combine(_site, "web.config"));
            Set(config, "Login", CryptoManager.CryptHash("capture"));
            Set(config, "Password", CryptoManager.CryptHash("secret"));
            // AutoEnlist=false is appended to each connection string so the MySQL connector does
            // not enlist connections in ambient System.Transactions transactions.
            Set(config, "MasterDBConnectionString", _stage.ConnectionString + "AutoEnlist=false;");
            Set(config, "InsightDataDBConnectionString", _data.ConnectionString + "AutoEnlist=false;");
            Set(config, "KCDBConnectionString", _capture.ConnectionString + "AutoEnlist=false;");
            config.Save(Path.Combine(_site, "web.config"));

            using (var site = new WebSite(_site, "/GaltarixAnalyticsForCapture"))
            {
                // 1 << 24 is 16,777,216 bytes, which raises the binding's 65,536-byte default for
                // received messages.
                var binding = new BasicHttpBinding { MaxReceivedMessageSize = 1 << 24 };
                var listener = new ChannelFactory<IPADService>(binding, site.Url + "eventListener.svc").CreateChannel();
                var guid = Guid.NewGuid().ToString();
                listener.SendSession("Capture", "secret", Session(guid));
                // The session is queued at once as a single stage row of Type 'Session', and
                // batching happens later in the background.
                Assert.Equal(1L, Convert.ToInt64(_stage.Scalar("SELECT COUNT(*) FROM tblQueue WHERE Type = 'Session'")));

                // The Processor's timer takes a session after two write intervals (5 s each).
                for (var i = 0; i < 120 && Convert.ToInt64(_data.Scalar("SELECT COUNT(*) FROM HistoryOfBatch")) == 0; i++)
                    Thread.Sleep(500);
                // The polling above allows up to 120 waits of 500 ms, about 60 s in all, and
                // exactly one batch must then exist.
                Assert.Equal(1L, Convert.ToInt64(_data.Scalar("SELECT COUNT(*) FROM HistoryOfBatch")));
                // Processing replaces the session row with a single row of Type 'Batch'.
                Assert.Equal(0L, Convert.ToInt64(_stage.Scalar("SELECT COUNT(*) FROM tblQueue WHERE Type = 'Session'")));
                Assert.Equal(1L, Convert.ToInt64(_stage.Scalar("SELECT COUNT(*) FROM tblQueue WHERE Type = 'Batch'")));

                var api = new ChannelFactory<IAPI>(binding, site.Url + "API/api.svc").CreateChannel();
                // Assert.Single fails unless exactly one batch is returned for this login.
                var batch = Assert.Single(api.GetBatchInfo("capture", "secret", -1, null));
                Assert.Equal(guid, batch.BatchGuid);
                Assert.Equal("Batch 1", batch.BatchName);
                // ExternalBatchId was sent as the string "42" and comes back as a number.
                Assert.Equal(42, batch.ExternalBatchId);
                Assert.Equal("Ready", batch.NextState);

                // ThrowsAny accepts FaultException or any subclass of it, such as a typed fault.
                var refused = Assert.ThrowsAny<FaultException>(() => api.GetBatchInfo("capture", "wrong", -1, null));
                Assert.Equal("Login failed", refused.Message);
            }
        }

        [Fact]
        public void ASessionStoredInMoreRowsThanThreePerSessionOfAReadIsStillProcessed()
        {
            // The smallest read, 10 sessions, once capped the rows at 30; this session takes more.
            using (var site = Start("SessionQueueProcessingChunk", "10"))
            {
                // 3000 pages, each with two new GUIDs in its image path, make the session big
                // enough to take more stage rows than 10 sessions × 3 rows = 30.
                var session = Session(Guid.NewGuid().ToString());
                session.Pages = Enumerable.Range(0, 3000).Select(i => new Page { DocumentGuid = "doc-1", PageId = Guid.NewGuid().ToString(), ImageFile = Guid.NewGuid() + "/" + Guid.NewGuid() + ".tif" }).ToArray();
                new ChannelFactory<IPADService>(new BasicHttpBinding(), site.Url + "eventListener.svc").CreateChannel().SendSession("Capture", "secret", session);
                // This confirms that the session really spans more than 30 rows before the test
                // waits for its batch.
                Assert.True(Convert.ToInt64(_stage.Scalar("SELECT COUNT(*) FROM tblQueue WHERE Type = 'Session'")) > 30);

                for (var i = 0; i < 120 && Convert.ToInt64(_data.Scalar("SELECT COUNT(*) FROM HistoryOfBatch")) == 0; i++)
                    Thread.Sleep(500);
                Assert.Equal(1L, Convert.ToInt64(_data.Scalar("SELECT COUNT(*) FROM HistoryOfBatch")));
            }
        }

        [Fact]
        public void ANextSessionIsWrittenWhenThePreviousOneHadAPageOfAnUnlistedDocument()
        {
            using (var site = Start())
            {
                var listener = new ChannelFactory<IPADService>(new BasicHttpBinding(), site.Url + "eventListener.svc").CreateChannel();
                var guid = Guid.NewGuid().ToString();
                var first = Session(guid);
                // Page p2 belongs to doc-0, which is not among the session's documents, since only
                // doc-1 is listed.
                first.Pages = new[] { first.Pages[0], new Page { DocumentGuid = "doc-0", PageId = "p2", ImageFile = "p2.tif" } };
                listener.SendSession("Capture", "secret", first);
                for (var i = 0; i < 120 && Convert.ToInt64(_data.Scalar("SELECT COUNT(*) FROM HistoryOfBatch")) == 0; i++)
                    Thread.Sleep(500);
                Assert.Equal(1L, Convert.ToInt64(_data.Scalar("SELECT COUNT(*) FROM HistoryOfBatch")));

                // Page p2 now starts document doc-2, which the previous session did not have.
                var next = Session(guid);
                // The next session keeps the same batch GUID, takes the next session number and
                // starts from a fresh Session call.
                next.SessionNumber = 2;
                // StartTime is set from EndTime before EndTime moves. With the new session's
                // EndTime one minute ago, the start becomes 59 s and the end 30 s before the
                // session was built. Swapping the two lines would put the start 31 s after the old
                // end.
                next.StartTime = next.EndTime.Value.AddSeconds(1);
                next.EndTime = next.EndTime.Value.AddSeconds(30);
                // doc-1 is kept and doc-2 is added, so both pages now belong to listed documents.
                next.Documents = new[] { next.Documents[0], new Document { DocumentGuid = "doc-2", DocNumber = "2", FormType = "Invoice", OrderNumber = 2, PageCount = 1, Fields = new Field[0] } };
                next.Pages = new[] { next.Pages[0], new Page { DocumentGuid = "doc-2", PageId = "p2", ImageFile = "p2.tif" } };
                listener.SendSession("Capture", "secret", next);
                // The loop waits while the count is still 1, and then a second batch row must be
                // there.
                for (var i = 0; i < 120 && Convert.ToInt64(_data.Scalar("SELECT COUNT(*) FROM HistoryOfBatch")) == 1; i++)
                    Thread.Sleep(500);
                Assert.Equal(2L, Convert.ToInt64(_data.Scalar("SELECT COUNT(*) FROM HistoryOfBatch")));
            }
        }

        [Fact]
        public void ASentSessionRecordsItsModuleWithItsBatchClass()
        {
            using (var site = Start())
            {
                new ChannelFactory<IPADService>(new BasicHttpBinding(), site.Url + "eventListener.svc").CreateChannel().SendSession("Capture", "secret", Session(Guid.NewGuid().ToString()));
                // The row is read with no polling, so it must already exist when SendSession
                // returns.
                Assert.Equal("Invoices", _data.Scalar("SELECT BatchClassName FROM ModuleWithBatchClass_01 WHERE ModuleName = 'Scan'"));
            }
        }

        /// <summary>The site on this class's databases, as the first test sets it up, with one more setting.</summary>
        private WebSite Start(string key = null, string value = null)
        {
            var part = Path.Combine(Root, "039_PADService");
            TestDatabase.Execute(File.ReadAllText(Path.Combine(part, "Schema/MySql/InsightData.sql")), _data.ConnectionString);
            TestDatabase.Execute(File.ReadAllText(Path.Combine(part, "Schema/MySql/Capture.sql")), _capture.ConnectionString);
            Copy(Path.Combine(part, "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name, "site"), _site);
            var config = XDocument.Load(Path.Combine(_site, "web.config"));
            Set(config, "Login", CryptoManager.CryptHash("capture"));
            Set(config, "Password", CryptoManager.CryptHash("secret"));
            Set(config, "MasterDBConnectionString", _stage.ConnectionString + "AutoEnlist=false;");
            Set(config, "InsightDataDBConnectionString", _data.ConnectionString + "AutoEnlist=false;");
            Set(config, "KCDBConnectionString", _capture.ConnectionString + "AutoEnlist=false;");
            // The extra setting is written after the standard ones, so it can also override one of
            // them.
            if (key != null)
                Set(config, key, value);
            config.Save(Path.Combine(_site, "web.config"));
            return new WebSite(_site, "/GaltarixAnalyticsForCapture");
        }

        private static Session121 Session(string guid)
        {
            // The times are in UTC and in the past: the session starts two minutes before now and
            // ends one minute before now.
            var now = DateTime.UtcNow;
            // The session has one document, doc-1, with one field, and one page, p1, that belongs
            // to it, so DocumentCount and PageCount are both 1.
            return new Session121
            {
                BatchGuid = guid, BatchReferenceId = "ref-" + guid, BatchName = "Batch 1", BatchClassName = "Invoices", ExternalBatchId = "42", SiteName = "Main", SiteId = 1,
                ModuleName = "Scan", ModuleUniqueId = "scan.exe", Operator = "alice", StationId = "ST1:1", MachineName = "ST1",
                StartTime = now.AddMinutes(-2), EndTime = now.AddMinutes(-1), BatchCreated = 1, BatchCreationDateTime = now.AddMinutes(-2),
                DocumentCount = 1, PageCount = 1, Priority = "5", NextQueue = "Recognition Server", NextState = "Ready", SessionNumber = 1,
                Documents = new[] { new Document { DocumentGuid = "doc-1", DocNumber = "1", FormType = "Invoice", OrderNumber = 1, PageCount = 1,
                    Fields = new Field[] { new Field { FieldName = "Total", Value = "12.50", Confidence = "80", TableName = "" } } } },
                Pages = new[] { new Page { DocumentGuid = "doc-1", PageId = "p1", ImageFile = "p1.tif" } },
            };
        }

        /// <summary>
        /// Set uses Single, so the key must appear exactly once in appSettings, or it throws
        /// InvalidOperationException.
        /// </summary>
        private static void Set(XDocument config, string key, string value) =>
            config.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);

        private static void Copy(string from, string to)
        {
            // Folders are created before files so each File.Copy has its target directory.
            foreach (var folder in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(folder.Replace(from, to));
            // This is needed when the source has no subfolders, because the loop above then
            // creates nothing.
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to));
        }
    }
}
