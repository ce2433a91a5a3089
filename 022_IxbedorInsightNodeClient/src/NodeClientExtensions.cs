/*
 * Builds a node's data or control endpoint address by formatting the configured mask with the host
 * as placeholder 0 and the port as placeholder 1. A null node throws ArgumentNullException.
 */
using System;

namespace Ixbedor.Insight.Node.Client {
  internal static class NodeClientExtensions {
    public static string GetNodeDataAddress(this NodeLink node) {
      if (node == null) {
        throw new ArgumentNullException("node");
      }

      return string.Format(Properties.Settings.Default.NodeDataMask, node.Host, node.Port);
    }

    public static string GetNodeControlAddress(this NodeLink node) {
      if (node == null) {
        throw new ArgumentNullException("node");
      }

      return string.Format(Properties.Settings.Default.NodeControlMask, node.Host, node.Port);
    }
  }
}
