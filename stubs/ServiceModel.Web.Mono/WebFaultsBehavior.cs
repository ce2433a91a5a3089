// Stands in for what .NET 4's WebHttpBehavior does with a WebFaultException(<T>): answer its HTTP status with
// its detail. Mono 6.8's webHttp doesn't, and a fault it writes on a webHttp endpoint (MessageVersion.None)
// ends the whole host ("The namespace '' is not defined"). Web.config adds it to the webHttp endpoints' behaviours.
using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace WcfDataService
{
    /// <summary>
    /// The configuration element of <see cref="WebFaultsBehavior"/>.
    /// </summary>
    public sealed class WebFaultsBehaviorExtension : BehaviorExtensionElement
    {
        public override Type BehaviorType => typeof(WebFaultsBehavior);

        protected override object CreateBehavior() => new WebFaultsBehavior();
    }

    /// <summary>
    /// Answers an operation's exception as JSON text with the HTTP status of a WebFaultException, else 500.
    /// </summary>
    public sealed class WebFaultsBehavior : IEndpointBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(this);
        }

        public void Validate(ServiceEndpoint endpoint) { }

        public bool HandleError(Exception error) => false;

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var status = HttpStatusCode.InternalServerError;
            var text = error.Message;
            var type = error.GetType();
            if (error is WebFaultException)
                status = ((WebFaultException)error).StatusCode;
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(WebFaultException<>))
            {
                status = (HttpStatusCode)type.GetProperty("StatusCode").GetValue(error);
                text = type.GetProperty("Detail").GetValue(error)?.ToString() ?? text;
            }
            fault = Message.CreateMessage(version, null, text, new DataContractJsonSerializer(typeof(string)));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            var response = new HttpResponseMessageProperty { StatusCode = status };
            response.Headers[HttpResponseHeader.ContentType] = "application/json";
            fault.Properties.Add(HttpResponseMessageProperty.Name, response);
        }
    }
}
