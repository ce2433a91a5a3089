// Stand-in for Galtarix.SAL.Client.SALicClientReserveFeature of the licence-server client
// library: a reserve of a station licence.
namespace Galtarix.SAL.Client
{
    public class SALicClientReserveFeature
    {
        public long FeatureCountCurrent { get; set; }
    }
}
