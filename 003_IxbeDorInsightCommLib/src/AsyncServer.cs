/*
 * Accepts TCP clients on a port and runs each one on its own thread through an AsyncConnection
 * made by the overridable CreateConnection. Accepting is a chain of BeginAcceptSocket calls: each
 * callback takes one socket, starts its thread, prunes closed connections and queues the next
 * accept. StopListening closes the tracked connections and sets the listener to null, which ends
 * the chain.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;

namespace IxbeDor.Insight.CommLib
{
    public class AsyncServer
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AsyncServer));

        protected TcpListener _server;

        /// <summary>
        /// Tracks connections so StopListening can close them; entries whose Closed is true are
        /// removed on each accept.
        /// </summary>
        protected List<AsyncConnection> _connections = new List<AsyncConnection>();

        protected virtual AsyncConnection CreateConnection(Socket s)
        {
            return new AsyncConnection(s);
        }

        public void StartListening(int port)
        {
            try
            {
                // Creating of tcp socket
                _server = new TcpListener(IPAddress.Any, port);

                _server.Server.ReceiveTimeout = 3000; // 3 seconds
                _server.Server.SendTimeout = 3000; // 3 seconds

                _server.Start();
                _log.Info($"StartListening({port})");

                _server.BeginAcceptSocket(AcceptCallback, _server);
            }
            catch (SocketException sockEx)
            {
                // 10048 is the Windows Sockets address-in-use error; only that SocketException
                // code is logged here.
                if (sockEx.ErrorCode == 10048)
                {
                    _log.Error($"Port {port} is already binding", sockEx);
                }
            }
            catch (Exception ex)
            {
                // Some socket layer exception
                _log.Error("Can`t open sever socket. port=" + port, ex);
            }
        }

        /// <summary>
        /// Every path except shutdown must queue another BeginAcceptSocket, or the server stops
        /// accepting.
        /// </summary>
        void AcceptCallback(IAsyncResult res)
        {
            try
            {
                // Check if active
                if (_server == null)
                    return;

                Socket socket = _server.EndAcceptSocket(res);

                //  Data parsing and execution                    
                AsyncConnection connection = CreateConnection(socket);
                _connections.Add(connection);

                // Executing after getting or responding
                // For not stopping receiving requests, we should execute it in separate thread
                Thread thread = new Thread(connection.Start);
                // A dedicated thread keeps this callback short, so the next accept is queued
                // promptly.
                thread.Start();

                // Walking backwards keeps the indexes valid while RemoveAt shifts later entries.
                for (int i = _connections.Count - 1; i >= 0; i--)
                {
                    if (_connections[i].Closed)
                        _connections.RemoveAt(i);
                }

                // Start listening
                _server.BeginAcceptSocket(AcceptCallback, _server);
            }
            catch (Exception e)
            {
                // ObjectDisposedException comes from a stopped listener, so no accept is queued;
                // any other error retries the accept once, and if that also fails listening ends.
                if (!(e is ObjectDisposedException))
                {
                    try
                    {
                        _server?.BeginAcceptSocket(AcceptCallback, _server);
                    }
                    catch (Exception ex)
                    {
                        _log.Fatal("!!!!!! BeginAcceptSocket Error. Server stop listening. !!!!!!!!", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Connections are closed before the listener stops; a second call does nothing, because
        /// _server is already null.
        /// </summary>
        public void StopListening()
        {
            if (_server != null)
            {
                foreach (AsyncConnection conn in _connections)
                {
                    conn.Close();
                }
                _connections.Clear();

                _server.Stop();
                _server = null;
                _log.Info("Server stop listening.");
            }
        }
    }
}
