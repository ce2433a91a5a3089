/*
 * Provides web login and logout endpoints. Login parses the key-value parameters, signs in through
 * the service provider's login provider and returns the header value "InsightAuth auth=" followed
 * by the session GUID, along with the user name. Logout extracts the session GUID from such a
 * header with a regex and ends that session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using WcfDataService.Code;

namespace WcfDataService
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class Authentication : IWebAuthentication
    {
        public AuthorizationParameters Login(ICollection<KeyValuePair<string, string>> parameters)
        {
            // This check sits outside the try block, so a null argument surfaces as
            // ArgumentNullException rather than 403.
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            try
            {
                ParametersDictionary parametersDictionary = ParametersDictionaryParser.Parse(parameters);
                User user;
                Guid session = ServiceProvider.Instance.LoginService.LoginProvider.Login(parametersDictionary, out user);
                string authorizationHeader = string.Format("{0} {1}={2}", AuthType, "auth", session);
                return new AuthorizationParameters { Authorization = authorizationHeader, UserName = user.Name };
            }
            catch
            {
                // Any failure in parsing or login, including rejected credentials, is reported as
                // 403 without the inner detail.
                throw new WebFaultException(HttpStatusCode.Forbidden);
            }
        }

        public void Logout(string authorization)
        {
            if (string.IsNullOrEmpty(authorization))
            {
                throw new ArgumentNullException("authorization");
            }
            Match authorizationMatch = authorizationFinder.Match(authorization);
            Group authorizationGroup = authorizationMatch.Groups[SessionGroupName];
            Guid session;
            // A header without "auth=" or with an unparsable GUID results in 400.
            if (authorizationGroup.Success && Guid.TryParse(authorizationGroup.Value, out session))
            {
                ServiceProvider.Instance.LoginService.Logout(session);
            }
            else
            {
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Only lowercase hex is accepted, which matches Guid's default string form as written by
        /// Login. A GUID containing uppercase letters yields a partial or failed match and
        /// therefore a 400.
        /// </summary>
        private static Regex authorizationFinder = new Regex(@"auth=(?<session>[a-z0-9\-]+)");
        private const string AuthType = "InsightAuth";
        private const string SessionGroupName = "session";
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
