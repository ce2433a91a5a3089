/*
 * Wraps one node's control and data clients behind a single object. Create opens the control
 * client, sends it the server plan, then opens the data client, and returns null instead of
 * throwing on cancellation or on the caught communication faults. Updates go through the control
 * client and calculations through the data client; every failure gets the node key added to its
 * Data before being rethrown. Dispose closes both clients.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Client;

namespace WcfDataService.Code.Nodes
{
	[DebuggerDisplay("{Link.Key}, {Link.Host}:{Link.Port}")]
	internal sealed class NodeClientValue : INodeDataAsync, IDisposable
	{
		/// <summary>
		/// Private so instances come only from Create, after the plan has already been sent; log
		/// may be null here.
		/// </summary>
		private NodeClientValue(NodeLink link, NodeControlClient control, NodeDataClient data, LogParameter log)
		{
			if (link == null)
			{
				throw new ArgumentNullException("link");
			}

			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			Link = link;
			ControlClient = control;
			DataClient = data;
			Log = log;
		}

		public NodeLink Link { get; private set; }

		private NodeControlClient ControlClient { get; set; }

		private NodeDataClient DataClient { get; set; }

		private LogParameter Log { get; set; }

		public static async Task<NodeClientValue> Create(NodeLink link, ServerPlan serverPlan,
			bool force = false, TimeSpan? timeout = null, LogParameter log = null, CancellationToken cancellationToken = default (CancellationToken))
		{
			if (link == null)
			{
				throw new ArgumentNullException("link");
			}

			if (serverPlan == null)
			{
				throw new ArgumentNullException("serverPlan");
			}

			// A cancellation requested before any connection is opened yields null, matching the
			// failure paths below.
			if (cancellationToken.IsCancellationRequested)
			{
				return null;
			}

			// Declared outside the try so the failure path can abort a control client created
			// before the fault.
			NodeControlClient control = null;
			try
			{
				control = new NodeControlClient(link);
				await control.SetPlanAsync(serverPlan, force);

				var data = new NodeDataClient(link);
				return new NodeClientValue(link, control, data, log);
			}
			catch (FaultException<NodeExceptionDetail> e)
			{
				log.PrintException(e, "NodeClientValue::Create Node \"{0}\"", link.Key);
			}
			catch (FaultException<ExceptionDetail> e)
			{
				log.PrintException(e, "NodeClientValue::Create Node \"{0}\"", link.Key);
			}
			catch (CommunicationException e)
			{
				log.PrintException(e, "NodeClientValue::Create Node \"{0}\"", link.Key);
			}
			catch (TimeoutException e)
			{
				log.PrintException(e, "NodeClientValue::Create Node \"{0}\"", link.Key);
			}

			// Reached only after a caught fault; Abort drops the WCF channel at once instead of
			// the graceful Close used by Dispose.
			if (control != null)
			{
				control.Abort();
			}

			return null;
		}

		public async Task UpdateData(ObjectUpdate[] updates)
		{
			try
			{
				await ControlClient.UpdateDataAsync(updates);
			}
			catch (Exception e)
			{
				// Tags the exception with the node key so a caller working across many nodes can
				// tell which one failed; the bare throw keeps the original stack trace.
				e.Data.Add("NodeKey", Link.Key);
				throw;
			}
		}
	    
		public ResultTable Calculate(ObjectQueryParameters parameters, CalculationOptions options)
		{
			try
			{
				return DataClient.Calculate(parameters, options);
			}
			catch (Exception e)
			{
				e.Data.Add("NodeKey", Link.Key);
				throw;
			}
		}

		public async Task<ResultTable> CalculateAsync(ObjectQueryParameters parameters, CalculationOptions options = null)
		{
			try
			{
				return await DataClient.CalculateAsync(parameters, options);
			}
			catch (Exception e)
			{
				e.Data.Add("NodeKey", Link.Key);
				throw;
			}
		}

		public void Dispose()
		{
			ControlClient.Close();
			DataClient.Close();
		}
	}
}
