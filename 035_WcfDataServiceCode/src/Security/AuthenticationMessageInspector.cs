/*
 * Authenticates every incoming request before dispatch. OPTIONS requests pass through untouched.
 * For any other request the provider cannot authenticate, a 401 message is returned as correlation
 * state, and BeforeSendReply swaps it in for whatever reply the operation produced. A null
 * correlation state leaves the reply as it is.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using IxbeDor.Insight.DataDefs.WcfExtensions;

namespace WcfDataService.Code.Security
{
    public sealed class AuthenticationMessageInspector : IDispatchMessageInspector
    {
        #region Constructors
        public AuthenticationMessageInspector(AuthenticationProvider authenticationProvider)
        {
            if (authenticationProvider == null)
            {
                throw new ArgumentNullException("authenticationProvider");
            }
            AuthenticationProvider = authenticationProvider;
        } 
        #endregion

        #region Properties
        public AuthenticationProvider AuthenticationProvider { get; private set; }
        #endregion

        #region IDispatchMessageInspector Members
        public Object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            if (instanceContext == null)
            {
                throw new ArgumentNullException("instanceContext");
            }
            // OPTIONS is let through without credentials, and returning null means BeforeSendReply
            // keeps the normal reply.
            if((request != null) && (request.Method() == "OPTIONS"))
            {
                return null;
            }
            if ((request == null) || (!AuthenticationProvider.Authenticate(request)))
            {
                // The returned message is not sent here; WCF hands it back to BeforeSendReply as
                // correlationState.
                return AuthenticationProvider.UnauthorizedResponse(request);
            }
            return null;
        }

        public void BeforeSendReply(ref Message reply, Object correlationState)
        {
            Message message = correlationState as Message;
            if (message != null)
            {
                reply = message;
            }
        }
        #endregion
    }
}
