// Stand-in for Rebex.Net.Ftp (paid Rebex.Ftp): the FTP/FTPS client calls 009 makes, handed on to
// FluentFTP's AsyncFtpClient. Connect opens the control connection (and TLS, asking the given
// certificate verifier), Login authenticates, transfers run as tasks that Abort cancels.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;
using FluentFTP.Exceptions;
using Rebex.Legacy;
using Rebex.Security.Certificates;

namespace Rebex.Net
{
    public class Ftp : NetworkSession
    {
        private readonly DeferredLoginFtpClient client = new DeferredLoginFtpClient();
        private readonly object transferLock = new object();
        private CancellationTokenSource transfer;
        private Task connecting;
        private bool certificateRejected;

        public Ftp()
        {
            client.LegacyLogger = OnLog;
        }

        /// <summary>
        /// Milliseconds an operation may run past Timeout before it is given up (with Timeout, it
        /// bounds how long Connect, Login, listings and directory changes wait).
        /// </summary>
        public int AbortTimeout { get; set; } = 60000;

        public bool Passive { get; set; } = true;

        public FtpTransferType TransferType
        {
            get => client.Config.DownloadDataType == FtpDataType.ASCII ? FtpTransferType.Ascii : FtpTransferType.Binary;
            set => client.Config.DownloadDataType = client.Config.UploadDataType = value == FtpTransferType.Ascii ? FtpDataType.ASCII : FtpDataType.Binary;
        }

        public event FtpTransferProgressEventHandler TransferProgress;

        public event FtpCommandSentEventHandler CommandSent;

        public void Connect(string serverName, int serverPort)
        {
            Connect(serverName, serverPort, null, FtpSecurity.Unsecure);
        }

        public void Connect(string serverName, int serverPort, TlsParameters parameters, FtpSecurity security)
        {
            client.Host = serverName;
            client.Port = serverPort;
            client.Config.ConnectTimeout = Timeout;
            client.Config.ReadTimeout = Timeout;
            client.Config.DataConnectionConnectTimeout = Timeout;
            client.Config.DataConnectionReadTimeout = Timeout;
            // Passive and Timeout reach FluentFTP only here, so changing them after Connect leaves
            // its socket timeouts and data connection mode as they were, whereas Rebex takes up a
            // changed Passive on later transfers.
            client.Config.DataConnectionType = Passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            client.Config.EncryptionMode = security == FtpSecurity.Explicit ? FtpEncryptionMode.Explicit
                : security == FtpSecurity.Implicit ? FtpEncryptionMode.Implicit : FtpEncryptionMode.None;
            if (security != FtpSecurity.Unsecure)
            {
                var commonName = parameters?.CommonName ?? serverName;
                var verifier = parameters?.CertificateVerifier;
                client.ValidateCertificate += (control, e) =>
                {
                    var chain = new CertificateChain(e.Certificate, serverName, e.PolicyErrors);
                    // The verifier gets a new TlsSocket holding only host and port, not the socket
                    // the certificate arrived on, as Rebex passes it.
                    e.Accept = verifier != null
                        ? verifier.Verify(new TlsSocket(serverName, serverPort), commonName, chain) == TlsCertificateAcceptance.Accept
                        : chain.Validate(commonName, ValidationOptions.None).Valid;
                    certificateRejected = !e.Accept;
                };
            }
            // FluentFTP's connect runs on until the login step, where it waits for Login.
            connecting = client.Connect();
            Run(token => Task.WhenAny(connecting, client.LoginPoint).ContinueWith(done => done.Result.GetAwaiter().GetResult(), token));
        }

        public void Login(string userName, string password)
        {
            client.Login(userName, password);
            Run(token => connecting);
        }

        public void ChangeDirectory(string remotePath)
        {
            Run(token => client.SetWorkingDirectory(remotePath, token));
        }

        /// <summary>
        /// The entries of the current directory.
        /// </summary>
        public FtpItemCollection GetList()
        {
            FtpListItem[] listing = null;
            Run(async token => listing = await client.GetListing(token).ConfigureAwait(false));
            var result = new FtpItemCollection();
            foreach (var item in listing)
                result.Add(new FtpItem(item.Name, item.Type == FtpObjectType.File, item.Size, item.Modified));
            return result;
        }

        public IAsyncResult BeginGetFile(string remotePath, Stream outputStream, AsyncCallback callback, object state)
        {
            CancellationTokenSource cancel;
            lock (transferLock)
                transfer = cancel = new CancellationTokenSource();
            var localPath = (outputStream as FileStream)?.Name;
            var start = outputStream.CanSeek ? outputStream.Position : 0;
            long transferred = 0;
            var progress = new ActionProgress<FtpProgress>(p =>
            {
                transferred = p.TransferredBytes;
                TransferProgress?.Invoke(this, new FtpTransferProgressEventArgs(localPath, remotePath, p.TransferredBytes));
            });

            var result = new TaskCompletionSource<long>(state);
            client.DownloadStream(outputStream, remotePath, 0, progress, cancel.Token).ContinueWith(task =>
            {
                if (task.IsFaulted)
                    result.TrySetException(Translate(task.Exception.GetBaseException()));
                else if (task.IsCanceled)
                    result.TrySetException(new FtpException("Operation was aborted.", FtpExceptionStatus.OperationAborted));
                else
                    result.TrySetResult(outputStream.CanSeek ? outputStream.Position - start : transferred);
                callback?.Invoke(result.Task);
            }, TaskScheduler.Default);
            return result.Task;
        }

        /// <summary>
        /// Bytes written to the output stream.
        /// </summary>
        public long EndGetFile(IAsyncResult asyncResult)
        {
            return ((Task<long>)asyncResult).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Cancels the running transfer; EndGetFile then fails with OperationAborted.
        /// </summary>
        public void Abort()
        {
            // Only a download started by BeginGetFile is cancelled; Connect, Login,
            // ChangeDirectory and GetList run under Run's own token and go on to their end or
            // timeout, whereas Rebex's Abort stops whichever operation is running.
            lock (transferLock)
                transfer?.Cancel();
        }

        public override void Dispose()
        {
            Abort();
            client.Dispose();
        }

        private void Run(Func<CancellationToken, Task> operation)
        {
            try
            {
                using (var timeout = new CancellationTokenSource())
                {
                    var task = operation(timeout.Token);
                    if (!task.Wait(Timeout + AbortTimeout))
                    {
                        timeout.Cancel();
                        throw new FtpException("Timeout exceeded.", FtpExceptionStatus.Timeout);
                    }
                }
            }
            catch (AggregateException ex)
            {
                if (certificateRejected)
                    throw new FtpException("Server certificate was rejected by the verifier.", FtpExceptionStatus.ConnectFailure, ex.GetBaseException());
                throw Translate(ex.GetBaseException());
            }
        }

        private void OnLog(FtpTraceLevel level, string message)
        {
            // FluentFTP logs each command it sends as "Command:  <line>".
            const string prefix = "Command:";
            if (message == null || !message.StartsWith(prefix, StringComparison.Ordinal))
                return;
            CommandSent?.Invoke(this, new FtpCommandSentEventArgs(message.Substring(prefix.Length).Trim()));
        }

        private static Exception Translate(Exception ex)
        {
            switch (ex)
            {
                case FtpException _:
                    return ex;
                case FtpCommandException command:
                    // FluentFTP's message reads "Code: 530 Message: Login incorrect."; Rebex's
                    // "Login incorrect (530).".
                    var text = Regex.Replace(command.Message, @"^Code:\s*\S+\s*Message:\s*", "").TrimEnd('.');
                    return new FtpException($"{text} ({command.CompletionCode}).", FtpExceptionStatus.ProtocolError, ex);
                case OperationCanceledException _:
                    return new FtpException("Operation was aborted.", FtpExceptionStatus.OperationAborted, ex);
                case TimeoutException _:
                    return new FtpException("Timeout exceeded.", FtpExceptionStatus.Timeout, ex);
                case SocketException _:
                case IOException _:
                    return new FtpException(ex.Message, FtpExceptionStatus.ConnectFailure, ex);
                default:
                    return new FtpException(ex.Message, FtpExceptionStatus.UnclassifiableError, ex);
            }
        }
    }
}
