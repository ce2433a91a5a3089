/*
 * Forwards each command byte array to one DBWrapper held in a static field, shared by every
 * ServerImpl instance, and returns its reply unchanged.
 */
using IxbeDor.Insight.Common;
using System.ServiceProcess;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Ixbedor.Insight.BridgeService.Common;
using IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers;
using log4net;

namespace Ixbedor.Insight.BridgeService
{
	class ServerImpl : IBridgeService
	{
		private static readonly DBWrapper _dbWrapper = new DBWrapper(true);

		public byte[] DBWrapperMethod(byte[] message)
		{
			return _dbWrapper.OnCommand(message);
		}
	}
}
