// Stand-in for Galtarix.SAL.Client.SALicClientOptions of the licence-server client library: the
// options a client connection is initialised with.
namespace Galtarix.SAL.Client
{
    public class SALicClientOptions
    {
        public string DebugName { get; set; }
    }
}
