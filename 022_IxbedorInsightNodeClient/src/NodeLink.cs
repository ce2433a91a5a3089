/*
 * Identifies one node by key, host and port. A null or empty key or host throws
 * ArgumentNullException; any port is accepted.
 */
using System;

namespace Ixbedor.Insight.Node.Client {
  public sealed class NodeLink {
    public NodeLink(string key, string host, int port) {
      if (String.IsNullOrEmpty(key)) {
        throw new ArgumentNullException("key");
      }

      if (String.IsNullOrEmpty(host)) {
        throw new ArgumentNullException("host");
      }

      Key = key;
      Host = host;
      Port = port;
    }

    public String Key { get; private set; }

    public String Host { get; private set; }

    public Int32 Port { get; private set; }

    /// <summary>
    /// For key n1, host h and port 8080 this returns "n1 at h:8080".
    /// </summary>
    public override string ToString() {
      return String.Format("{0} at {1}:{2}", Key, Host, Port);
    }
  }
}
