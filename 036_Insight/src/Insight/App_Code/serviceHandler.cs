/*
 * Forwards each incoming HTTP request to a data service and copies the service's reply back into
 * the ASP.NET response. ProcessRequest builds the target URI from the configured service base URL
 * plus the request's path info and query string. It also copies the method and content type, and
 * copies the request body for POST. TryGetResponce sends the request and hands any response,
 * normal or error, to WriteResponse. WriteResponse copies either JSON text with its Cache-Control
 * header, or raw bytes with every upstream header. A request that gets no response is rebuilt from
 * the saved body and sent once more.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using IxbeDor.Insight.Common;
using log4net;

namespace Insight.App_Code
{
    public class serviceHandler : IHttpHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(serviceHandler));

        /// <summary>
        /// Returning true lets ASP.NET reuse one instance across requests; the handler keeps no
        /// per-request fields, only the static logger.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var dataServiceUrl = ServiceUrl.GetHtmlDataServiceUrl();
            string uri = dataServiceUrl + context.Request.PathInfo + (context.Request.QueryString.ToString() != "" ? "?" + context.Request.QueryString : "");
            var request = (HttpWebRequest)WebRequest.Create(uri);
            // Both timeouts are disabled, so the handler waits as long as the data service takes
            // to answer or stream its reply.
            request.Timeout = Timeout.Infinite;
            request.ReadWriteTimeout = Timeout.Infinite;
            request.Method = context.Request.HttpMethod;
            request.ContentType = context.Request.ContentType;

            // The body is kept so the retry below can resend it; a fresh HttpWebRequest needs its
            // request stream written again.
            byte[] body = null;
            if (request.Method == "POST")
            {
                using (Stream dataStream = request.GetRequestStream())
                {
                    body = context.Request.BinaryRead(context.Request.TotalBytes);
                    // Only POST bodies are forwarded; other methods reach the service without a
                    // body.
                    dataStream.Write(body, 0, context.Request.TotalBytes);
                }
            }
            
            // Only a false result, meaning no response at all, triggers the one retry, after a
            // one-second pause; a second failure is reported as 500.
            if (!TryGetResponce(context, request))
            {
                Logger.Error("Sleep for a second before one more attempt");
                Thread.Sleep(1000);
                // A new HttpWebRequest is created because the first one has already been sent, so
                // every setting has to be applied again.
                request = (HttpWebRequest)WebRequest.Create(uri);
                request.Timeout = Timeout.Infinite;
                request.ReadWriteTimeout = Timeout.Infinite;
                request.Method = context.Request.HttpMethod;
                request.ContentType = context.Request.ContentType;
                // body is non-null only when the first attempt was a POST.
                if (body != null)
                {
                    using (Stream dataStream = request.GetRequestStream())
                    {
                        dataStream.Write(body, 0, body.Length);
                    }
                }
                if (!TryGetResponce(context, request))
                {
                    // The status is set to 500 with nothing written to the response body.
                    context.Response.StatusCode = 500;
                }
            }
        }

        /// <summary>
        /// Returns false only when nothing could be written back: a WebException with no response,
        /// or a NullReferenceException. Any other failure is logged and sets 500, but still returns
        /// true, so the caller does not retry.
        /// </summary>
        private bool TryGetResponce(HttpContext context, HttpWebRequest request)
        {
            try
            {
                using (var response = request.GetResponse())
                    WriteResponse(context, response);
            }
            catch (WebException e)
            {
                Logger.Error(request.RequestUri, e);
                // Failures with no HTTP reply at all, such as a refused connection, carry a null
                // Response.
                if (e.Response == null)
                {
                    Logger.Error("Response is NULL");
                    return false;
                }
                try
                {
                    // An HTTP error from the service, such as 404, has its body and headers copied
                    // to the client. The status is then forced to 500, whatever the upstream code
                    // was.
                    WriteResponse(context, e.Response);
                    context.Response.StatusCode = 500; 
                }
                catch (NullReferenceException ex)
                {
                    Logger.Error(request.RequestUri, ex);
                    return false;
                }
            }
            catch (NullReferenceException e)
            {
                Logger.Error(request.RequestUri, e);
                return false;
            }
            catch (Exception e)
            {
                Logger.Error(request.RequestUri, e);
                // The status is 500 here, but the method falls through to return true, so no retry
                // follows.
                context.Response.StatusCode = 500;
            }
            return true;
        }

        /// <summary>
        /// Copies the upstream response into context.Response; a null response stream leaves the
        /// response untouched.
        /// </summary>
        private static void WriteResponse(HttpContext context, WebResponse webResponse)
        {
            using (Stream stream = webResponse.GetResponseStream())
            {
                if (stream == null) return;
                context.Response.ContentType = webResponse.ContentType;
                // The match is exact, so a type such as "application/json; charset=utf-8" takes
                // the binary branch below. JSON passes through as text, and only Cache-Control is
                // carried over.
                if (webResponse.ContentType == "application/json")
                {
                    using (var sr = new StreamReader(stream))
                    {
                        string content = sr.ReadToEnd();

                        context.Response.Write(content);

                        if (webResponse.Headers["Cache-Control"] != null)
                        {
                            context.Response.AppendHeader("Cache-Control", webResponse.Headers["Cache-Control"]);
                        }
                    }
                }
                else
                {
                    // Non-JSON content is buffered whole in memory, then written as bytes.
                    var ms = new MemoryStream();
                    stream.CopyTo(ms);
                    context.Response.BinaryWrite(ms.ToArray());
                    // Headers set so far are cleared, then each upstream header is appended, so
                    // the client receives the service's header set.
                    context.Response.ClearHeaders();
                    webResponse.Headers.AllKeys.ForEach(key => context.Response.AppendHeader(key, webResponse.Headers[key]));
                }
            }
        }
    }
}
