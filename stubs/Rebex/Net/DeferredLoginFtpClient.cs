// Part of the Rebex FTP stand-in: a FluentFTP client whose connect pauses where it would log in,
// so Connect (TCP, greeting, TLS) and Login (USER/PASS and the rest of FluentFTP's connect) are two
// steps, as in Rebex.
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;

namespace Rebex.Net
{
    internal sealed class DeferredLoginFtpClient : AsyncFtpClient
    {
        private readonly TaskCompletionSource<bool> loginPoint = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource<NetworkCredential> login = new TaskCompletionSource<NetworkCredential>(TaskCreationOptions.RunContinuationsAsynchronously);

        public DeferredLoginFtpClient()
        {
            // Only makes the connect reach the login step; the real credentials come from Login.
            Credentials = new NetworkCredential();
        }

        /// <summary>
        /// Completes when the connection is ready for the login.
        /// </summary>
        public Task LoginPoint => loginPoint.Task;

        public void Login(string userName, string password)
        {
            login.TrySetResult(new NetworkCredential(userName, password));
        }

        protected override async Task Authenticate(CancellationToken token)
        {
            loginPoint.TrySetResult(true);
            var credentials = await login.Task.ConfigureAwait(false);
            Credentials = credentials;
            await Authenticate(credentials.UserName, credentials.Password, "", token).ConfigureAwait(false);
        }
    }
}
