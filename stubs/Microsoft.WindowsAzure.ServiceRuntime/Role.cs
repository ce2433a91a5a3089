// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.Role (a role of an Azure cloud service and its
// running instances).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public class Role
    {
        internal Role(string name, IList<RoleInstance> instances)
        {
            Name = name;
            Instances = new ReadOnlyCollection<RoleInstance>(instances);
        }

        public string Name { get; }

        public ReadOnlyCollection<RoleInstance> Instances { get; }
    }
}
