/*
 * Client side of the adapter-management exchange: it opens a TCP connection, sends one serialized
 * TransportCommand and blocks the caller until the whole reply has arrived. All socket work goes
 * through one SocketAsyncEventArgs whose Completed handler is swapped step by step, from OnConnect
 * to BeginRecieve to EndReceive. The caller waits on a single AutoResetEvent that each handler
 * sets when its step finishes or fails. Errors raised on completion threads are stored in fields
 * and rethrown on the caller's thread. OpenConnection must run before SendCommand, and the receive
 * state fields are reset at the start of every SendCommand.
 */
using log4net;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IxbeDor.Insight.Common.Exceptions;

namespace IxbeDor.Insight.CommLib
{
    public class AdapterManagementProxy : IDisposable, IAdapterManager
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AdapterManagementProxy));
        private readonly AutoResetEvent _clientDone = new AutoResetEvent(false); // used for flow control on sockets
        private Socket _sock;
        private SocketAsyncEventArgs _socketEventArg;
        /// <summary>
        /// Bytes received so far for the current reply; zero marks the next chunk as the first,
        /// which is where the length is read.
        /// </summary>
        private long _countBytesFromServer;
        /// <summary>
        /// Expected total reply size, taken from the first chunk by
        /// CommunicationUtils.GetCommandLength.
        /// </summary>
        private long _lengthBytesFromServer;
        /// <summary>
        /// Set by OnConnect when the connect fails and rethrown by OpenConnection on the caller's
        /// thread.
        /// </summary>
        private Exception _connectionException;
        private readonly string _host;
        private readonly int _port;
        /// <summary>
        /// Set by BeginRecieve or EndReceive on failure and rethrown by SendCommand.
        /// </summary>
        private Exception _exception;
        private StringBuilder _messageFromServer = new StringBuilder();
        /// <summary>
        /// The decoder keeps state between calls, so a multi-byte UTF-8 character split across two
        /// chunks is emitted once both halves have arrived.
        /// </summary>
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();

        /// <summary>
        /// Leaves host and port unset, so only OpenConnection(server, port) can be used; the
        /// parameterless OpenConnection and SendCommandAndCloseConnection throw ArgumentException.
        /// </summary>
        public AdapterManagementProxy()
        {
        }

        public AdapterManagementProxy(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public void OpenConnection()
        {
            if (string.IsNullOrEmpty(_host))
                throw new ArgumentException("Host is not defined");

            // Zero is the field's default when the host/port constructor was not used.
            if (_port == 0)
                throw new ArgumentException("Port is not defined");

            OpenConnection(_host, _port);
        }
        public void OpenConnection(string server, int port)
        {
            _log.Debug($"OpenConnection(server:{server}, port:{port})");

            _socketEventArg = new SocketAsyncEventArgs();

            _connectionException = null;
            DnsEndPoint remoteEndPoint = new DnsEndPoint(server, port);
            // InterNetwork limits the connection to IPv4 addresses of the resolved host.
            _sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _socketEventArg.Completed += OnConnect;
            _socketEventArg.RemoteEndPoint = remoteEndPoint;
            _socketEventArg.UserToken = _sock;

            // ConnectAsync returns false when it completed synchronously; Completed is then not
            // raised, so waiting would block forever, and only the pending case waits.
            if (_sock.ConnectAsync(_socketEventArg))
            {
                _clientDone.WaitOne();
            }
            // Detaching OnConnect lets the same event args carry the later send and receive
            // without running connect handling.
            _socketEventArg.Completed -= OnConnect;

            if (_connectionException != null)
                throw _connectionException;
        }

        public void CloseConnection()
        {
            // Shutdown, close and dispose are guarded separately, so a failure in one step is only
            // logged and the later steps still run.
            if (_sock != null)
            {
                try
                {
                    // Shutdown on a socket that is not connected throws, hence the check.
                    if (_sock.Connected)
                        _sock.Shutdown(SocketShutdown.Both);
                }
                catch (Exception e)
                {
                    _log.Warn("Close connection ", e);
                }
                try
                {
                    _sock.Close();
                }
                catch (Exception e)
                {
                    _log.Warn("Close connection ", e);
                }
            }

            if(_socketEventArg != null)
            {
                try
                {
                    _socketEventArg.Dispose();
                }
                catch (Exception e)
                {
                    _log.Warn("Dispose socket event arg ", e);
                }
            }
        }

        public void Dispose()
        {
            CloseConnection();
        }

        /// <summary>
        /// Runs on a completion thread; it only records a failure as an InsightException and
        /// releases OpenConnection, which rethrows it.
        /// </summary>
        void OnConnect(object sender, SocketAsyncEventArgs e)
        {
            SocketError socketError = e.SocketError;

            if (socketError != SocketError.Success)
            {
                string message;
                switch (socketError)
                {
                    case SocketError.ConnectionRefused:
                        message = "Can't connect to Insight Scheduler Service";
                        break;
                    case SocketError.NoData:
                        message = "Host is incorrect. Please check your settings for Scheduler service";
                        break;
                    default:
                        message = $"An error occurred while communicating with the scheduler: {socketError}"; ;
                        break;
                }
                _connectionException = new InsightException(message, InsightExceptionType.CantConnectToScheduler);
            }
            _clientDone.Set();
        }

        public TransportCommand SendCommand(TransportCommand command)
        {
            // The fields still hold the previous reply; without resetting the decoder, a leftover
            // partial character would corrupt the start of the new message.
            _messageFromServer = new StringBuilder();
            _decoder.Reset();
            _countBytesFromServer = 0;
            _exception = null;

            byte[] sendBuffer = CommunicationUtils.CreateString(command);

            // The request buffer is reused for receiving, so each chunk is at most the request's
            // length: a 40-byte request with a 1000-byte reply needs at least 25 receives.
            _socketEventArg.SetBuffer(sendBuffer, 0, sendBuffer.Length);
            // BeginRecieve swaps itself out for EndReceive once the send succeeds.
            _socketEventArg.Completed += BeginRecieve;
            
            // False means the send finished synchronously without raising Completed, so the
            // receive step is started directly.
            if (!_sock.SendAsync(_socketEventArg))
                BeginRecieve(null, _socketEventArg);

            // Released by EndReceive when the reply is complete, or by either handler on error.
            _clientDone.WaitOne();
            _socketEventArg.Completed -= EndReceive;

            if (_exception != null)
                throw _exception;

            // The whole accumulated text is parsed, not just the last chunk.
            TransportCommand responceCommand = CommunicationUtils.CreateCommand(_messageFromServer.ToString());

            // A failure on the server comes back as an ExceptionResponse and is raised here as a
            // TransportException carrying only its message.
            if (responceCommand is ExceptionResponse exceptionResponse)
                throw new TransportException(exceptionResponse.Message);
            return responceCommand;
        }

        /// <summary>
        /// Send completion: on success it reroutes later completions to EndReceive and starts the
        /// first receive.
        /// </summary>
        private void BeginRecieve(object sender, SocketAsyncEventArgs e)
        {
            if(e.SocketError == SocketError.Success)
            {
                e.Completed -= BeginRecieve;
                e.Completed += EndReceive;

                if (!_sock.ReceiveAsync(e))
                    EndReceive(sender, e);
            }
            else
            {
                _exception = new TransportException($"Socket return error code = {e.SocketError}");
                _clientDone.Set();
            }
        }

        //Обработка результата
        private void EndReceive(Object sender, SocketAsyncEventArgs e)
        {
            // ConnectionReset is handled like success, so bytes already delivered are still
            // decoded and checked against the expected length.
            if (e.SocketError == SocketError.Success || e.SocketError == SocketError.ConnectionReset)
            {
                //получаем результат
                Socket socket = (Socket)e.UserToken;
                byte[] recievingBuffer = e.Buffer;

                // The length is read only from the buffer of the first chunk of each reply.
                if (_countBytesFromServer == 0) //first
                    _lengthBytesFromServer = CommunicationUtils.GetCommandLength(recievingBuffer);

                _countBytesFromServer += e.BytesTransferred;
                char[] chars = new char[_decoder.GetCharCount(recievingBuffer, 0, e.BytesTransferred)];
                _decoder.GetChars(recievingBuffer, 0, e.BytesTransferred, chars, 0);
                _messageFromServer.Append(chars);

                // Data already waiting on the socket is read at once, without checking the length.
                if (socket.Available > 0)
                {
                    if (!_sock.ReceiveAsync(e))
                        EndReceive(sender, e);
                    return;
                }

                // Example: 100 bytes expected, 60 received and nothing available: it sleeps 1 ms
                // and receives again; a receive of 0 bytes means the peer closed early, and the
                // call fails.
                if(_countBytesFromServer < _lengthBytesFromServer)
                {
                    if (e.BytesTransferred == 0)
                    {
                        _exception = new TransportException("Connection closed before the full response was received");
                        _clientDone.Set();
                        return;
                    }
                    Thread.Sleep(1);
                    if (!_sock.ReceiveAsync(e))
                        EndReceive(sender, e);
                    return;
                }

                // The expected length has been reached and nothing is pending, so the reply is
                // complete.
                _clientDone.Set();
            }
            else
            {
                _exception = new TransportException("Socket return error code = " + e.SocketError);
                _clientDone.Set();
            }
        }

        /// <summary>
        /// One-shot call using the constructor's host and port; the finally closes the socket even
        /// when opening or sending throws.
        /// </summary>
        public TransportCommand SendCommandAndCloseConnection(TransportCommand transportCommand)
        {
            try
            {
                OpenConnection();
                return SendCommand(transportCommand);
            }
            finally
            {
                CloseConnection();
            }
        }
    } 
}
