/*
 * A WCF endpoint behavior that does work only on the client side. It installs a message inspector
 * that stamps each outgoing request with the client IP of the ASP.NET request being served. That
 * IP comes from GetClientIp: the first X-Forwarded-For address when a loopback proxy supplied one,
 * otherwise the connecting address.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Web;

namespace Insight.DashboardSystem
{
    class ForwardingClientIpBehavior : IEndpointBehavior
    {
        /// <summary>
        /// The validation, binding and dispatch hooks have nothing to do, because this behavior
        /// only changes the client runtime.
        /// </summary>
        void IEndpointBehavior.Validate(ServiceEndpoint endpoint) { }

        void IEndpointBehavior.AddBindingParameters(
                                    ServiceEndpoint endpoint,
                                    BindingParameterCollection bindingParameters)
        { }

        void IEndpointBehavior.ApplyDispatchBehavior(
                                    ServiceEndpoint endpoint,
                                    EndpointDispatcher endpointDispatcher)
        { }

        void IEndpointBehavior.ApplyClientBehavior(
                                    ServiceEndpoint endpoint,
                                    ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new ForwardingClientIpInspector());
        }
    }

    class ForwardingClientIpInspector : IClientMessageInspector
    {
        object IClientMessageInspector.BeforeSendRequest(
                        ref Message request,
                        IClientChannel channel)
        {
            var context = HttpContext.Current;
            // A call made outside an HTTP request, such as from a background thread, has no
            // HttpContext.Current, so the message goes out without the header.
            if (context == null)
                return null;
            var requestProperty = GetMessageProperty(request);
            // This sets the HTTP header X_ForwardClientIp and replaces any value already there
            // under that name.
            requestProperty.Headers["X_ForwardClientIp"] = context.Request.GetClientIp();
            return null;
        }

        /// <summary>
        /// An existing HttpRequestMessageProperty is reused so that headers set elsewhere are kept.
        /// When none exists, a new one is created and registered on the message so the header is
        /// actually sent.
        /// </summary>
        private static HttpRequestMessageProperty GetMessageProperty(Message request)
        {
            object property;
            if (!request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property))
            {
                property = new HttpRequestMessageProperty();
                request.Properties[HttpRequestMessageProperty.Name] = property;
            }
            return (HttpRequestMessageProperty)property;
        }
        /// <summary>
        /// BeforeSendRequest returns null as its correlation state, and replies need no handling.
        /// </summary>
        void IClientMessageInspector.AfterReceiveReply(
                    ref Message reply,
                    object correlationState)
        { }
    }
}
