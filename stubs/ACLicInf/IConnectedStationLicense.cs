// Stand-in for ACLicInf.IConnectedStationLicense of the licence-server interface library: a
// station connected to a licence server. The code only passes the array on, so no member is
// declared.
namespace ACLicInf
{
    public interface IConnectedStationLicense
    {
    }
}
