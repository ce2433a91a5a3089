/*
 * Turns login parameters into a session and hands back an authorization string, then reads that
 * same string back at logout to end the session. Login parses the key-value pairs, asks the shared
 * login provider for a session id and user, and formats the id as "InsightAuth auth=<id>". Logout
 * extracts the id with a regex, parses it as a Guid and passes it to the login service. Login
 * failures become HTTP 403 and unreadable authorization values become HTTP 400.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using WcfDataService.Code;

namespace WcfDataService
{
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Required)]
    public class Authentication : IWebAuthentication
    {
        const string AuthType = "InsightAuth";
        const string SessionGroupName = "session";
        /// <summary>
        /// Captures the text after "auth=" in the named group; only lowercase letters, digits and
        /// hyphens match, so a token with uppercase characters is cut short or missed and Logout
        /// answers 400.
        /// </summary>
        static readonly Regex authorizationFinder = new Regex(string.Format("auth=(?<{0}>[a-z0-9\\-]+)", SessionGroupName));

        public AuthorizationParameters Login(System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<string, string>> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            // Any exception in this block, including a rejected login or a null user at user.Name,
            // is replaced by 403 Forbidden, so the caller never sees the cause.
            try
            {
                var parametersDictionary = ParametersDictionaryParser.Parse(parameters);
                User user;
                var sessionId = WebServiceProvider.Instance.LoginService.LoginProvider.Login(parametersDictionary, out user);
                // For a session id abc the result is "InsightAuth auth=abc", the shape Logout's
                // regex expects.
                var auth = string.Format("{0} {1}={2}", AuthType, "auth", sessionId);
                return new AuthorizationParameters { Authorization = auth, UserName = user.Name };
            }
            catch
            {
                throw new WebFaultException(HttpStatusCode.Forbidden);
            }
       }

        public void Logout(System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<string, string>> parameters, string authorization)
        {
            if (string.IsNullOrEmpty(authorization))
            {
                throw new ArgumentNullException("authorization");
            }
            var parametersDictionary = ParametersDictionaryParser.Parse(parameters);
            var group = authorizationFinder.Match(authorization).Groups[SessionGroupName];
            Guid sessionId;
            // Both the match and the Guid parse must succeed; otherwise control falls through to
            // 400 BadRequest.
            if (group.Success && Guid.TryParse(group.Value, out sessionId))
            {
                WebServiceProvider.Instance.LoginService.Logout(parametersDictionary, sessionId, string.Empty);
                return;
            }
            throw new WebFaultException(HttpStatusCode.BadRequest);
        }
    }

    [DataContract]
    public class AuthorizationParameters
    {
        [DataMember]
        public string Authorization { get; set; }

        [DataMember]
        public string UserName { get; set; }
    }
}
