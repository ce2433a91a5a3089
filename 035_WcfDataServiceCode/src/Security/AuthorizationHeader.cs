/*
 * Parses and formats the custom InsightAuth authorization scheme. Extract reads the request's HTTP
 * Authorization header, records the HTTP method, and parses comma-separated key=value fields into
 * properties. ToResponseString writes application, auth and realm back out in scheme form for
 * WWW-Authenticate challenges. ProjectNameAttribute, also declared here, marks the service
 * parameter that holds a project name, so the endpoint behavior can find its index.
 */
using System;
using System.ServiceModel.Channels;
using System.Text;
using IxbeDor.Insight.DataDefs.WcfExtensions;

namespace WcfDataService.Code.Security
{
    [System.Diagnostics.DebuggerDisplay("{ToResponseString()}")]
    public sealed class AuthorizationHeader
    {
        #region Nested Types
        public static class Fields
        {
            public const String Realm = "realm";
            public const String Auth = "auth";
            public const String Uri = "uri";
            public const String Method = "method";
            public const String Application = "application";
        }
        #endregion

        private const String AuthenticationHeaderName = "Authorization";
        public const char FieldsSplitter = ',';
        public const char KeyValueSplitter = '=';
        public const String AuthorizationType = "InsightAuth";
        public String Realm { get; set; }
        public Guid? SessionId { get; set; }
        public String Uri { get; set; }
        public String Method { get; set; }
        public String Application { get; set; }

        public static AuthorizationHeader Extract(Message request)
        {
            if(request == null)
            {
                throw new ArgumentNullException("request");
            }
            var requestProperty = request.HttpRequestProperty();
            // A message without an HTTP request property, or with an empty Authorization header,
            // yields null, which the provider treats as unauthenticated.
            if (requestProperty == null)
            {
                return null;
            }
            var authenticationHeaderString = requestProperty.Headers[AuthenticationHeaderName];
            if (!String.IsNullOrEmpty(authenticationHeaderString))
            {
                var result = new AuthorizationHeader();
                // This is set before parsing, so a method field in the header overrides the HTTP
                // method.
                result.Method = requestProperty.Method;
                ParseAuthorizationHeader(authenticationHeaderString, result);
                return result;
            }
            return null;
        }

        public String ToResponseString()
        {
            var builder = new StringBuilder();
            // Empty or null values are skipped, and the separator is written only once the builder
            // holds something, so skipped fields leave no stray commas.
            var pair = new Action<String, String>((name, value) => {
                var isFirstPair = builder.Length == 0;
                if (!String.IsNullOrEmpty(value))
                {
                    builder.AppendFormat("{0}{1}{2}\"{3}\"",
                        isFirstPair ? String.Empty : ", ", 
                        name, KeyValueSplitter, value);
                }
            });
            pair(Fields.Application, Application);
            pair(Fields.Auth, SessionId.HasValue ? SessionId.ToString() : null);
            pair(Fields.Realm, Realm);
            // With no fields set, the result is the scheme name followed by a single space.
            return String.Format("{0} {1}", AuthorizationType, builder.ToString());
        }

        #region Private Members

        private AuthorizationHeader SetField(string name, string value)
        {            
            // Names arrive lowercased, and unknown names fall through and are ignored. Values
            // other than auth keep any surrounding quotes.
            switch(name)
            {
                case Fields.Realm:
                    Realm = value;
                    break;
                case Fields.Auth:
                    // Guid.Parse throws on a malformed value; the quotes written by
                    // ToResponseString are stripped first.
                    SessionId = Guid.Parse(value.Trim().Trim('"'));
                    break;
                case Fields.Application:
                    Application = value;
                    break;
                case Fields.Uri:
                    Uri = value;
                    break;
                case Fields.Method:
                    Method = value;
                    break;
            }
            return this;
        }


        private static void ParseAuthorizationHeader(
            String authenticationHeaderString, AuthorizationHeader header)
        {
            if(String.IsNullOrEmpty(authenticationHeaderString))
            {
                throw new ArgumentNullException("authenticationHeaderString");
            }
            if(header == null)
            {
                throw new ArgumentNullException("header");
            }
            // Example: for InsightAuth realm="Data", application="Web", removing the scheme name
            // and splitting on commas gives the pieces realm="Data" and application="Web", each
            // with leading spaces that are trimmed later.
            var paramaterAsSingleString = authenticationHeaderString.Replace(AuthorizationType, String.Empty);
            var pairs = paramaterAsSingleString.Split(FieldsSplitter);            
            var pairSplitter = new char[] { KeyValueSplitter };
            var setField = new Action<String>(item => {
                // A count of 2 splits only at the first '=', so a value containing '=' stays
                // whole. A piece with no '=' throws ArgumentException, which fails the whole
                // parse.
                var nameValue = item.Trim().Split(pairSplitter, count: 2);
                if (nameValue.Length != 2)
                {
                    throw new ArgumentException(String.Format("Incorrect field format: {0}", item), "item");
                }
                header.SetField(nameValue[0].ToLower(), nameValue[1]);
            });
           Array.ForEach(pairs, item => setField(item));
        }
        #endregion
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ProjectNameAttribute: Attribute
    {}
}
