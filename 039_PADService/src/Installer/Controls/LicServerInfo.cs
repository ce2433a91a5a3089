/*
 * Holds one license server's name and port, and converts between lists of these and a
 * semicolon-separated "name:port" configuration string. GetLicSvrs parses such a string and keeps
 * only entries that are well formed, in range and not duplicates. GetConfigString writes a list
 * back in the same format, so parsed input round-trips. CheckConnection opens a license client
 * connection to this server, saves the server when the client's stored list is empty, and queries
 * the server's status; any exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Galtarix.SAL.Client;
using Galtarix.SAL.Inf;
namespace Installer.Controls
{
    public class LicServerInfo
    {
        /// <summary>
        /// ServerSeparator splits the config string into entries, and PortSeparator splits each
        /// entry into its name and port.
        /// </summary>
        private const char ServerSeparator = ';';
        private const char PortSeparator = ':';
        public string ServerName { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// ServerName and Port must be set first. Any failure in the connection sequence reaches
        /// the caller as thrown, since the catch below only rethrows it.
        /// </summary>
        public void CheckConnection()
        {
            try
            {
                using (SALicClientConnection lc = new SALicClientConnection())
                {
                    lc.Retry = false;
                    // Create the SALicServerInfo object used to configure
                    // the connection
                    SALicServerInfo si = new SALicServerInfo(ServerName, Port);

                    // Retrieve the license server information
                    SALicServerInfoArray loadedServers = lc.LoadServerInfoList();

                    // Create a new list if the loaded list is null
                    if (loadedServers == null)
                    {
                        loadedServers = new SALicServerInfoArray(30, 300, false);
                    }
                    // A stored list that already has entries is left untouched. So this server is
                    // saved only when nothing was stored before; otherwise it is used just for
                    // this connection.
                    if (loadedServers.Count == 0)
                    {
                        // If there was no servers in the list
                        // save the license server info
                        loadedServers.Add(si);
                        lc.SaveServerInfoList(loadedServers);
                    }

                    // Set up the connection information
                    lc.SetExplicitServerInfo(si);

                    // Initialize the License Server Client.
                    SALicClientOptions opts = new SALicClientOptions();
                    opts.DebugName = "RALNETOR_Listener_Installer";
                    lc.Init(opts);
                    // These out variables receive the server's reported status from the
                    // GetServerInfo call below, and nothing in this method reads them afterward.
                    ServerData<DateTime> approxGmtTime;
                    ServerData<int> clntExpire;
                    ServerData<bool> dbg;
                    ServerData<int> devExpire;
                    ServerData<string> hostId;
                    ServerData<string> instanceId;
                    ServerData<string> macAddr;
                    ServerData<string> mutexId;
                    ServerData<int> numClients;
                    ServerData<List<SALicClientInfo>> regClients;
                    ServerData<Dictionary<int, string>> svcStat;
                    Exception serverConnectException;
                    ServerData<string> svrName;
                    ServerData<int> updateInterval;
                    ServerData<List<string>> instanceIdList;

                    // Verify that the License Server Client has retrieved
                    // information from the License Server successfully.

                    lc.GetServerInfo(out approxGmtTime, out clntExpire, out dbg, out devExpire,
                        out hostId, out instanceId, out macAddr, out mutexId, out numClients,
                        out regClients, out svcStat, out serverConnectException, out svrName,
                        out updateInterval, out instanceIdList);
                }
            }
            catch 
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty list for null, empty or whitespace input. Each entry needs exactly one
        /// colon, a non-blank name and a port from 1 to 65535. Names are trimmed and compared
        /// case-insensitively, and the first occurrence keeps its casing. Example: "srvA:1234;
        /// SRVA:99;bad;x:0" yields only srvA:1234, because SRVA repeats srvA, "bad" has no port and
        /// 0 is out of range.
        /// </summary>
        public static List<LicServerInfo> GetLicSvrs(string strLicSvrs)
        {
            List<LicServerInfo> licSvrs = new List<LicServerInfo>();
            if (!string.IsNullOrWhiteSpace(strLicSvrs))
            {
                List<string> tempSeverNames = new List<string>();
                foreach (string strLicSvr in strLicSvrs.Split(ServerSeparator))
                {
                    string[] loadedValues = strLicSvr.Split(PortSeparator);
                    if (loadedValues.Length == 2 && !string.IsNullOrWhiteSpace(loadedValues[0]))
                    {
                        string serverName = loadedValues[0].Trim();
                        string serverNameLowerCase = serverName.ToLowerInvariant();
                        int port;
                        if (int.TryParse(loadedValues[1].Trim(), out port) && port > 0 && port <= 65535 && !tempSeverNames.Contains(serverNameLowerCase))
                        {
                            tempSeverNames.Add(serverNameLowerCase);
                            licSvrs.Add(new LicServerInfo
                            {
                                ServerName = serverName,
                                Port = port
                            });
                        }
                    }
                }
            }
            return licSvrs;
        }

        /// <summary>
        /// Example: servers a:1 and b:2 give "a:1;b:2", and an empty list gives an empty string.
        /// </summary>
        public static string GetConfigString(List<LicServerInfo> oLicSvrs)
        {

            StringBuilder sbServerlist = new StringBuilder();
            foreach (LicServerInfo LicSvr in oLicSvrs)
            {
                //Port and server can't be empty because of validation we use here
                sbServerlist.Append(LicSvr.ServerName)
                    .Append(PortSeparator)
                    .Append(LicSvr.Port)
                    .Append(ServerSeparator);
            }
            // Every entry is written with a trailing separator, so the last one is trimmed off
            // here.
            return sbServerlist.ToString().TrimEnd(ServerSeparator);
        }
    }
}
