/*
 * Logs the start and end of each WCF operation decorated with OperationLoggerAttribute, which
 * attaches a new OperationLogger as a parameter inspector at dispatch time. BeforeCall sets the
 * tenant id for the multi-tenancy log appender and writes a BEGIN line tagged with a counter
 * value. It returns that value as correlation state, which WCF hands to AfterCall so the END line
 * carries the same tag and the pair can be matched.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Logs;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager;
using log4net;

namespace WcfDataService.Code.DebugHelpers
{
    public class OperationLogger : IParameterInspector
    {
        /// <summary>
        /// The logger is named after WebServiceProvider, so these lines appear under that logger's
        /// name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(WebServiceProvider));

        public object BeforeCall(string operationName, object[] inputs)
        {
            // Returned as correlation state; AfterCall unboxes it as uint, which succeeds only if
            // GetNext returns a uint.
            var idCounter = Counter.GetNext();
            // Tenant comes from the session of the first ComponentToken argument when that session
            // is found. Otherwise it comes from the first ParametersDictionary argument, and with
            // neither, no tenant is set for this call.
            var token = inputs.FirstOrDefault(el => el is ComponentToken) as ComponentToken;
            Session session;
            if (token != null && WebServiceProvider.Instance.LoginService.TryGetSession(token.SessionId, out session))
            {
                MultiTenancyLogAppender.SetTenantId(session.TenantId);
            }
            else
            {
                var credsToCheck = inputs.FirstOrDefault(el => el is ParametersDictionary) as ParametersDictionary;
                if (credsToCheck != null)
                {
                    MultiTenancyLogAppender.SetTenantId(WebServiceProvider.Instance.LoginService.GetTenantId(credsToCheck));
                }
            }
            // Project and session ids are added only when a token was passed, e.g.
            // "[GetData:42]-BEGIN, projectId = ..., sessionId = ...".
            var loggerText = token != null
                ? $"[{operationName}:{idCounter}]-BEGIN, projectId = {token.ProjectId}, sessionId = {token.SessionId}"
                : $"[{operationName}:{idCounter}]-BEGIN";
            Logger.Debug(loggerText);
            return idCounter;
        }

        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            uint idCounter = (uint)correlationState;
            string loggerText = $"[{operationName}:{idCounter}]-END";
            Logger.Debug(loggerText);
        }
    }

    public class OperationLoggerAttribute : Attribute, IOperationBehavior
    {
        public void AddBindingParameters(OperationDescription operationDescription, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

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
    }
}
