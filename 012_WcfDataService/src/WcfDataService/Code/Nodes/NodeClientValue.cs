/*
 * Pairs two service clients for one node: a control client that installs a server plan and pushes
 * data updates, and a data client for calculation calls. Create connects, sets the plan and only
 * then builds the data client, logging listed communication failures and returning null instead of
 * throwing. Each data call forwards to the data client and tags any exception with the node's link
 * key before rethrowing. Dispose closes both clients.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Client;

namespace WcfDataService.Code.Nodes
{
    #region NodeClientValue

    [System.Diagnostics.DebuggerDisplay("{Link.Key}, {Link.Host}:{Link.Port}")]
    internal sealed class NodeClientValue : INodeDataAsync, INodeData, IDisposable
    {
        private NodeClientValue(NodeLink link, NodeControlClient control, NodeDataClient data, LogWriter log)
        {
            if(link == null) throw new ArgumentNullException(nameof(link));
            if(control == null) throw new ArgumentNullException(nameof(control));
            if(data == null) throw new ArgumentNullException(nameof(data));

            Link = link;
            ControlClient = control;
            DataClient = data;
            Log = log;
        }

		public NodeLink Link { get; private set; }

		private NodeControlClient ControlClient { get; set; }

		private NodeDataClient DataClient { get; set; }

        private LogWriter Log { get; set; }

        /// <summary>
        /// Cancellation is checked once, before connecting; a cancelled token gives null. A null
        /// result also means one of the four caught exception types occurred, so callers must treat
        /// null as "node unavailable". The plan is sent with force passed through unchanged.
        /// </summary>
        public static async Task<NodeClientValue> Create(NodeLink link, ServerPlan serverPlan, bool force = false, TimeSpan? timeout = null, LogWriter log = null,
                                                         CancellationToken cancellationToken = new CancellationToken())
        {
            if(link == null) throw new ArgumentNullException(nameof(link));
            if(serverPlan == null) throw new ArgumentNullException(nameof(serverPlan));

            if(cancellationToken.IsCancellationRequested) return null;

            NodeControlClient control = null;
			try
            {
                control = new NodeControlClient(link);
                // The data client is created only after the plan is accepted, so a value is never
                // returned for a node that rejected its plan.
                await control.SetPlanAsync(serverPlan, force).ConfigureAwait(false);

				var data = new NodeDataClient(link);
                return new NodeClientValue(link, control, data, log);
            }
            catch(FaultException<NodeExceptionDetail> ex)
            {
                // The log parameter is optional, so it is checked for null before use.
                log?.PrintException(ex, "NodeClientValue::Create Node \"{0}\"", link.Key);
            }
            catch(FaultException<ExceptionDetail> ex)
            {
                log?.PrintException(ex, "NodeClientValue::Create Node \"{0}\"", link.Key);
            }
            catch(CommunicationException ex)
            {
                log?.PrintException(ex, "NodeClientValue::Create Node \"{0}\"", link.Key);
            }
            catch(TimeoutException ex)
            {
                log?.PrintException(ex, "NodeClientValue::Create Node \"{0}\"", link.Key);
            }
            // Reached only after a caught failure; the control client is aborted so the failed
            // channel is not left open.
            control?.Abort();
            return null;
        }

        /// <summary>
        /// Tags the exception with "NodeKey" so a caller handling errors from several nodes can
        /// tell which one failed.
        /// </summary>
        public Task UpdateData(ObjectUpdate[] updates)
        {
            try
            {
                return ControlClient.UpdateDataAsync(updates);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        #region INodeData

        /// <summary>
        /// Every forwarding method follows this pattern: the exception gets a "NodeKey" entry with
        /// the link key and is rethrown with its stack trace kept by the bare throw.
        /// </summary>
        public ResultTable Calculate(ObjectQueryParameters parameters, CalculationOptions options)
        {
            try
            {
                return DataClient.Calculate(parameters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        public TrellisSwimlaneChartData CalculateSwimlane(ProcessReaderParameters parameters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.CalculateSwimlane(parameters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        public TrellisProcessChartData CalculateProcessChart(ProcessReaderParameters parameters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.CalculateProcessChart(parameters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        public ComponentData CalculateProcessGrid(ProcessReaderParameters parameters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.CalculateProcessGrid(parameters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        public ProcessFilterValues CalculateProcessFilters(ProcessReaderParameters parameters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.CalculateProcessFilters(parameters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        public DateTime? GetLastDate(SourceId sourceId, ObjectId objectId, UserFilterValues filters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.GetLastDate(sourceId, objectId, filters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        /// <summary>
        /// For the Task-returning methods, only exceptions thrown while the call is being started
        /// are tagged here. A failure reported later through the returned task does not pass
        /// through this catch.
        /// </summary>
        public Task<ResultTable> CalculateAsync(ObjectQueryParameters parameters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.CalculateAsync(parameters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        public Task<TrellisSwimlaneChartData> CalculateSwimlaneAsync(ProcessReaderParameters parameters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.CalculateSwimlaneAsync(parameters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        public Task<TrellisProcessChartData> CalculateProcessChartAsync(ProcessReaderParameters parameters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.CalculateProcessChartAsync(parameters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        public Task<ComponentData> CalculateProcessGridAsync(ProcessReaderParameters parameters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.CalculateProcessGridAsync(parameters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        public Task<ProcessFilterValues> CalculateProcessFiltersAsync(ProcessReaderParameters parameters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.CalculateProcessFiltersAsync(parameters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

        public Task<DateTime?> GetLastDateAsync(SourceId sourceId, ObjectId objectId, UserFilterValues filters, CalculationOptions options = null)
        {
            try
            {
                return DataClient.GetLastDateAsync(sourceId, objectId, filters, options);
            }
            catch(Exception ex)
            {
                ex.Data.Add("NodeKey", Link.Key);
                throw;
            }
        }

		#endregion

        /// <summary>
        /// Closes the control client first, then the data client.
        /// </summary>
        public void Dispose()
        {
            ControlClient.Close();
            DataClient.Close();
        }
    }

	#endregion
}
