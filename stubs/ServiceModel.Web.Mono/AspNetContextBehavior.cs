// Stands in for what .NET's ASP.NET compatibility mode (serviceHostingEnvironment aspNetCompatibilityEnabled) does: an
// operation runs with HttpContext.Current, the request's. Mono 6.8 hands the request over from the ASP.NET thread
// (SvcHttpHandler) to WCF's, where HttpContext.Current is null (DataServiceExt.Login reads the request's host name there).
// Mono keeps the request's HttpContext in its request context (HttpRequestContext.Context, an AspNetHttpContextInfo whose
// Source it is). 012's Web.config adds it to DataServiceExt's endpoint ("aspNetContext").
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Web;

namespace WcfDataService
{
    /// <summary>
    /// The configuration element of <see cref="AspNetContextBehavior"/>.
    /// </summary>
    public sealed class AspNetContextBehaviorExtension : BehaviorExtensionElement
    {
        public override Type BehaviorType => typeof(AspNetContextBehavior);

        protected override object CreateBehavior() => new AspNetContextBehavior();
    }

    /// <summary>
    /// Runs each operation of the endpoint with the request's HttpContext as HttpContext.Current.
    /// </summary>
    public sealed class AspNetContextBehavior : IEndpointBehavior, ICallContextInitializer
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (var operation in endpointDispatcher.DispatchRuntime.Operations)
                operation.CallContextInitializers.Add(this);
        }

        public void Validate(ServiceEndpoint endpoint) { }

        public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
        {
            var previous = HttpContext.Current;
            var request = OperationContext.Current?.RequestContext;
            var info = request?.GetType().GetProperty("Context")?.GetValue(request);
            var context = info?.GetType().GetProperty("Source")?.GetValue(info) as HttpContext;
            if (context != null)
                HttpContext.Current = context;
            return previous;
        }

        public void AfterInvoke(object correlationState) => HttpContext.Current = (HttpContext)correlationState;
    }
}
