// Part of the Rebex FTP stand-in: a FluentFTP client whose Connect stops before the login, as
// Rebex's Connect does; Login then authenticates on the open connection.
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;

namespace Rebex.Net
{
    internal sealed class DeferredLoginFtpClient : AsyncFtpClient
    {
        public Task Login(string userName, string password, CancellationToken token)
        {
            return Authenticate(userName, password, "", token);
        }
    }
}
