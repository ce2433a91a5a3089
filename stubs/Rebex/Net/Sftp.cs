// Stand-in for Rebex.Net.Sftp (paid Rebex.Sftp): the SFTP client calls 009 makes, handed on to
// SSH.NET's SftpClient. SSH.NET connects and authenticates in one step, so Connect keeps the
// address and Login opens the session.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using Rebex.Legacy;

namespace Rebex.Net
{
    public class Sftp : NetworkSession
    {
        private SftpClient client;
        private string host;
        private int port;
        private SftpDownloadAsyncResult transfer;
        private long transferred;

        public event SftpTransferProgressEventHandler TransferProgress;

        public event SftpCommandSentEventHandler CommandSent;

        public void Connect(string serverName, int serverPort)
        {
            // No network traffic happens here, so an unreachable server or a failed SSH handshake
            // surfaces as a failure of Login rather than of Connect, unlike Rebex, whose Connect
            // opens the connection.
            host = serverName;
            port = serverPort;
        }

        public void Login(string userName, string password)
        {
            client?.Dispose();
            client = new SftpClient(host, port, userName, password);
            client.ConnectionInfo.Timeout = TimeSpan.FromMilliseconds(Timeout);
            client.OperationTimeout = TimeSpan.FromMilliseconds(Timeout);
            Run(() => client.Connect());
        }

        public void ChangeDirectory(string remotePath)
        {
            OnCommand("cd " + remotePath);
            Run(() => client.ChangeDirectory(remotePath));
        }

        /// <summary>
        /// The entries of the current directory (without "." and "..").
        /// </summary>
        public SftpItemCollection GetList()
        {
            OnCommand("ls " + client.WorkingDirectory);
            var result = new SftpItemCollection();
            Run(() => result.AddRange(client.ListDirectory(client.WorkingDirectory)
                .Where(f => f.Name != "." && f.Name != "..")
                .Select(f => new SftpItem(f.Name, f.IsRegularFile, f.Length, f.LastWriteTime))));
            return result;
        }

        public IAsyncResult BeginGetFile(string remotePath, Stream outputStream, AsyncCallback callback, object state)
        {
            OnCommand("get " + remotePath);
            var localPath = (outputStream as FileStream)?.Name;
            transferred = 0;
            IAsyncResult result = null;
            Run(() => result = client.BeginDownloadFile(remotePath, outputStream, callback, state, bytes =>
            {
                transferred = (long)bytes;
                TransferProgress?.Invoke(this, new SftpTransferProgressEventArgs(localPath, remotePath, (long)bytes));
            }));
            transfer = (SftpDownloadAsyncResult)result;
            return result;
        }

        /// <summary>
        /// Bytes downloaded.
        /// </summary>
        public long EndGetFile(IAsyncResult asyncResult)
        {
            Run(() => client.EndDownloadFile(asyncResult));
            return transferred;
        }

        public void AbortTransfer()
        {
            if (transfer != null)
                transfer.IsDownloadCanceled = true;
        }

        public override void Dispose()
        {
            AbortTransfer();
            client?.Dispose();
        }

        private void OnCommand(string command)
        {
            CommandSent?.Invoke(this, new SftpCommandSentEventArgs(command));
        }

        private static void Run(Action operation)
        {
            try
            {
                operation();
            }
            catch (SftpException)
            {
                throw;
            }
            catch (SshOperationTimeoutException ex)
            {
                throw new SftpException(ex.Message, SftpExceptionStatus.Timeout, ex);
            }
            catch (SshConnectionException ex)
            {
                throw new SftpException(ex.Message, SftpExceptionStatus.ConnectFailure, ex);
            }
            catch (SocketException ex)
            {
                throw new SftpException(ex.Message, SftpExceptionStatus.ConnectFailure, ex);
            }
            catch (SshException ex)
            {
                throw new SftpException(ex.Message, SftpExceptionStatus.ProtocolError, ex);
            }
            catch (Exception ex) when (!(ex is SftpException))
            {
                throw new SftpException(ex.Message, SftpExceptionStatus.UnclassifiableError, ex);
            }
        }
    }
}
