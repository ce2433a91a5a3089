/*
 * Wires authentication into a WCF endpoint at dispatch time. When the runtime applies the
 * behavior, it first reflects over the service type to find, for each method name, the index of a
 * parameter marked with ProjectNameAttribute. It then adds one message inspector that shares a
 * single AuthenticationProvider built from the realm. Last, it attaches an
 * AuthenticationOperationBehavior carrying that index to every contract operation that lacks one.
 * The inspector authenticates each request, and the per-operation invokers later check the caller
 * and its project access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Reflection;
using IxbeDor.Insight.Common;

namespace WcfDataService.Code.Security
{
    public sealed class AuthenticationBehavior : IEndpointBehavior
    {   
        #region Constructors
        public AuthenticationBehavior(String realm)
        {
            if (realm == null)
            {
                throw new ArgumentNullException("realm");
            }
            Realm = realm;
        }
        #endregion

        #region Properties
        public String Realm { get; private set; }
        #endregion

        #region Implementation of IEndpointBehavior
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
    	public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
	    {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }
            if (endpointDispatcher == null)
            {
                throw new ArgumentNullException("endpointDispatcher");
            }
            // The lookup is keyed by service method name and matched below against operation.Name,
            // so an operation whose name differs from its method name gets no project index.
            IDictionary<string, int> projectParams = GetProjectNamesParameters(endpointDispatcher.DispatchRuntime);
            AuthenticationProvider authenticationProvider = new AuthenticationProvider(Realm);
            AuthenticationMessageInspector messageInspector = new AuthenticationMessageInspector(authenticationProvider);
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(messageInspector);

            //Add behavior chacking project to the method 
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                // Skipping operations that already carry the behavior keeps a second application
                // from wrapping the invoker twice.
                if (!operation.Behaviors.Contains(typeof(AuthenticationOperationBehavior)))
                {
                    int? projNameIdx = projectParams.GetValueOrNull(operation.Name);
                    operation.Behaviors.Add(new AuthenticationOperationBehavior(projNameIdx));
                }
            }
   		}

        /// <summary>
        /// For all methods find projectName atribute and determine its parameter's index, if it exist
        /// </summary>
	    private IDictionary<string, int> GetProjectNamesParameters(DispatchRuntime dispatchRuntime)
	    {
            if (dispatchRuntime == null)
            {
                throw new ArgumentNullException("dispatchRuntime");
            }
            Type projectName = typeof(ProjectNameAttribute);
            // Returns the zero-based position of the first parameter bearing the attribute, or
            // null when none does. idx is declared inside the lambda, so each method's count
            // starts again from 0. Example: Get(int id, [ProjectName] string project) yields 1.
            Func<MethodInfo, int?> getProjetNameIdx = (info) =>
                {
                    int idx = 0;
                    return info.GetParameters()
                        .Select(param => new { param, curIdx = idx++ })
                        .Where(a => a.param.IsDefined(projectName, true))
                        .Select(a => new int?(a.curIdx))
                        .FirstOrDefault();
                };
            Type type = dispatchRuntime.Type;
            Dictionary<string, int> projParams = type.GetMethods()
                .Select(item => new { item, projectIdx = getProjetNameIdx(item) })
                .Where(a => a.projectIdx.HasValue)
                .Select(a => Pair.Create(a.item.Name, a.projectIdx.Value)).ToDictionary();
            return projParams;
	    }
        public void Validate(ServiceEndpoint endpoint) { }
        #endregion
    }
}
