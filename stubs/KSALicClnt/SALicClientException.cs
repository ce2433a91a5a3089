using System;

// Stand-in for Galtarix.SAL.Client.SALicClientException of the licence-server client library: a
// client-side licence error with its number (Constants.SALicErrorCodes).
namespace Galtarix.SAL.Client
{
    [Serializable]
    public class SALicClientException : Exception
    {
        public SALicClientException(int error, string message)
            : base(message)
        {
            Error = error;
        }

        public int Error { get; private set; }
    }
}
