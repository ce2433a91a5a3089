/*
 * Parses and formats the custom InsightAuth credential string. Extract reads the request's
 * Authorization header, seeds Method from the HTTP verb and splits the value into comma-separated
 * key=value fields that SetField maps onto properties; ToResponseString does the reverse for the
 * WWW-Authenticate challenge, writing only non-empty application, auth and realm fields. Malformed
 * input surfaces as an exception rather than a null result.
 */
using System;
using System.Diagnostics;
using System.ServiceModel.Channels;
using System.Text;

namespace WcfDataService.Code.Security
{
    /// <summary>
    /// Provides methods to work with 'Authorization' header.
    /// </summary>
    [DebuggerDisplay("{ToResponseString()}")]
    public sealed class AuthorizationHeader
    {
        private const string AuthenticationHeaderName = "Authorization";

        public static class Fields
        {
            public const string Realm = "realm";
            public const string Auth = "auth";
            public const string Uri = "uri";
            public const string Method = "method";
            public const string Application = "application";
        }

        public const char FieldsSplitter = ',';
        public const char KeyValueSplitter = '=';
        /// <summary>
        /// Scheme name that prefixes both the incoming header and the outgoing challenge.
        /// </summary>
        public const string AuthorizationType = "InsightAuth";

        public string Realm { get; set; }
        public Guid? SessionId { get; set; }
        public string Uri { get; set; }
        public string Method { get; set; }
        public string Application { get; set; }

        public static AuthorizationHeader Extract(Message request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            HttpRequestMessageProperty httpRequest = request.HttpRequestProperty();
            if (httpRequest == null)
            {
                // Not an HTTP request, so there is no header to read.
                return null;
            }
            string authenticationHeaderString = httpRequest.Headers[AuthenticationHeaderName];
            if (!String.IsNullOrEmpty(authenticationHeaderString))
            {
                AuthorizationHeader header = new AuthorizationHeader();
                // A method field in the header later overwrites this verb.
                header.Method = httpRequest.Method;
                ParseAuthorizationHeader(authenticationHeaderString, header);
                return header;
            }
            else
            {
                return null;
            }
        }

        public string ToResponseString()
        {
            StringBuilder result = new StringBuilder();
            Action<string, string> addField =
                delegate(string name, string value)
                {
                    // Checked before appending, so skipped empty values never leave a leading
                    // comma.
                    bool isFirstField = result.Length == 0;
                    if (!String.IsNullOrEmpty(value))
                    {
                        result.AppendFormat("{0}{1}{2}\"{3}\"",
                            isFirstField ? String.Empty : FieldsSplitter + " ",
                            name,
                            KeyValueSplitter,
                            value);
                    }
                };
            // Output order is always application, auth, realm, whatever order the fields were
            // parsed in.
            addField(Fields.Application, Application);
            // A Guid? formats in the default hyphenated GUID form, which Guid.Parse in SetField
            // accepts back.
            addField(Fields.Auth, SessionId.HasValue ? SessionId.ToString() : null);
            addField(Fields.Realm, Realm);
            return String.Format("{0} {1}", AuthorizationType, result.ToString());
        }

        private AuthorizationHeader SetField(string name, string value)
        {
            // Keys arrive lowercased; unknown keys fall through and are ignored.
            switch (name)
            {
                case Fields.Realm:
                    Realm = value;
                    break;
                case Fields.Auth:
                    // Guid.Parse throws FormatException on an invalid value, and that propagates
                    // out of Extract and Authenticate. Surrounding quotes are stripped from values
                    // before they reach this method.
                    SessionId = Guid.Parse(value);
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

        private static void ParseAuthorizationHeader(string authenticationHeaderString, AuthorizationHeader header)
        {
            if (String.IsNullOrEmpty(authenticationHeaderString))
            {
                throw new ArgumentNullException("authenticationHeaderString");
            }
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }
            char[] pairSplitter = { KeyValueSplitter };
            // Every occurrence of the scheme name is removed, not just a prefix. Example:
            // InsightAuth auth="G", realm="r" becomes the fields ' auth="G"' and ' realm="r"'.
            string[] fields = authenticationHeaderString.Replace(AuthorizationType, String.Empty).Split(FieldsSplitter);
            Action<string> setField = delegate(string item)
            {
                // Splitting into at most two parts keeps any '=' inside a value intact; an empty
                // field, such as one left by a trailing comma, has no '=' and throws
                // ArgumentException.
                string[] pair = item.Trim().Split(pairSplitter, 2);
                if (pair.Length != 2)
                {
                    throw new ArgumentException(
                        String.Format("Incorrect field format: {0}", item), "item");
                }
                // All of provided fields are case insensitive.
                header.SetField(pair[0].ToLower(), pair[1].Trim('"'));
            };
            // Fields are applied in header order, so a repeated key keeps its last value.
            Array.ForEach(fields, delegate(string item)
            {
                setField(item);
            });
        }
    }
}
