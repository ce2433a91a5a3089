/*
 * Decides whether a request carries a valid session and builds the 401 challenge for one that does
 * not. Authenticate reads the session id from the Authorization header, looks it up through the
 * login service and, on success, attaches a ServiceSecurityContext backed by
 * SessionAuthorizationPolicy to the request, which is what the operation invoker later checks.
 * UnauthorizedResponse produces an empty HTTP reply carrying the WWW-Authenticate challenge.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.InsightDataBaseManager;
using System;
using System.Collections.Generic;
using System.IdentityModel.Policy;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;

namespace WcfDataService.Code.Security
{
    /// <summary>
    /// Provides methods to work with the authentication on message level.
    /// </summary>
    public sealed class AuthenticationProvider
    {
        private const string AuthenticationHeaderName = "WWW-Authenticate";

        public AuthenticationProvider(string realm)
        {
            Realm = realm;
        }

        public string Realm { get; private set; }

        /// <summary>
        /// Authenticates request and returns result.
        /// </summary>
        /// <returns>True - if request is successfully authenticated, otherwise - false.</returns>
        public bool Authenticate(Message request)
        {
            if (request == null) throw new ArgumentNullException("request");

            AuthorizationHeader authenticationHeader = AuthorizationHeader.Extract(request);
            // A missing header, a header without an auth field, or a session id the login service
            // does not find all yield false.
            if (authenticationHeader != null)
            {
                if (authenticationHeader.SessionId.HasValue)
                {
                    Session session;
                    if (WebServiceProvider.Instance.LoginService.TryGetSession(authenticationHeader.SessionId.Value, out session))
                    {
                        AddSecurityContextToMessage(request, session);
                        return true;
                    }
                }
            }
            return false;
        }

        public Message UnauthorizedResponse(Message request)
        {
            if (request == null) throw new ArgumentNullException("request");

            AuthorizationHeader authorizationHeader = new AuthorizationHeader
                { 
                    Realm = Realm,
                    Application = EApplicationType.WebService.ToString()
                };
            // MessageVersion.None gives a bare HTTP reply with no SOAP envelope; its status and
            // headers come only from the HttpResponseMessageProperty.
            Message responseMessage = Message.CreateMessage(MessageVersion.None, null);
            HttpResponseMessageProperty responseProperty = new HttpResponseMessageProperty();
            responseProperty.StatusCode = HttpStatusCode.Unauthorized;
            // With Realm "r" the header value reads InsightAuth application="WebService",
            // realm="r"; no auth field appears because SessionId is unset.
            responseProperty.Headers.Add(AuthenticationHeaderName, authorizationHeader.ToResponseString());
            responseMessage.Properties.Add(HttpResponseMessageProperty.Name, responseProperty);
            return responseMessage;
        }

        private static void AddSecurityContextToMessage(Message request, Session session)
        {
            if (request == null) throw new ArgumentNullException("request");
            if (session == null) throw new ArgumentNullException("session");

            if (request.Properties.Security == null)
            {
                request.Properties.Security = new SecurityMessageProperty();
            }
            
            ServiceSecurityContext serviceSecurityContext = new ServiceSecurityContext(
                new List<IAuthorizationPolicy>
                {
                    new SessionAuthorizationPolicy(session)
                }.AsReadOnly());
            // WCF exposes this context as ServiceSecurityContext.Current while the operation runs,
            // so setting it here is what makes the request count as authenticated.
            request.Properties.Security.ServiceSecurityContext = serviceSecurityContext;
        }
    }
}
