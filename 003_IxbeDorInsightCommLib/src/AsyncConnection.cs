/*
 * Serves one connected socket synchronously: Start repeatedly reads a length-prefixed request,
 * decodes it as UTF-8, passes it to the overridable ProcessRequest and sends the reply back. This
 * continues until the peer disconnects or an exception occurs. Close then marks the instance
 * closed and shuts the socket, after which Start throws.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using IxbeDor.Insight.DataDefs.Adapter;
using log4net;

namespace IxbeDor.Insight.CommLib
{
    public class AsyncConnection
    {
        private const int BufferSize = 12000;

        readonly ILog _logger = LogManager.GetLogger(typeof(AsyncConnection));

        private readonly Socket _socket;

        private bool _closed;

        public AsyncConnection(Socket s)
        {
            _socket = s;
            _closed = false;
        }

        /// <summary>
        /// The default reply echoes the request unchanged; subclasses override this to produce the
        /// string Start sends back.
        /// </summary>
        public virtual string ProcessRequest(string request)
        {
            return request;
        }

        public void Start()
        {
            if (_closed)
                throw new TransportException("Can't use Start: connection is closed already");

            try
            {
                while (true)
                {
                    SocketAsyncEventArgs requestArgs = new SocketAsyncEventArgs();
                    requestArgs.AcceptSocket = _socket;
                    byte[] bufferFromClient = new byte[BufferSize];
                    requestArgs.SetBuffer(bufferFromClient, 0, bufferFromClient.Length);

                    List<byte> recievedData = new List<byte>();
                    long requestLength = 0;
                    do
                    {
                        byte[] recvBytes = new byte[BufferSize];
                        // Receive blocks until data arrives. Zero bytes means the peer closed its
                        // side, so the connection is closed and Start returns normally.
                        int bytesRec = _socket.Receive(recvBytes);
                        if (bytesRec == 0)
                        {
                            Close();
                            return;
                        }

                        // A full read copies the whole buffer; a shorter one copies only the first
                        // bytesRec bytes, e.g. 300 of 12000.
                        if (bytesRec >= BufferSize)
                        {
                            recievedData.AddRange(recvBytes);
                        }
                        else
                        {
                            for (int i = 0; i < bytesRec; i++)
                            {
                                recievedData.Add(recvBytes[i]);
                            }
                        }

                        // The header gives the byte length of the whole request, which may arrive in parts.
                        if (requestLength == 0)
                            requestLength = CommunicationUtils.GetCommandLength(recievedData.ToArray());
                    } while (_socket.Available > 0 || recievedData.Count < requestLength);

                    // Reading stops only when no bytes are waiting and at least requestLength
                    // bytes are held. The length is taken from the first chunk where
                    // GetCommandLength gives nonzero.
                    byte[] data = recievedData.ToArray();
                    string request = Encoding.UTF8.GetString(data, 0, data.Length);

                    string responce = ProcessRequest(request);

                    // Выдача сообщения о подтверждении приема:    
                    byte[] msg = Encoding.UTF8.GetBytes(responce);
                    _socket.Send(msg);
                }
            }
            catch (Exception)
            {
                // Any failure while receiving, processing or sending closes the connection; the
                // exception is neither logged nor rethrown.
                Close();
            }
        }

        public void Close()
        {
            _closed = true;
            try
            {
                // An already disposed socket is ignored; other failures are logged, and the socket
                // is still closed below.
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (ObjectDisposedException) { }
            catch (Exception e)
            {
                _logger.Error("Cannot shutdown socket", e);
            }
            try
            {
                _socket.Close();
            }
            catch (Exception e)
            {
                _logger.Error("Cannot close socket", e);
            }
        }

        public bool Closed => _closed;
    }
}
