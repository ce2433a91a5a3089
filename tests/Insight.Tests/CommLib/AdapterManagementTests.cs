/*
 * Exercises the adapter management channel over loopback TCP: a stub listening on a port hands
 * each decoded command to an IAdapterManager and writes its answer back, and a proxy sends one
 * command and reads the reply. Manager plays the manager side, and FreePort finds a port for the
 * stub to bind. Two tests write raw bytes in pieces, one from the server side and one from the
 * client side, to check that data split across TCP writes is put back together before it is
 * decoded. FreePort is internal and static so other test classes reuse it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DBCore;
using Xunit;

namespace Insight.Tests.CommLib
{
    public class AdapterManagementTests
    {
        /// <summary>
        /// Answers a database size request as the scheduler's manager does, and refuses a password change.
        /// </summary>
        private class Manager : IAdapterManager
        {
            public TransportCommand SendCommand(TransportCommand command)
            {
                // A password change is refused by throwing, and the first test expects that
                // message to reach the client as an exception.
                if (command is ChangePasswordCommand)
                    throw new InvalidOperationException("passwords are not changed here");
                // Any other command is taken to be a size request; a command of another type would
                // fail this cast.
                var request = (GetDatabaseSize)command;
                // Only a connection whose database name is sales gets 1024; every other name gets
                // 0.
                request.Size = request.Information.DatabaseName == "sales" ? 1024 : 0;
                return request;
            }
        }

        internal static int FreePort()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped at once so that
            // port is open for the stub to bind afterwards.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ACommandReachesTheStubAndItsAnswerComesBack()
        {
            var port = FreePort();
            var stub = new AdapterManagementStub(new Manager());
            stub.StartListening(port);
            try
            {
                var proxy = new AdapterManagementProxy("127.0.0.1", port);
                var request = new GetDatabaseSize { Information = new ConnectionInformation("MySql 5", "cn", "Server=127.0.0.1;Database=sales;") };

                var answer = (GetDatabaseSize)proxy.SendCommandAndCloseConnection(request);

                Assert.Equal(1024, answer.Size);
                // A new proxy sends the second command because the first call closes its
                // connection.
                var error = Assert.ThrowsAny<Exception>(() => new AdapterManagementProxy("127.0.0.1", port).SendCommandAndCloseConnection(new ChangePasswordCommand("a", "b", "u")));
                Assert.Contains("passwords are not changed here", error.Message);
            }
            finally
            {
                stub.StopListening();
            }
        }

        [Fact]
        public void AnAnswerArrivingInPartsKeepsACharacterSplitBetweenThem()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var answer = CommunicationUtils.CreateString(new ExceptionResponse("Gr\u00f6\u00dfe \u00fcberschritten"));
            // split is one past the first 0xC3 byte, so the first write ends inside the character
            // that byte begins, and the client must hold that byte until the rest arrives. With no
            // 0xC3 byte, IndexOf gives -1, split is 0, and everything goes in the second write.
            var split = Array.IndexOf(answer, (byte)0xC3) + 1;
            var server = System.Threading.Tasks.Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    // The request is read once, up to 4096 bytes, before the answer is sent.
                    stream.Read(new byte[4096], 0, 4096);
                    stream.Write(answer, 0, split);
                    stream.Flush();
                    // The pause lets the client receive the first part on its own.
                    System.Threading.Thread.Sleep(300);
                    stream.Write(answer, split, answer.Length - split);
                    // Drains until the client closes its side, so the server does not close the
                    // connection first.
                    while (stream.Read(new byte[4096], 0, 4096) > 0) { }
                }
            });
            try
            {
                var error = Assert.ThrowsAny<Exception>(() => new AdapterManagementProxy("127.0.0.1", port).SendCommandAndCloseConnection(new ChangePasswordCommand("a", "b", "u")));
                Assert.Equal("Gr\u00f6\u00dfe \u00fcberschritten", error.Message);
                // The server task has five seconds to finish, which requires the client to have
                // closed its end.
                Assert.True(server.Wait(5000));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ARequestArrivingInTwoPartsIsAnsweredOnceAndWhole()
        {
            var port = FreePort();
            var stub = new AdapterManagementStub(new Manager());
            stub.StartListening(port);
            try
            {
                var request = CommunicationUtils.CreateString(new GetDatabaseSize { Information = new ConnectionInformation("MySql 5", "cn", "Server=127.0.0.1;Database=sales;") });
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    var stream = client.GetStream();
                    // Half the request, a 300 ms pause, then the rest, so the stub receives the
                    // request in two reads.
                    stream.Write(request, 0, request.Length / 2);
                    stream.Flush();
                    System.Threading.Thread.Sleep(300);
                    stream.Write(request, request.Length / 2, request.Length - request.Length / 2);
                    // Shutting down the send side marks the end of the request; ReadToEnd then
                    // returns once the stub closes the connection.
                    client.Client.Shutdown(SocketShutdown.Send);
                    var answer = new System.IO.StreamReader(stream).ReadToEnd();

                    // The answer must decode as a single size request carrying 1024.
                    Assert.Equal(1024, ((GetDatabaseSize)CommunicationUtils.CreateCommand(answer)).Size);
                }
            }
            finally
            {
                stub.StopListening();
            }
        }
    }
}
