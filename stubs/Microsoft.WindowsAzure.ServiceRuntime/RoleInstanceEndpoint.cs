// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.RoleInstanceEndpoint (an address a role
// instance listens on).
using System.Net;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public class RoleInstanceEndpoint
    {
        internal RoleInstanceEndpoint(IPEndPoint ipEndpoint, string protocol)
        {
            IPEndpoint = ipEndpoint;
            Protocol = protocol;
        }

        public IPEndPoint IPEndpoint { get; }

        public string Protocol { get; }
    }
}
