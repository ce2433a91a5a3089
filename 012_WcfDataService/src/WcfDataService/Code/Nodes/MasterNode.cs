/*
 * MasterNode routes data updates and calculation requests from the data service to remote nodes
 * chosen through a global plan. Create connects to the linked nodes concurrently and passes the
 * clients that connected to a private constructor, which builds a plan finder over the plan's
 * servers and a keyed client collection. UpdateData uses the plan finder to fan updates out per
 * server. The calculation methods call FindNode to pick one client and object plan key, then turn
 * that key into calculation options for the node call. Each public method catches a fixed set of
 * exception types, logs them and returns null or default instead of rethrowing; Dispose releases
 * the clients and the resolver.
 */
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Client;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LogWriter = IxbeDor.Insight.Common.LogWriter;

namespace WcfDataService.Code.Nodes
{
    /// <summary>
    /// Owns the node clients and the project resolver, so an instance must be disposed once it is
    /// no longer used.
    /// </summary>
    sealed class MasterNode : IDisposable
    {
        /// <summary>
        /// Key in an exception's Data dictionary that may hold the identifier of the node where the
        /// failure happened; LogNodeException reads it to put the node into the log text.
        /// </summary>
        public const string NodeKey = "NodeKey";


        #region Struct FindNodeResult
        /// <summary>
        /// Pairs the chosen node client with the object plan key to compute against. Callers detect
        /// "not found" by a null NodeClient, which is how Empty and default values look.
        /// </summary>
        public struct FindNodeResult
        {
            /// <summary>
            /// Empty is just the default struct value, with NodeClient and PlanKey both null.
            /// </summary>
            static FindNodeResult()
            {
                Empty = new FindNodeResult();
            }

            /// <summary>
            /// Both checks make every non-empty result carry a client and a non-empty key. An empty
            /// string also throws ArgumentNullException, and because that type derives from
            /// ArgumentException, the callers' ArgumentException handlers log it.
            /// </summary>
            public FindNodeResult(NodeClientValue nodeClient, string planKey)
            {
                if (nodeClient == null)
                {
                    throw new ArgumentNullException(nameof(nodeClient));
                }

                if (string.IsNullOrEmpty(planKey))
                {
                    throw new ArgumentNullException(nameof(planKey));
                }

                NodeClient = nodeClient;
                PlanKey = planKey;
            }

            public static FindNodeResult Empty { get; private set; }

            public NodeClientValue NodeClient { get; private set; }

            public string PlanKey { get; private set; }
        }
        #endregion


        /// <summary>
        /// Only reached from Create, which has already dropped null clients and made sure at least
        /// one remains.
        /// </summary>
        private MasterNode(ServiceProvider services, GlobalPlan plan, IEnumerable<NodeClientValue> clients)
        {
            #region Requirements
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (plan == null)
            {
                throw new ArgumentNullException(nameof(plan));
            }

            if (clients == null)
            {
                throw new ArgumentNullException(nameof(clients));
            }
            #endregion


            Services = services;
            // This service-wide log receives all caught exceptions. The optional log arguments of
            // the calculation methods only receive per-request messages.
            Log = Services.DataProcessingService.Log;

            Plan = plan;
            // The resolver is kept in a property so Dispose can release it. The plan finder gets a
            // cached wrapper of it together with the plan's server list.
            Resolver = ServiceProjectResolver.Create(services);
            PlanFinder = Ixbedor.Insight.Node.PlanFinder.Create(
                Resolver.AsCached(),
                Plan.Servers);

            // Materialises the sequence once, unless it is already a read-only collection, so that
            // both the client collection and the log text below enumerate the same items.
            var clientList = (clients as IReadOnlyCollection<NodeClientValue>) ?? clients.ToList();
            // UpdateData and FindNode look clients up in this collection by server key.
            Clients = new NodeClientCollection(clientList).AsReadOnly();

            // Flattens every server's object plans into a map from object plan key to server key.
            // For example, server "A" with plans "p1" and "p2" yields p1→A and p2→A.
            ServerByObjectPlan = Plan.Servers
                .SelectMany(s => s.Plans, (s, o) => Pair.Create(o.Key, s.ServerKey))
                .ToDictionary(null)
                .AsReadOnly();


            // Serialising the whole plan to formatted XML is only done when info logging is on.
            // The message lists the plan, then each client link on its own line.
            if (Log.IsInfoEnabled())
            {
                string planText = Plan.SerializeToXml(formatted: true);
                string clientsText = string.Join(Environment.NewLine, clientList.Select(item => item.Link));
                Log.Print("/* MasterNode initialized with plan:{0}{1}{0}and clients:{0}{2} */",
                          Environment.NewLine, planText, clientsText);
            }
        }


        /// <summary>
        /// Глобальный план.
        /// </summary>
        GlobalPlan Plan { get; set; }

        /// <summary>
        /// Сервисы.
        /// </summary>
        public ServiceProvider Services { get; private set; }

        /// <summary>
        /// Лог.
        /// </summary>
        public LogWriter Log { get; private set; }

        /// <summary>
        /// Резолвер проектов.
        /// </summary>
        ServiceProjectResolver Resolver { get; set; }

        /// <summary>
        /// Поисковик плана.
        /// </summary>
        public PlanFinder PlanFinder { get; private set; }

        /// <summary>
        /// Клиенты ноды.
        /// </summary>
        public ReadOnlyKeyedItemCollection<string, NodeClientValue> Clients { get; private set; }

        // Ключ - object plan key; Значение - server key.
        IReadOnlyDictionary<string, string> ServerByObjectPlan { get; set; }

        /// <summary>
        /// Creates object of <see cref="MasterNode"/>.
        /// </summary>
        public static async Task<MasterNode> Create(ServiceProvider services, GlobalPlan globalPlan,
                                                    IEnumerable<NodeLink> nodeLinks, bool force,
                                                    CancellationToken cancellationToken = default)
        {
            if (globalPlan == null)
            {
                throw new ArgumentNullException(nameof(globalPlan));
            }

            if (nodeLinks == null)
            {
                throw new ArgumentNullException(nameof(nodeLinks));
            }

            // A link is kept only if the global plan has a server with the same key. For example,
            // links A, B, C against plan servers A and C start two client creations, both running
            // concurrently and sharing the force flag, log and cancellation token.
            NodeClientValue[] clients = await Task
                .WhenAll(nodeLinks
                         .Select(node => new {node, serverPlan = globalPlan.Servers.GetItemOrDefault(node.Key)})
                         .Where(a => a.serverPlan != null)
                         .Select(a => NodeClientValue.Create(a.node, a.serverPlan, force,
                                                             log: services.DataProcessingService.Log,
                                                             cancellationToken: cancellationToken)))
                .ConfigureAwait(false);

            // A client creation that returned null is dropped. If none remain, Create returns null
            // rather than a MasterNode, so callers must check the result.
            var nonNullClients = clients.Where(item => item != null).ToList();
            if (!nonNullClients.Any())
            {
                return null;
            }

            return new MasterNode(services, globalPlan, nonNullClients);
        }

        #region Update

        /// <summary>
        /// Выполняет процесс обновления.
        /// </summary>
        public async Task UpdateData(ObjectUpdate[] updates)
        {
            if (updates == null)
            {
                throw new ArgumentNullException(nameof(updates));
            }

            // Each update can match several servers. The pairs are grouped by server key so each
            // server gets one call with all of its updates, and servers without a client are
            // skipped. For example, if u1 matches A and B and u2 matches A, then A receives [u1,
            // u2] and B receives [u1].
            IEnumerable<Task> tasks = updates
                .SelectMany(update => PlanFinder.FindPlanKeys(update), (update, node) => new {update, node})
                .GroupBy(a => a.node.ServerKey, a => a.update)
                .Select(items => new {items, client = Clients.GetItemOrDefault(items.Key)})
                .Where(a => a.client != null)
                .Select(a => a.client.UpdateData(a.items.ToArray()));
            try
            {
                // The query above is lazy, so it is evaluated while Task.WhenAll enumerates it
                // inside this try. Failures of FindPlanKeys are therefore caught here too.
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Awaiting WhenAll rethrows only the first failure. The log entry lists every
                // update, and the exception is swallowed, so callers cannot see that a node
                // failed.
                string logMsg = $"MasterNode::UpdateData({string.Join(", ", updates.AsEnumerable())})";
                LogNodeException(ex, logMsg);
            }
        }
        #endregion


        #region Calculate
        /// <summary>
        /// Выполняет расчеты.
        /// </summary>
        public Task<ResultTable> Calculate(Project project, ObjectQueryParameters parameters, LogWriter log = null)
        {
            const string LogMessage = nameof(MasterNode) + "::" + nameof(Calculate);
            try
            {
                // The task is returned without being awaited, so the handlers below only see
                // exceptions thrown before CalculateAsync hands back its task. Later failures
                // reach the caller through the task itself.
                var imp = new MasterNodeCalculation(this, project, log);
                return imp.CalculateAsync(parameters);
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
            catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> ex)
            {
                LogNodeException(ex, LogMessage);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                LogNodeException(ex, LogMessage);
            }
            catch (TimeoutException ex)
            {
                LogNodeException(ex, LogMessage);
            }

            // After a caught exception this returns a null Task rather than a completed one, so
            // callers must check for null before awaiting.
            return null;
        }

        /// <summary>
        /// Выполняет расчет на ноде.
        /// </summary>
        public async Task<T> Calculate<T>(Project project, ProcessReaderParameters parameters,
                                          Func<NodeClientValue, ProcessReaderParameters, CalculationOptions, Task<T>> method,
                                          LogWriter log = null)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            // typeof(T) renders as its full type name, so the text reads like
            // "MasterNode::Calculate<Namespace.ComponentData>".
            string LogMessage = nameof(MasterNode) + "::" + nameof(Calculate) + "<" + typeof(T) + ">";
            try
            {
                // The details writer has no underlying ILog and buffers in memory. It collects the
                // plan finder's trace so that trace can be printed only when no node is found.
                var detailsLog = log.IsInfoEnabled() ? LogWriter.Create((ILog) null, false).WithBuffer(true) : null;
                FindNodeResult findResult = FindNode(parameters, detailsLog);
                // No matching plan, or a plan whose server has no client, ends here. The buffered
                // finder trace is written to the caller's log and default(T) is returned, which is
                // null for the reference result types used below.
                if (findResult.NodeClient == null)
                {
                    log.Print("/* Could not calculate task with object \"{0}\" because Node not found.\n{1} */",
                              parameters.ObjectId, detailsLog.GetBuffer());

                    return default(T);
                }

                // The options carry the chosen object plan key, so the node computes against that
                // plan.
                CalculationOptions options = MasterNodeCalculation.CreateCalculationOptions(findResult.PlanKey, log);
                return await
                    method(findResult.NodeClient, parameters, options).ConfigureAwait(false);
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
            catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> ex)
            {
                LogNodeException(ex, LogMessage);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                LogNodeException(ex, LogMessage);
            }
            catch (TimeoutException ex)
            {
                LogNodeException(ex, LogMessage);
            }

            return default(T);
        }

        /// <summary>
        /// Выполняет расчеты в data service для дорожки процесса.
        /// </summary>
        public Task<TrellisSwimlaneChartData> CalculateSwimlane(Project project, ProcessReaderParameters parameters,
                                                                LogWriter log = null)
        {
            // Each wrapper only chooses which client call runs on the node found for the
            // parameters. Finding the node, the logging and the default result on failure all come
            // from the generic Calculate.
            return Calculate(project, parameters,
                             (client, @params, options) => client.CalculateSwimlaneAsync(@params, options), log);
        }

        /// <summary>
        /// Выполняет расчеты в data service для Trellis chart.
        /// </summary>
        public Task<TrellisProcessChartData> CalculateProcessChart(Project project, ProcessReaderParameters parameters,
                                                                   LogWriter log = null)
        {
            return Calculate(project, parameters,
                             (client, @params, options) => client.CalculateProcessChartAsync(@params, options), log);
        }

        /// <summary>
        /// Выполняет расчеты в data service для Grid.
        /// </summary>
        public Task<ComponentData> CalculateProcessGrid(Project project, ProcessReaderParameters parameters,
                                                        LogWriter log = null)
        {
            return Calculate(project, parameters,
                             (client, @params, options) => client.CalculateProcessGridAsync(@params, options), log);
        }

        /// <summary>
        /// Выполняет расчеты в data service для Navigator.
        /// </summary>
        public Task<ProcessFilterValues> CalculateProcessFilters(Project project, ProcessReaderParameters parameters, LogWriter log = null)
        {
            // A null result here means either that no node was found or that a caught exception
            // occurred.
            return Calculate(project, parameters,
                             (client, @params, options) => client.CalculateProcessFiltersAsync(@params, options), log);
        }

        /// <summary>
        /// Возвращает последний дату.
        /// </summary>
        public async Task<DateTime?> GetLastDate(Project project, ObjectId objectId,
                                                 UserFilterValues filters, LogWriter log = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            const string LogMessage = nameof(MasterNode) + "::" + nameof(GetLastDate);
            try
            {
                // For a metric, the plan search uses the metric's pool as the container object,
                // but the node call below still receives the original metric id. For example,
                // metric M in pool P is searched as P and queried as M. If the metric's parent is
                // not a known pool, M is used for both.
                ObjectId containerObjectId = objectId;
                if (objectId.ObjectType == ObjectType.Metric)
                {
                    Metric metric = project.Metrics[objectId];
                    MetricPool metricPool;
                    if (project.MetricPools.TryGet(metric.ParentId, out metricPool))
                    {
                        containerObjectId = ObjectId.Create(metricPool);
                    }
                }

                var detailsLog = log.IsInfoEnabled() ? LogWriter.Create((ILog) null, false).WithBuffer(true) : null;
                // Reuses the private FindNode overload, passing a query that looks up the plan
                // holding the last date for this source, container and filter set.
                FindNodeResult findResult = FindNode((finder, finderLog) => finder.FindLastDatePlanKey(project.SourceId, containerObjectId, filters, finderLog), detailsLog);
                if (findResult.NodeClient == null)
                {
                    log.Print("/* Could not find node with last date for object \"{0}\".\n{1}*/", objectId, detailsLog.GetBuffer());
                    // Null means no node could supply a last date, as it does after a caught
                    // exception below.
                    return null;
                }

                CalculationOptions options = MasterNodeCalculation.CreateCalculationOptions(findResult.PlanKey, log);
                return await
                    findResult.NodeClient.GetLastDateAsync(project.SourceId, objectId, filters, options).ConfigureAwait(false);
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
            catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> ex)
            {
                LogNodeException(ex, LogMessage);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                LogNodeException(ex, LogMessage);
            }
            catch (TimeoutException ex)
            {
                LogNodeException(ex, LogMessage);
            }

            return null;
        }
        #endregion


        /// <summary>
        /// Выполняет поиск ноды и ключа плана ноды.
        /// </summary>
        FindNodeResult FindNode(Func<PlanFinder, LogWriter, PlanFinderResult> find, LogWriter log = null)
        {
            if (find == null)
            {
                throw new ArgumentNullException(nameof(find));
            }

            // The delegate decides which plan finder query runs. A null result and a server key
            // missing from Clients both give Empty; only the missing key is logged.
            PlanFinderResult result = find(PlanFinder, log);
            NodeClientValue nodeClient;
            if ((result == null) || !Clients.TryGetItem(result.ServerKey, out nodeClient))
            {
                if (result != null)
                {
                    log.Print("Node with server key \"{0}\" not found.", result.ServerKey);
                }

                return FindNodeResult.Empty;
            }

            // The finder's object plan key becomes the result's PlanKey, which the callers pass to
            // CreateCalculationOptions.
            return new FindNodeResult(nodeClient, result.ObjectPlanKey);
        }

        /// <summary>
        /// Выполняет поиск ноды и ключа плана ноды.
        /// </summary>
        public FindNodeResult FindNode(IQueryParameters parameters, LogWriter log = null)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The overload is chosen by runtime type: ObjectQueryParameters is checked first, then
            // ProcessReaderParameters. Any other implementation throws ArgumentException.
            var @params = parameters as ObjectQueryParameters;
            if (@params != null)
            {
                return FindNode((PlanFinder finder, LogWriter finderLog) => finder.FindPlan(@params, finderLog), log);
            }

            if (parameters is ProcessReaderParameters)
            {
                return FindNode((PlanFinder finder, LogWriter finderLog) => finder.FindPlan((ProcessReaderParameters) parameters, finderLog), log);
            }

            throw new ArgumentException($"Unsupported parameters type: {parameters.GetType()}", nameof(parameters));
        }


        /// <summary>
        /// Записывает в лог исключение, произошедшее на ноде.
        /// </summary>
        void LogNodeException(Exception ex, string additionalMessage)
        {
            // Exception.Data gives null for a missing key, so the node prefix is added only when a
            // node identifier was stored. For example, with "n1" stored and message "timeout", the
            // text becomes the additional message, a space, then Node "n1": timeout.
            object nodeKey = ex.Data[NodeKey];
            string nodeMsg = nodeKey == null
                                 ? ex.Message
                                 : $"Node \"{nodeKey}\": {ex.Message}";
            Log.PrintException(ex, additionalMessage + " " + nodeMsg);
        }

        public void Dispose()
        {
            // Disposes every client through an array snapshot, and only then disposes the resolver
            // that the plan finder was built on.
            Clients.ToArray().DisposeAll();
            Resolver.Dispose();
        }
    }
}
