// Stand-in for Galtarix.SAL.Client.Constants.Constants of the licence-server client library: the
// error numbers the client reports.
namespace Galtarix.SAL.Client.Constants
{
    public static class Constants
    {
        public enum SALicErrorCodes
        {
            kSALicErrNone = 0,
            kSALicErrNotConnected = 1,
            kSALicErrFailedToConnectLicServer = 2,
            kSALicErrFailedToHandleRequestFromAClient = 3
        }
    }
}
