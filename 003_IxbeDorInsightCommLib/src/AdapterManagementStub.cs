/*
 * Server whose every accepted socket becomes an AdapterManagementConnection sharing one
 * IAdapterManager, so all clients' commands reach the same manager.
 */
using IxbeDor.Insight.DataDefs.Adapter;
using System.Net.Sockets;

namespace IxbeDor.Insight.CommLib
{
    public class AdapterManagementStub : AsyncServer
    {
        private readonly IAdapterManager _manager;

        public AdapterManagementStub(IAdapterManager manager)
        {
            _manager = manager;
        }

        protected override AsyncConnection CreateConnection(Socket s)
        {
            return new AdapterManagementConnection(s, _manager);
        }
    }
}
