using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Analyzer;
using Ixbedor.Insight.Node.Client;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using WcfDataService.Properties;

namespace WcfDataService.Code.Nodes
{
    /// <summary>
    /// Owns the node clients it holds: disposing the master disposes every client, so clients
    /// handed to it must not be disposed elsewhere.
    /// </summary>
    internal sealed class MasterNode : IDisposable
    {
        /// <summary>The exception additional data key identifying the node if available.</summary>
        public const string NodeKey = "NodeKey";

        private MasterNode(ServiceProvider services, GlobalPlan plan, IEnumerable<NodeClientValue> clients)
        {
            if (services == null)
                throw new ArgumentNullException("services");

            if (plan == null)
                throw new ArgumentNullException("plan");

            if (clients == null)
                throw new ArgumentNullException("clients");

            Services = services;
            Log = Services.DataProcessingService.Log;
            Plan = plan;
            PlanFinder = new PlanFinder(Plan.Servers);
            // The clients are copied into a keyed collection here, so later changes to the source
            // sequence do not affect routing.
            Clients = new NodeClientCollection(clients).AsReadOnly();

            if (Log.IsEnabled())
            {
                // The plan is serialized only when logging is enabled, which avoids the cost of
                // building the XML otherwise.
                var xml = Plan.SerializeToXml(true);
                // The client sequence is enumerated again here after being copied above, so it
                // should be safe to enumerate more than once.
                var clientLinks = string.Join(Environment.NewLine, clients.Select(item => item.Link));
                Log.Print("/* MasterNode initialized with plan:{0}{1}{0}and clients:{0}{2} */",
                          Environment.NewLine, xml, clientLinks);
            }
        }

        /// <summary>Gets the current service provider.</summary>
        public ServiceProvider Services { get; private set; }

        /// <summary>Gets the current application logger.</summary>
        public LogParameter Log { get; private set; }

        /// <summary>Gets a copy of the plan accordingly to the actual distribution of Insight nodes.</summary>
        private GlobalPlan Plan { get; set; }

        /// <summary>Gets an object finding a plan key by query parameters according to the plan.</summary>
        public PlanFinder PlanFinder { get; private set; }

        /// <summary>Gets a collection of clients ready to be used for object analytics.</summary>
        public ReadOnlyKeyedItemCollection<string, NodeClientValue> Clients { get; private set; }

        /// <summary>Initializes and returns a new instance of the <see cref="MasterNode"/> class.</summary>
        /// <param name="services">Service provider for this request.</param>
        /// <param name="force"><see langword="true"/> to try create clients even when a site is unavailable;
        ///                     <see langword="false"/> to skip unavailable sites.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>
        /// A task with result of new instance of the <see cref="MasterNode"/> class that has
        /// the distribution of nodes with the plan loaded from the XML configuration, or
        /// <see langword="null"/> if no node map is configured.
        /// </returns>
        public static async Task<MasterNode> Create(ServiceProvider services, bool force = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            var xml = Settings.Default.NodeMap;

            // A missing map, or one with no nodes or no plans, means distribution is not
            // configured, and null is returned instead of an empty master.
            if (xml == null || !xml.Nodes.Any() || !xml.Plans.Any())
                return null;

            var map = NodeMap.FromXml(xml);
            var resolver = ServiceProjectResolver.Create(services);
            var plan = NodeAnalyzer.CreatePlanFromXml(xml, resolver);
            var nodeMaster = await Create(services, plan, map.Nodes, force, cancellationToken);

            return nodeMaster;
        }

        /// <summary>Initializes and returns a new instance of the <see cref="MasterNode"/> class.</summary>
        /// <param name="services">Service provider for this request.</param>
        /// <param name="globalPlan">Global plan of how nodes are distributed.</param>
        /// <param name="nodeLinks">A collection of node links identifying Insight nodes.</param>
        /// <param name="force"><see langword="true"/> to try create clients even when a site is unavailable;
        ///                     <see langword="false"/> to skip unavailable sites.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>
        /// A task with result of new instance of the <see cref="MasterNode"/> class that has
        /// the specified distribution of nodes with corresponding runtime clients.
        /// </returns>
        public static async Task<MasterNode> Create(ServiceProvider services,
                                                    GlobalPlan globalPlan, IEnumerable<NodeLink> nodeLinks,
                                                    bool force, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (globalPlan == null)
                throw new ArgumentNullException("globalPlan");

            if (nodeLinks == null)
                throw new ArgumentNullException("nodeLinks");

            // Links whose key has no server in the plan are dropped here, so the client set is at
            // most the intersection of the map and the plan.
            var syncData = from node in nodeLinks
                           select new { node, server = globalPlan.Servers.GetItemOrDefault(node.Key) };

            var tasks = from item in syncData.Where(item => item.server != null)
                        select NodeClientValue.Create(item.node, item.server, force, null, services.DataProcessingService.Log, cancellationToken);

            // All clients are created concurrently; one slow node delays the whole result until
            // its task completes or is cancelled.
            var results = await Task.WhenAll(tasks);
            // NodeClientValue.Create returns null for a node it skips, which happens for
            // unavailable sites when force is false, so those nodes are left out without failing
            // the master.
            var clients = results.Where(item => item != null);
            var master = new MasterNode(services, globalPlan, clients);

            return master;
        }

        /// <summary>Updates runtime nodes according to the current plan with
        ///          new actual data that was read from the data sources.</summary>
        /// <param name="updates">An array of object updates to be sent to runtime nodes.</param>
        /// <returns>An awaitable task.</returns>
        public async Task UpdateData(ObjectUpdate[] updates)
        {
            if (updates == null)
                throw new ArgumentNullException("updates");

            // Failures are logged and swallowed, so callers never see an exception from a failed
            // push; a partial update can leave some nodes stale.
            try
            {
                var calculations = from update in updates
                                   from node in PlanFinder.FindNodes(update)
                                   select new { update, node };

                // Updates are grouped by server key so each node gets one batched call. An update
                // that maps to several nodes is sent to each of them, and servers with no
                // connected client are skipped silently.
                var tasks = from item in calculations
                            group item.update by item.node.ServerKey into items
                            let client = Clients.GetItemOrDefault(items.Key)
                            where client != null
                            select client.UpdateData(items.ToArray());

                await Task.WhenAll(tasks);
            }
            catch (Exception ex)
            {
                // The whole update array is written into the message, so its length grows with the
                // batch size.
                var message = string.Format("MasterNode::UpdateData({0})", string.Join(", ", updates.AsEnumerable()));
                LogNodeException(ex, message);
            }
        }

        /// <summary>Sends an object analytics query to a single node based on the specified query parameters.</summary>
        /// <param name="project">Node object analytics query definition.</param>
        /// <param name="parameters">Parameters for an object analytics query.</param>
        /// <param name="log">An optional parameter specifying if and how to log actions.</param>
        /// <returns>An asynchronous task with the result of the specified analytics query.</returns>
        public async Task<ResultTable> Calculate(Project project, ObjectQueryParameters parameters, LogParameter log = null)
        {
            const string additionalMessage = "MasterNode::Calculate";

            // Argument, lookup and state errors are logged plainly, while WCF faults,
            // communication errors and timeouts go through LogNodeException to name the node. Any
            // other exception type propagates to the caller.
            try
            {
                var calculation = new MasterNodeCalculation(this, project, log);
                return await calculation.CalculateAsync(parameters);
            }
            catch (ArgumentException ex)
            {
                Log.PrintException(ex);
            }
            catch (KeyNotFoundException ex)
            {
                Log.PrintException(ex);
            }
            catch (InvalidOperationException ex)
            {
                Log.PrintException(ex);
            }
            catch (FaultException<ExceptionDetail> ex)
            {
                LogNodeException(ex, additionalMessage);
            }
            catch (CommunicationException ex)
            {
                LogNodeException(ex, additionalMessage);
            }
            catch (TimeoutException ex)
            {
                LogNodeException(ex, additionalMessage);
            }

            // Reached only after a caught failure; a null result means the query failed rather
            // than returned an empty table.
            return null;
        }

        /// <summary>Finds a client from the collection of node clients.</summary>
        /// <param name="parameters">Object analytics query parameters.</param>
        /// <param name="planKey">The key to be used to find the appropriate report plan on the node server.</param>
        /// <returns>The matching <see cref="NodeClientValue"/> if the specified query parameters are valid;
        ///          otherwise, <see langword="null"/>.</returns>
        public NodeClientValue FindNode(ObjectQueryParameters parameters, out string planKey)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            NodeClientValue value;
            var result = PlanFinder.FindNode(parameters);

            // Both an unmatched plan and a plan server without a live client give null, because
            // unreachable nodes were dropped when the master was created.
            if (result == null || !Clients.TryGetItem(result.ServerKey, out value))
            {
                // Set to empty rather than null so the out value is always assigned and callers
                // can use it without a null check.
                planKey = string.Empty;
                return null;
            }

            planKey = result.ObjectPlanKey;

            return value;
        }

        /// <summary>
        /// Prefixes the log message with the node key when the failing call attached one under
        /// NodeKey in the exception data; otherwise only the exception message is used.
        /// </summary>
        private void LogNodeException(Exception ex, string additionalMessage)
        {
            var key = ex.Data[NodeKey];
            var nodeKey = (key == null) ? ex.Message : string.Format("Node \"{0}\". {1}", key, ex.Message);
            Log.PrintException(ex, additionalMessage + " " + nodeKey);
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or
        ///          resetting unmanaged resources.</summary>
        public void Dispose()
        {
            var clients = Clients.ToArray();
            Disposable.DisposeAll(clients);
        }
    }
}
