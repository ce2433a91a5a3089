/*
 * Decides whether a request carries a live session and builds the 401 challenge when it does not.
 * Authenticate reads the session id from the Authorization header and looks it up through the
 * login service. On success it attaches to the message a ServiceSecurityContext built from a
 * SessionAuthorizationPolicy, which the operation invoker later reads. UnauthorizedResponse builds
 * an empty reply whose WWW-Authenticate header names the realm and the Web application type.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager;
using System.Net;

namespace WcfDataService.Code.Security
{
    public sealed class AuthenticationProvider
    {
        private const String AuthenticationHeaderName = "WWW-Authenticate";

        public AuthenticationProvider(String realm)
        {
            Realm = realm;
        }

        public String Realm { get; private set; }

        public Boolean Authenticate(Message request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            AuthorizationHeader authorizationHeader = AuthorizationHeader.Extract(request);
            // A missing header and a header without an auth field both mean failure, without
            // consulting the login service.
            if ((authorizationHeader != null) && (authorizationHeader.SessionId != null))
            {
                Session session;
                if (ServiceProvider.Instance.LoginService.TryGetSession(authorizationHeader.SessionId.Value, out session))
                {
                    AddSecurityContextToMessage(request, session);
                    return true;
                }
            }
            return false;
        }

        public Message UnauthorizedResponse(Message request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            // No SessionId is set, so the challenge carries only application and realm; with realm
            // Data it reads InsightAuth application="Web", realm="Data".
            AuthorizationHeader authorizationHeader = new AuthorizationHeader();
            authorizationHeader.Realm = Realm;
            authorizationHeader.Application = EApplicationType.Web.ToString();
            // MessageVersion.None with a null action gives a plain HTTP reply with no SOAP
            // envelope.
            Message response = Message.CreateMessage(MessageVersion.None, null);
            HttpResponseMessageProperty responseProperty = new HttpResponseMessageProperty();
            responseProperty.StatusCode = HttpStatusCode.Unauthorized;
            responseProperty.Headers.Add(AuthenticationHeaderName, authorizationHeader.ToResponseString());
            response.Properties.Add(HttpResponseMessageProperty.Name, responseProperty);
            return response;
        }
        
        private static void AddSecurityContextToMessage(Message request, Session session)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            // A request without a security property gets a new one; an existing property keeps its
            // other contents, and only its context is replaced.
            if (request.Properties.Security == null)
            {
                request.Properties.Security = new SecurityMessageProperty();
            }
            List<System.IdentityModel.Policy.IAuthorizationPolicy> policyList = new List<System.IdentityModel.Policy.IAuthorizationPolicy>();
            policyList.Add(new SessionAuthorizationPolicy(session));
            ServiceSecurityContext ssc = new ServiceSecurityContext(policyList.AsReadOnly());
            request.Properties.Security.ServiceSecurityContext = ssc;
        }
    }
}
