/*
 * Converts between a semicolon-separated list of host:port pairs and LicServerInfo objects, and
 * checks one server by opening a client connection to it. GetLicSvrs parses and filters a
 * configuration string into a list, GetConfigString writes such a list back in the same format,
 * and CheckConnection works on a single instance whose ServerName and Port must be set first. The
 * two separator constants are shared by parsing and formatting, so changing one changes both
 * directions.
 */
namespace Installer.Controls
{
    using System.Collections.Generic;
    using System.Text;
    using Galtarix.SAL.Client;
    using Galtarix.SAL.Inf;

    public class LicServerInfo
    {
        public string ServerName { get; set; }
        public int Port { get; set; }

        private const char ServerSeparator = ';';
        private const char PortSeparator = ':';

        /// <summary>
        /// Returns normally unless a call on the connection throws; whatever GetServerInfo reports
        /// through its out parameters stays local, so to a caller success means only that no
        /// exception escaped.
        /// </summary>
        public void CheckConnection()
        {
            try
            {
                using (SALicClientConnection salConn = new SALicClientConnection())
                {
                    salConn.Retry = false;

                    SALicServerInfo info = new SALicServerInfo(this.ServerName, this.Port);

                    SALicServerInfoArray serverList = salConn.LoadServerInfoList();

                    if (serverList == null)
                    {
                        serverList = new SALicServerInfoArray(30, 300, false); 
                    }

                    // The given server is added and saved only when the stored list is empty, so
                    // an existing non-empty list is left as it was; the server used for this check
                    // is set explicitly on the next step either way.
                    if (serverList.Count == 0)
                    {
                        serverList.Add(info);
                        salConn.SaveServerInfoList(serverList); 
                    }

                    salConn.SetExplicitServerInfo(info);

                    SALicClientOptions options = new SALicClientOptions();
                    options.DebugName = "RALNETOR_Listener_Installer";

                    // Init comes after SetExplicitServerInfo, so the explicit server is already in
                    // place when the connection is initialised.
                    salConn.Init(options);

                    ServerData<System.DateTime> curServerDate;
                    ServerData<int> nCountAll;
                    ServerData<bool> bLicensingIsTimeBased;
                    ServerData<int> nNumberOfDaysLeft;
                    ServerData<string> version32ServerFullName;
                    ServerData<string> version64ServerFullName;
                    ServerData<string> version32NotarizedSrvFullName;
                    ServerData<string> version64NotarizedSrvFullName;
                    ServerData<int> nActiveActivations;
                    ServerData<List<SALicClientInfo>> oActiveActivations;
                    ServerData<Dictionary<int, string>> mapItemNames;
                    System.Exception exception;
                    ServerData<string> serverFullName;
                    ServerData<int> nServerVersion;
                    ServerData<List<string>> mapItemTranslations;

                    salConn.GetServerInfo(out curServerDate, out nCountAll, out bLicensingIsTimeBased, 
                    out nNumberOfDaysLeft, out version32ServerFullName, out version64ServerFullName, 
                    out version32NotarizedSrvFullName, out version64NotarizedSrvFullName, 
                    out nActiveActivations, out oActiveActivations, out mapItemNames, out exception, 
                    out serverFullName, out nServerVersion, out mapItemTranslations);

                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty list for null, empty or whitespace input. Example: "Host1:8080;
        /// host1:9090;bad;h2:0" yields only Host1 with port 8080, since " host1" matches it
        /// case-insensitively after trimming, "bad" has no colon and port 0 is out of range.
        /// </summary>
        public static List<LicServerInfo> GetLicSvrs(string strLicSvrs)
        {
            var licInfoList = new List<LicServerInfo>();

            if (!string.IsNullOrWhiteSpace(strLicSvrs))
            {
                string[] serverArray = strLicSvrs.Split(ServerSeparator);
                var allServers = new List<string>();
                foreach (string sSvr in serverArray)
                {
                    string[] serverStruArray = sSvr.Split(PortSeparator);
                    // Entries with no colon or with more than one colon are skipped, as are those
                    // with a blank name.
                    if (serverStruArray.Length == 2 && !string.IsNullOrWhiteSpace(serverStruArray[0]))
                    {
                        string sServer = serverStruArray[0].Trim();
                        string sServerLower = sServer.ToLowerInvariant();
                        int nPort;
                        if (int.TryParse(serverStruArray[1].Trim(), out nPort) &&
                                nPort > 0 && nPort <= 65535 && !allServers.Contains(sServerLower))
                        {
                            // Duplicates are found on the lower-cased name while the stored
                            // ServerName keeps its original case; the first occurrence wins,
                            // whatever its port.
                            allServers.Add(sServerLower);
                            licInfoList.Add(new LicServerInfo
                            {
                                ServerName = sServer,
                                Port = nPort
                            });
                        }
                    }
                }
            }

            return licInfoList;
        }

        /// <summary>
        /// Writes name:port pairs joined by semicolons, the format GetLicSvrs reads. An empty list
        /// gives an empty string, and names and ports are written without any check.
        /// </summary>
        public static string GetConfigString(List<LicServerInfo> oLicSvrs)
        {
            StringBuilder licConfigString = new StringBuilder();
            foreach (LicServerInfo oLicSvr in oLicSvrs)
            {
                licConfigString.Append(oLicSvr.ServerName);
                licConfigString.Append(PortSeparator);
                licConfigString.Append(oLicSvr.Port);
                licConfigString.Append(ServerSeparator);
            }
            // Every pair is followed by a separator, so TrimEnd removes the trailing one.
            return licConfigString.ToString().TrimEnd(ServerSeparator);

        }

    }


}
