/*
 * Sends one HTTP request built from a configured call and returns its status, content type, body
 * and an error text. GetResponse loads the web service document through the project holder,
 * composes the URL from the document's RequestUrl, the filled URL part and the filled query
 * fields, then sets headers and credentials and writes a body for POST. Fill does every template
 * substitution; a per-use encoder decides how each field value is escaped. Non-2xx replies and
 * transport failures both come back as a WSCallResponse with ErrorText. A web service that cannot
 * be loaded raises an exception instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using Newtonsoft.Json;
using WcfDataService.Code.AlertsDistribution.Threads;

namespace WcfDataService.Code
{
    /// <summary>
    /// Makes one configured web service call: the project's web service document gives the URL,
    /// request type, data type and credentials; the call's URL part, query fields, headers and
    /// request data are templates in which "[Name]" stands for the value of the field of that name
    /// (as in the alert message templates).
    /// </summary>
    internal class WSCallHelper
    {
        /// <summary>
        /// The call being made: the web service reference, URL part, query fields, headers, request
        /// data and response templates.
        /// </summary>
        private readonly WSCallConfiguration _wsCall;
        /// <summary>
        /// Field name/value pairs that Fill substitutes, in list order.
        /// </summary>
        private readonly List<WSCallFieldParam> _fieldValues;
        private readonly ProjectStorageHolder _projectHolder;
        private readonly Session _session;

        public WSCallHelper(WSCallConfiguration wsCall, List<WSCallFieldParam> fieldValues, ProjectStorageHolder projectHolder, Session session)
        {
            // A null call configuration is rejected here; a null field list becomes empty, so Fill
            // then leaves every template unchanged.
            _wsCall = wsCall ?? throw new ArgumentNullException(nameof(wsCall));
            _fieldValues = fieldValues ?? new List<WSCallFieldParam>();
            // Not checked for null here; GetResponse reads its Work storage, so a null holder
            // fails only when the call is made.
            _projectHolder = projectHolder;
            _session = session;
        }

        /// <summary>
        /// Order matters: the body must be written through GetRequestStream before GetResponse
        /// sends the request.
        /// </summary>
        public WSCallResponse GetResponse()
        {
            WebServiceDocument service;
            // A missing reference and a document that cannot be loaded both raise
            // InvalidOperationException rather than returning an error response.
            if (_wsCall.WebService == null || !_projectHolder.Work.TryLoadDocument(_wsCall.WebService, out service))
            {
                throw new InvalidOperationException("The web service of the call is not found.");
            }

            // Only the substituted values are URL-escaped, not the template text. A City value of
            // "a b/c" becomes "a%20b%2Fc". RequestUrl is prepended as is, with no separator added.
            var url = service.RequestUrl + Fill(_wsCall.UrlPart, Uri.EscapeDataString);
            // Each value is filled first without encoding and then escaped as a whole, together
            // with its literal template text. Name "q", Value "[City] x" and City "A&B" give
            // "q=A%26B%20x".
            var query = string.Join("&", _wsCall.QueryFields.Select(field =>
                Uri.EscapeDataString(field.Name) + "=" + Uri.EscapeDataString(Fill(field.Value, value => value))));
            if (query.Length > 0)
            {
                // Joins with "&" when the URL already has a query (for example from the URL part),
                // else with "?". An empty query leaves the URL untouched.
                url += (url.Contains("?") ? "&" : "?") + query;
            }

            var request = (HttpWebRequest)WebRequest.Create(url);
            // The enum name becomes the HTTP verb, so POST gives "POST".
            request.Method = service.RequestType.ToString();
            foreach (var header in _wsCall.HttpHeaders)
            {
                // Header values are filled without encoding. Setting through the indexer replaces
                // any earlier value, so of two headers with the same name the later one wins.
                request.Headers[header.Name] = Fill(header.Value, value => value);
            }

            // Windows authentication takes precedence; basic credentials are used only when it is
            // off.
            if (service.UseWindowsAuth)
            {
                request.UseDefaultCredentials = true;
            }
            else if (service.UseBasicAuth)
            {
                // A plain password on the document is used as is; only when it is null is the
                // stored encrypted one decrypted. Username "u" and password "p" give "Basic dTpw".
                var password = service.Password ?? CryptoManager.Decrypt(service.CryptedPassword);
                request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(service.Username + ":" + password));
            }

            // Only POST sends a body. For JSON, JsonConvert.ToString quotes and escapes the value,
            // and the trim removes the outer quotes, so a"b goes in as a\"b and the template
            // supplies the quotes. Other types ignore RequestData.
            if (service.RequestType == EWSRequestType.POST)
            {
                // Values go into a JSON body as string content, escaped.
                var body = service.DataType == EWSDataType.JSON
                    ? Fill(_wsCall.RequestData, value => JsonConvert.ToString(value).Trim('"'))
                    : Fill(_wsCall.RequestData, value => value);
                // ContentLength counts UTF-8 bytes, not characters: "é" is one character but two
                // bytes.
                var data = Encoding.UTF8.GetBytes(body ?? string.Empty);
                request.ContentType = GetContentType(service.DataType);
                request.ContentLength = data.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }

            // An HTTP error status arrives as a WebException that carries the response. That
            // response is handled like a successful one, so its status and body still reach the
            // caller.
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)ex.Response;
            }
            catch (WebException ex)
            {
                // With no response at all (name resolution, connection, timeout), status 0 selects
                // the default template, falling back to the exception message.
                return new WSCallResponse { ErrorText = GetErrorText(0, ex.Message) };
            }

            // The response is disposed with the reader. A null stream reads as empty text.
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
            {
                var result = new WSCallResponse
                {
                    StatusCode = response.StatusCode,
                    ContentType = response.ContentType,
                    ResponseText = reader.ReadToEnd()
                };
                var status = (int)response.StatusCode;
                // Only 200 to 299 count as success, so 204 has no ErrorText while 404 gets one.
                if (status < 200 || status >= 300)
                {
                    result.ErrorText = GetErrorText(status, response.StatusDescription);
                }
                return result;
            }
        }

        /// <summary>
        /// The response template of the status code, else the default one (key 0), else the
        /// server's own text.
        /// </summary>
        private string GetErrorText(int status, string text)
        {
            // Looks up the exact status code first, then key 0. For status 0 both lookups are the
            // same default key.
            string template;
            if (_wsCall.ResponseTemplates != null &&
                (_wsCall.ResponseTemplates.TryGetValue(status, out template) || _wsCall.ResponseTemplates.TryGetValue(0, out template)))
            {
                // Templates are filled without encoding, since the text goes back to the caller
                // rather than into a request.
                return Fill(template, value => value);
            }
            return text;
        }

        private string Fill(string template, Func<string, string> encode)
        {
            // Null and empty templates both yield an empty string, never null.
            if (string.IsNullOrEmpty(template))
            {
                return template ?? string.Empty;
            }
            // Each "[Name]" is replaced with an ordinal, case-sensitive match, one field after
            // another. Fields with empty names are skipped and null values become empty. Because
            // replacements chain, a value A="[B]" followed by B="x" turns "[A]" into "x".
            return _fieldValues.Where(field => !string.IsNullOrEmpty(field.Name))
                .Aggregate(template, (current, field) => current.Replace("[" + field.Name + "]", encode(field.Value ?? string.Empty)));
        }

        /// <summary>
        /// JSON and REST share application/json; any other or unknown data type is sent as
        /// text/plain.
        /// </summary>
        private static string GetContentType(EWSDataType dataType)
        {
            switch (dataType)
            {
                case EWSDataType.JSON:
                case EWSDataType.REST:
                    return "application/json";
                case EWSDataType.XML:
                    return "application/xml";
                case EWSDataType.HTML:
                    return "text/html";
                default:
                    return "text/plain";
            }
        }
    }
}
