using System;
using System.Collections.Generic;
using ACLicInf;
using Galtarix.SAL.Inf;

// Stand-in for Galtarix.SAL.Client.SALicClientConnection of the licence-server client library.
// There is no licence server here, so this connection always refuses: Init throws
// SALicClientException (kSALicErrFailedToConnectLicServer) naming the server it was pointed at,
// and every call that needs a connected server throws kSALicErrNotConnected. It opens no socket,
// makes no key and hands out no licence. The list of known servers (Load/SaveServerInfoList)
// is kept for the life of the process, as the real client keeps it in its shared file.
namespace Galtarix.SAL.Client
{
    public class SALicClientConnection : IDisposable
    {
        private static readonly object _sync = new object();
        private static SALicServerInfoArray _savedServers;

        private SALicServerInfo _server;
        private bool _connected;

        public bool Retry { get; set; }

        public string ServerName
        {
            get { return _server == null ? string.Empty : _server.ServerName; }
        }

        public SALicServerInfoArray LoadServerInfoList()
        {
            lock (_sync)
            {
                var list = new SALicServerInfoArray(30, 300, false);
                if (_savedServers != null)
                    list.AddRange(_savedServers);
                return list;
            }
        }

        public void SaveServerInfoList(SALicServerInfoArray servers)
        {
            lock (_sync)
            {
                _savedServers = new SALicServerInfoArray(servers.RetryCount, servers.RetryIntervalSeconds, servers.Broadcast);
                _savedServers.AddRange(servers);
            }
        }

        public void SetExplicitServerInfo(SALicServerInfo server)
        {
            _server = server;
        }

        /// <summary>
        /// Always refuses: no licence server can be reached from here.
        /// </summary>
        public void Init(SALicClientOptions options)
        {
            _connected = false;
            string server = _server == null ? "(no server set)" : _server.ToString();
            throw new SALicClientException((int)Constants.Constants.SALicErrorCodes.kSALicErrFailedToConnectLicServer,
                string.Format("The licence server {0} refused the connection of {1}.", server, options == null ? null : options.DebugName));
        }

        public bool HasLicense(int licenseId)
        {
            EnsureConnected();
            return false;
        }

        public IConnectedStationLicense[] GetConnectedStations()
        {
            EnsureConnected();
            return new IConnectedStationLicense[0];
        }

        public void GetServerInfo(out ServerData<DateTime> serverTime, out ServerData<int> version, out ServerData<bool> timeBased,
            out ServerData<int> productSerialNumber, out ServerData<string> displayProductSerialNumber,
            out ServerData<string> realDisplayProductSerialNumber, out ServerData<string> displayProductSerialNumber2,
            out ServerData<string> activationCode, out ServerData<int> lastUnlock, out ServerData<List<SALicClientInfo>> licenses,
            out ServerData<Dictionary<int, string>> applicationIds, out Exception backgroundException,
            out ServerData<string> expireSoonWarning, out ServerData<int> unlockCode, out ServerData<List<string>> machineIds)
        {
            EnsureConnected();
            serverTime = null;
            version = null;
            timeBased = null;
            productSerialNumber = null;
            displayProductSerialNumber = null;
            realDisplayProductSerialNumber = null;
            displayProductSerialNumber2 = null;
            activationCode = null;
            lastUnlock = null;
            licenses = null;
            applicationIds = null;
            backgroundException = null;
            expireSoonWarning = null;
            unlockCode = null;
            machineIds = null;
        }

        public void Dispose()
        {
            _connected = false;
        }

        private void EnsureConnected()
        {
            if (!_connected)
                throw new SALicClientException((int)Constants.Constants.SALicErrorCodes.kSALicErrNotConnected,
                    "Not connected to a licence server.");
        }
    }
}
