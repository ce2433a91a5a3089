using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace WcfDataService.Code.Security
{
    /// <summary>
    /// Checks all incoming messages.
    /// </summary>
    public sealed class AuthenticationMessageInspector : IDispatchMessageInspector
    {
        /// <summary>
        /// The provider is required; every non-OPTIONS request is authenticated through it.
        /// </summary>
        public AuthenticationMessageInspector(AuthenticationProvider authenticationProvider)
        {
            if (authenticationProvider == null)
            {
                throw new ArgumentNullException("authenticationProvider");
            }
            AuthenticationProvider = authenticationProvider;
        }

        public AuthenticationProvider AuthenticationProvider { get; private set; }

        /// <summary>
        /// Happens just after a message has been received but before it is dispatched to the operation.
        /// </summary>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // Mono 6.8 hands a reply channel's inspectors no channel (the inspector doesn't read it).
            if (channel == null && Type.GetType("Mono.Runtime") == null)
            {
                throw new ArgumentNullException("channel");
            }
            if (instanceContext == null)
            {
                throw new ArgumentNullException("instanceContext");
            }
            // Save this request or modified request so that it can be
            // further clarified or changed in BeforeSendReply method.
            if ((request != null) && (request.Method() == "OPTIONS"))
            {
                // Skip doing any security checks.
                return null;
            }
            // A null request, or a missing, malformed-free but unknown or expired session, yields
            // a 401 challenge message returned as correlation state; BeforeSendReply then swaps it
            // in for the reply.
            if ((request == null) || !AuthenticationProvider.Authenticate(request))
            {
                // The operation still runs after this, so the invoker's IsAuthorizedRequest check
                // is what stops it from doing any work.
                return AuthenticationProvider.UnauthorizedResponse(request);
            }
            return null;
        }

        /// <summary>
        /// Happens before a reply message is sent to client but after the operation has returned.
        /// </summary>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // Only a Message passed from AfterReceiveRequest replaces the reply; a null
            // correlation state keeps the operation's own reply.
            Message replyMessage = correlationState as Message;
            if (replyMessage != null)
            {
                reply = replyMessage;
            }
        }
    }
}
