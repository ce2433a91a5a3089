// Stand-in for Rebex.Net.FtpSecurity (paid Rebex.Ftp): how TLS is started on the control connection.
namespace Rebex.Net
{
    public enum FtpSecurity
    {
        Unsecure,
        Explicit,
        Implicit
    }
}
