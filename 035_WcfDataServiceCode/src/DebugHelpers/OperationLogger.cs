/*
 * Logs the start and end of each WCF service operation at debug level. Placing
 * OperationLoggerAttribute on an operation attaches a new OperationLogger to its dispatch side.
 * WCF then calls BeforeCall before the operation runs and hands its return value back to
 * AfterCall, so both log lines share one operation number. The BEGIN line also carries the project
 * and session ids when any input is a ComponentToken.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DataService;
using log4net;

namespace WcfDataService.Code.DebugHelpers
{
    public class OperationLogger : IParameterInspector
    {
        /// <summary>
        /// Logs under the ServiceProvider logger name, so these lines share that logging category.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ServiceProvider));

        #region Implementation of IParameterInspector

        public object BeforeCall(string operationName, object[] inputs)
        {
            var operationId = Counter.GetNext();

            var componentToken = inputs.FirstOrDefault(el => el is ComponentToken) as ComponentToken;
            var message = componentToken != null
                              ? string.Format("[{0}:{1}]-BEGIN, projectId = {2}, sessionId = {3}", operationName, operationId,
                                              componentToken.ProjectId, componentToken.SessionId)
                              : string.Format("[{0}:{1}]-BEGIN", operationName, operationId);

            Logger.Debug(message);
            // WCF passes this value back to AfterCall as correlationState, which pairs the END
            // line with this BEGIN line.
            return operationId;
        }

        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            // The unboxing cast succeeds only if BeforeCall returned a boxed uint.
            uint operationId = (uint)correlationState;
            var message = string.Format("[{0}:{1}]-END", operationName, operationId);
            Logger.Debug(message);
        }

        #endregion

    }

    public class OperationLoggerAttribute : Attribute, IOperationBehavior
    {

        #region Implementation of IOperationBehavior

        public void AddBindingParameters(OperationDescription operationDescription,
                                         BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Client-side proxies get no logging; only the dispatch side is instrumented.
        /// </summary>
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            var inspector = new OperationLogger();
            dispatchOperation.ParameterInspectors.Add(inspector);
        }

        public void Validate(OperationDescription operationDescription)
        {
        }    

        #endregion
    }
}
