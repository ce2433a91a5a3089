/*
 * Runs a minimal SMTP responder on a loopback port chosen by the OS, sends a report through
 * ReportEMailNotificationManager, and searches the recorded session for the sender, the real
 * recipients and the subject. The receive task is started before the send and its result is read
 * only after it.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Xunit;

namespace Insight.Tests.DataDefs
{
    public class EMailNotificationTests
    {
        /// <summary>Answers one SMTP session on 127.0.0.1 and returns what the client sent.</summary>
        private static async Task<string> ReceiveOneMail(TcpListener listener)
        {
            // Collects every line the client sends, both commands and message text.
            var session = new StringBuilder();
            using (var client = await listener.AcceptTcpClientAsync())
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                // SMTP clients wait for this greeting before they send anything.
                writer.WriteLine("220 localhost");
                string line;
                // The flag is true between DATA and the lone dot; lines in that span are message
                // text and get no reply.
                bool data = false;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    session.AppendLine(line);
                    if (data)
                    {
                        // A line holding only a dot ends the message, and only then does the
                        // responder reply, so the client can go on to QUIT.
                        if (line == ".") { data = false; writer.WriteLine("250 queued"); }
                        continue;
                    }
                    // Commands are matched on their first word in upper case, so MAIL FROM:<...>
                    // becomes MAIL, and every command other than DATA and QUIT gets the generic
                    // 250.
                    string command = line.Split(' ')[0].ToUpperInvariant();
                    if (command == "DATA") { data = true; writer.WriteLine("354 go on"); }
                    else if (command == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
            }
            return session.ToString();
        }

        [Fact]
        public void AReportIsMailedFromTheAdministratorToEachRecipient()
        {
            // Port 0 lets the OS choose a free port, which is then read back from LocalEndpoint
            // for the settings.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = ReceiveOneMail(listener);
            var settings = new EMailNotificationsSettings { MailServerAddress = "127.0.0.1", MailServerPort = ((IPEndPoint)listener.LocalEndpoint).Port, AdminEmail = "admin@insight.test" };

            // The blank address sits between two real ones; the asserts check only that both real
            // addresses got an RCPT TO.
            new ReportEMailNotificationManager(settings).SendReport("Weekly sales", "North 15", new[] { "a@insight.test", " ", "b@insight.test" }, new List<Attachment>());

            // Result blocks until the session loop ends, either on QUIT or when the client closes
            // the connection.
            var session = received.Result;
            listener.Stop();
            Assert.Contains("MAIL FROM:<admin@insight.test>", session);
            Assert.Contains("RCPT TO:<a@insight.test>", session);
            Assert.Contains("RCPT TO:<b@insight.test>", session);
            Assert.Contains("Weekly sales", session);
        }
    }
}
