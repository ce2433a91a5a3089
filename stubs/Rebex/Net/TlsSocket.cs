// Stand-in for Rebex.Net.TlsSocket (paid Rebex.Networking): the TLS connection a certificate came
// on (host and port).
namespace Rebex.Net
{
    public class TlsSocket
    {
        internal TlsSocket(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; }

        public int Port { get; }
    }
}
