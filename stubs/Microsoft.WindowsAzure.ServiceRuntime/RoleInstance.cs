// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.RoleInstance (one running instance of an Azure
// role with its endpoints).
using System.Collections.Generic;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public class RoleInstance
    {
        internal RoleInstance(string id, IDictionary<string, RoleInstanceEndpoint> instanceEndpoints)
        {
            Id = id;
            InstanceEndpoints = instanceEndpoints;
        }

        public string Id { get; }

        public IDictionary<string, RoleInstanceEndpoint> InstanceEndpoints { get; }
    }
}
