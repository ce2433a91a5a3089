/*
 * Holds a server key and its server parameters as a data contract so both can be serialized; the
 * constructor rejects a null or empty key but accepts a null server.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Ixbedor.Insight.Node
{
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class NodeParameters
	{
		public NodeParameters(string serverKey, ServerParameters server)
		{
			if (string.IsNullOrEmpty(serverKey)) throw new ArgumentNullException(nameof(serverKey));
			this.ServerKey = serverKey;
			this.ServerParameters = server;
		}

		[DataMember]
		public string ServerKey { get; private set; }

		[DataMember]
		public ServerParameters ServerParameters { get; private set; }
	}
}
