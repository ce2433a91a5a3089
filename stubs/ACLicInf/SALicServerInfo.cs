// Stand-in for Galtarix.SAL.Inf.SALicServerInfo of the licence-server interface library: the
// name and port of one licence server.
namespace Galtarix.SAL.Inf
{
    public class SALicServerInfo
    {
        public SALicServerInfo(string serverName, int port)
        {
            ServerName = serverName;
            Port = port;
        }

        public string ServerName { get; private set; }

        public int Port { get; private set; }

        public override string ToString()
        {
            return ServerName + ":" + Port;
        }
    }
}
