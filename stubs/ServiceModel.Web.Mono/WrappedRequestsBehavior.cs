// Stands in for what .NET 4's WebHttpBehavior does with a wrapped JSON request of several body parameters (e.g.
// {"parameters":[…],"authorization":"…"}): it reads each parameter from its member of the object. Mono 6.8's webHttp reads
// the body once per parameter with the first parameter's serializer, fails on the second, and answers an empty 200 without
// calling the operation; and a void operation's empty reply fails in Mono's HTTP reply (a write of no bytes), so it is
// answered without a body, as .NET does. Web.config adds it to the webHttp endpoint behaviour "web" after webHttp
// (Authentication.svc, whose Logout takes two body parameters).
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace WcfDataService
{
    /// <summary>
    /// The configuration element of <see cref="WrappedRequestsBehavior"/>.
    /// </summary>
    public sealed class WrappedRequestsBehaviorExtension : BehaviorExtensionElement
    {
        public override Type BehaviorType => typeof(WrappedRequestsBehavior);

        protected override object CreateBehavior() => new WrappedRequestsBehavior();
    }

    /// <summary>
    /// Reads the body parameters of each operation whose WebInvoke wraps a request of more than one.
    /// </summary>
    public sealed class WrappedRequestsBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (var operation in endpoint.Contract.Operations)
            {
                var invoke = operation.Behaviors.Find<WebInvokeAttribute>();
                var parts = operation.Messages[0].Body.Parts;
                if (invoke != null && (invoke.BodyStyle == WebMessageBodyStyle.Wrapped || invoke.BodyStyle == WebMessageBodyStyle.WrappedRequest) && parts.Count > 1)
                {
                    var dispatch = endpointDispatcher.DispatchRuntime.Operations[operation.Name];
                    dispatch.Formatter = new WrappedRequestFormatter(parts, dispatch.Formatter, operation.SyncMethod?.ReturnType == typeof(void));
                }
            }
        }

        public void Validate(ServiceEndpoint endpoint) { }

        private sealed class WrappedRequestFormatter : IDispatchMessageFormatter
        {
            private readonly MessagePartDescriptionCollection _parts;
            private readonly IDispatchMessageFormatter _reply;
            private readonly bool _void;

            public WrappedRequestFormatter(MessagePartDescriptionCollection parts, IDispatchMessageFormatter reply, bool isVoid)
            {
                _parts = parts;
                _reply = reply;
                _void = isVoid;
            }

            /// <summary>
            /// The JSON body comes as its XML form: a "root" element with an element per member.
            /// </summary>
            public void DeserializeRequest(Message message, object[] parameters)
            {
                // As webHttp's own formatter does; its reply formatter removes it.
                OperationContext.Current?.Extensions.Add(new WebOperationContext(OperationContext.Current));
                var reader = message.GetReaderAtBodyContents();
                reader.ReadStartElement("root");
                while (reader.IsStartElement())
                {
                    var part = _parts.FirstOrDefault(p => p.Name == reader.LocalName);
                    if (part == null)
                        reader.Skip();
                    else
                        parameters[part.Index] = new DataContractJsonSerializer(part.Type, part.Name).ReadObject(reader);
                }
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                var reply = _reply.SerializeReply(messageVersion, parameters, result);
                if (_void && reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out var response))
                    ((HttpResponseMessageProperty)response).SuppressEntityBody = true;
                return reply;
            }
        }
    }
}
