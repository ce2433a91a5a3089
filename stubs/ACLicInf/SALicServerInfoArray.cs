using System.Collections.Generic;

// Stand-in for Galtarix.SAL.Inf.SALicServerInfoArray of the licence-server interface library:
// the list of licence servers a client knows, with the retry settings stored beside it.
namespace Galtarix.SAL.Inf
{
    public class SALicServerInfoArray : List<SALicServerInfo>
    {
        public SALicServerInfoArray(int retryCount, int retryIntervalSeconds, bool broadcast)
        {
            RetryCount = retryCount;
            RetryIntervalSeconds = retryIntervalSeconds;
            Broadcast = broadcast;
        }

        public int RetryCount { get; private set; }

        public int RetryIntervalSeconds { get; private set; }

        public bool Broadcast { get; private set; }
    }
}
