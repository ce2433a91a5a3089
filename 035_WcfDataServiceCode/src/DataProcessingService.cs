using System;
using System.IO;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using Ixbedor.Insight.Node.Analyzer;
using log4net;
using System.Threading;
using System.Threading.Tasks;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Client;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.DataDefs.SpatialTypes;
using WcfDataService.Code.Nodes;

namespace WcfDataService.Code
{
	/// <summary>
	/// Holds the single master node used for node calculations and swaps it under a reader/writer
	/// lock, so requests read a stable reference while updates replace it.
	/// </summary>
	internal sealed partial class DataProcessingService : IDisposable
	{


		private ReaderWriterLockSlim MasterNodeLock { get; set; } = new ReaderWriterLockSlim();

		// We should use locking while using the master node. It could be changed during it is used, thus killed.
		private MasterNode MasterNode { get; set; }

		/// <summary>
		/// Only the read of the reference is locked; the caller uses the returned node after the
		/// lock is released, so it may be disposed by a concurrent update while in use.
		/// </summary>
		private MasterNode GetMasterNode()
		{
			MasterNode masterNode;
			using (MasterNodeLock.LockRead())
				masterNode = MasterNode;
			return masterNode;
		}

		public void UpdateMasterNode(GlobalPlan globalPlan, IEnumerable<NodeLink> nodeLinks, bool force)
		{
			UpdateMasterNode(() => MasterNode.Create((ServiceProvider)Services, globalPlan, nodeLinks, force));
		}

#if OLD_NODE_MAP // old node-map API (MasterNode.Create without links) is in no part; no callers
		public void UpdateMasterNode(bool force)
		{
			UpdateMasterNode(() => MasterNode.Create(Services, force));
		}
#endif

		/// <summary>
		/// The old node is disposed before the new one is created, and the new one is awaited while
		/// the write lock is held. Readers block for the whole creation, and if creation fails,
		/// MasterNode is left null.
		/// </summary>
		private void UpdateMasterNode(Func<Task<MasterNode>> create)
		{
			if (create == null)
				throw new ArgumentNullException("create");

			// Note: Locking here means; a request might perform actions with a transitioning node.
			using (MasterNodeLock.LockWrite())
			{
				var old = MasterNode;
				if (old != null)
					old.Dispose();
				MasterNode = null;

				var creation = create();

				MasterNode = creation.Result;
			}
		}

		/// <summary>
		/// Does nothing when no master node exists. Otherwise it blocks until the node has applied
		/// the updates.
		/// </summary>
		public void UpdateData(ObjectUpdate[] updates)
		{
			if (updates == null)
				throw new ArgumentNullException("updates");

			// The read lock is held while the node is used, so an update cannot dispose it mid-use.
			using var nodeLock = MasterNodeLock.LockRead();
			var node = MasterNode;
			if (node != null)
			{
				var update = node.UpdateData(updates);
				update.Wait();
			}
		}

		/// <summary>
		/// Builds a plan from the project and links only its first server to the host and port in
		/// the settings. First() throws if the plan has no servers.
		/// </summary>
#if OLD_NODE_MAP // old node-map API (NodeAnalyzer.CreatePlanFromProject, node host settings) is in no part; no callers
		public void SetupDefaultHost(Project project)
		{
			var plan = NodeAnalyzer.CreatePlanFromProject(project);
			var server = plan.Servers.First();
			var nodeLink = new NodeLink(server.ServerKey, Properties.Settings.Default.DefaultNodeHost, Properties.Settings.Default.DefaultNodePort);
			UpdateMasterNode(plan, new[] { nodeLink }, true);
		}
#endif

		/// <summary>
		/// Returns null whenever the node cannot answer (no node, node processing disabled, or the
		/// query filter rejects the query), which tells GetValues to fall back to the database.
		/// </summary>
		private ResultTable GetNodeValues(ReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			// The read lock is held while the node is used, so an update cannot dispose it mid-use.
			using var nodeLock = MasterNodeLock.LockRead();
			var node = MasterNode;
			if (node == null || parameters.IsNodeProcessingDisabled)
			{
				// The log is dereferenced here without a null check, unlike the filter branch
				// below.
				if (node != null)
					#region Extensive Logging
					log.Print("/* Node Processing is disabled. */");
					#endregion
				return null;
			}

			var queryParameters = parameters.AsQueryParameters(project);

			var message = NodeQueryFilter.Satisfy(project, queryParameters);
			// A non-empty message from the filter means the query cannot be run on the node.
			if (!string.IsNullOrEmpty(message))
			{
				#region Extensive Logging
				if (log != null)
					log.Print("/* Node Processing is not possible: {0} */", message);
				#endregion

				return null;
			}

			#region Extensive Logging
			using (log.Begin("GetNodeValues", Lazy.Create(() => queryParameters.ToLogString(project))))
			#endregion
			{
				var calculate = node.Calculate(project, queryParameters, log);

				return calculate.Result;
			}
		}

		private ResultTable GetDatabaseValues(ReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			#region Extensive Logging
			using (log.Begin("GetDatabaseValues", Lazy.Create(() => parameters.ToLogString(project))))
			#endregion
			{
				var reader = (ObjectResultReader)(!parameters.UseMetricReaders ? new RecordResultReader(Services, log) : new MetricResultReader(Services, log));

				int totalAmount;
				var result = reader.GetValues(parameters, project, out totalAmount);
				// A total of -1 or less from the reader means it is unknown, so it is stored as
				// null rather than as a count.
				result.TotalRowCount = totalAmount <= -1 ? (int?)null : totalAmount;

				return result;
			}
		}

			#region Extensive Logging
			#endregion

		/// <summary>
		/// Map layers come only from the metric reader, so record-based parameters are rejected. A
		/// null reader result becomes an empty list, so callers never get null.
		/// </summary>
		public IList<GeometryLayer> GetMapValues(ReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (!parameters.UseMetricReaders)
				throw new ArgumentException("!parameters.UseMetricReaders", "parameters");

			#region Extensive Logging
			using (log.Begin("DataProcessingServices::GetMapValues", null))
			#endregion
			{
				var reader = new MetricResultReader(Services, log);

				var result = reader.GetGeoShapeValues(parameters, project);

				return result != null ? new List<GeometryLayer> { result } : new List<GeometryLayer>();
			}
		}

		public PinLayer GetPinValues(ReaderParameters parameters, Project project, LogWriter log = null)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			#region Extensive Logging
			using (log.Begin("DataProcessingServices::GetPinValues", null))
			#endregion
			{
				var reader = (ObjectResultReader)(!parameters.UseMetricReaders ? new RecordResultReader(Services, log) : new MetricResultReader(Services, log));

#if OLD_PIN_QUERY // 011's pin query builders are out of 011's build; GeoProvider.GetPins turns this into an empty layer
				var result = reader.GetPinValues(parameters, project);

				return result;
#else
				throw new InvalidOperationException("Pin queries are not available.");
#endif
			}
		}

		/// <summary>
		/// Disposes the current node before the lock, since GetMasterNode still needs the lock.
		/// </summary>
		public void Dispose()
		{
			var node = GetMasterNode();
			if (node != null)
				node.Dispose();

			MasterNodeLock.Dispose();
		}
	}
}
