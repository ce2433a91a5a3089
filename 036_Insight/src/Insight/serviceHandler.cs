/*
 * Forwards each request to the HTML data service and copies the reply back to the client. The
 * target URL is the service base plus the path info and any query string. Method, content type,
 * user agent, client IP and session id go along as headers, and a POST also carries its body.
 * TryGetResponce returns false only when no usable response arrived, which triggers the single
 * retry. WriteResponse copies JSON replies as text and keeps only their Cache-Control header; any
 * other reply is copied as bytes together with all upstream headers.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.HttpUtils;
using Insight.DashboardSystem;
using log4net;

namespace Insight
{
	public class serviceHandler : IHttpHandler
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof (serviceHandler));

		public void ProcessRequest(HttpContext context)
		{
			var url = ServiceUrl.GetHtmlDataServiceUrl();

			var request = context.Request;

			// The query is appended only if non-empty: path info "/a" with query "x=1" gives base
			// + "/a?x=1", and an empty query gives base + "/a".
			var proxyRequest = (HttpWebRequest) WebRequest.Create(url + request.PathInfo +
				(request.QueryString.ToString() != "" ? "?" + request.QueryString : ""));
			// Infinite timeouts keep slow service calls from being cut off by the proxy.
			proxyRequest.Timeout = Timeout.Infinite;
			proxyRequest.ReadWriteTimeout = Timeout.Infinite;
			proxyRequest.Method = request.HttpMethod;
			proxyRequest.ContentType = request.ContentType;
			proxyRequest.UserAgent = request.UserAgent;

			proxyRequest.Headers["X_ForwardClientIp"] = ForwardHeader.GetClientIp(request);

			var sessionId = DashboardProvider.Instance.GetSessionInfo(context).SessionID;
			// The session id travels as a header so the service can tie the call to the dashboard
			// session.
			proxyRequest.Headers["Insight_SessionId"] = sessionId.ToString();

			// The POST body is written to the request stream here, before the first attempt. The
			// retry sends a new request object with the same body.
			byte[] body = null;
			if (proxyRequest.Method == "POST")
			{
				body = request.BinaryRead(request.TotalBytes);
				using (var reqstr = proxyRequest.GetRequestStream())
					reqstr.Write(body, 0, body.Length);
			}

			// Only a failure with no response (false) leads to one retry after one second. A
			// second failure is reported to the client as status 500.
			if (!TryGetResponce(context, proxyRequest))
			{
				Logger.Error("Sleep for a second before one more attempt");
				Thread.Sleep(1000);
				// An HttpWebRequest cannot be sent a second time, so every setting of the first
				// attempt is copied onto a fresh object.
				var retryRequest = (HttpWebRequest) WebRequest.Create(proxyRequest.RequestUri);
				retryRequest.Timeout = Timeout.Infinite;
				retryRequest.ReadWriteTimeout = Timeout.Infinite;
				retryRequest.Method = proxyRequest.Method;
				retryRequest.ContentType = proxyRequest.ContentType;
				retryRequest.UserAgent = proxyRequest.UserAgent;
				retryRequest.Headers["X_ForwardClientIp"] = proxyRequest.Headers["X_ForwardClientIp"];
				retryRequest.Headers["Insight_SessionId"] = proxyRequest.Headers["Insight_SessionId"];
				if (body != null)
					using (var reqstr = retryRequest.GetRequestStream())
						reqstr.Write(body, 0, body.Length);
				if (!TryGetResponce(context, retryRequest))
					context.Response.StatusCode = 500;
			}
		}

		private bool TryGetResponce(HttpContext context, HttpWebRequest request)
		{
			try
			{
				// GetResponse throws WebException for error status codes, with the service's reply
				// attached to exc.Response.
				using (var webResponse = request.GetResponse())
					WriteResponse(context, webResponse);
			}
			catch (WebException exc)
			{
				Logger.Error(request.RequestUri, exc);
				if (exc.Response == null)
				{
					Logger.Error("Response is NULL");
					return false;
				}

				try
				{
					// The service's error body reaches the client, but the status is set to 500
					// whatever code the service returned.
					WriteResponse(context, exc.Response);
					context.Response.StatusCode = 500;
					context.Response.Charset = "UTF-8";
				}
				catch (NullReferenceException ex)
				{
					Logger.Error(request.RequestUri, ex);
					return false;
				}
			}
			catch (NullReferenceException ex)
			{
				Logger.Error(request.RequestUri, ex);
				return false;
			}
			catch (Exception exc)
			{
				// Any other failure is logged and reported as 500; no retry happens.
				Logger.Error(request.RequestUri, exc);
				context.Response.StatusCode = 500;
			}
			return true;
		}

		private void WriteResponse(HttpContext context, WebResponse webResponse)
		{
			using (var response = webResponse.GetResponseStream())
			{
				if (response == null)
					return;

				context.Response.ContentType = webResponse.ContentType.EscapeHeader();

				// Exact string match: "application/json; charset=utf-8" does not match and takes
				// the byte-copy path below.
				if (webResponse.ContentType == "application/json")
				{
					using (var reader = new StreamReader(response))
					{
						var responseText = reader.ReadToEnd();
						context.Response.Write(responseText);
						if (webResponse.Headers["Cache-Control"] != null)
							context.Response.AppendHeader(webResponse, "Cache-Control");

						return;
					}
				}

				var memStr = new MemoryStream();
				response.CopyTo(memStr);
				// An empty body is not written: Mono's response stream refuses an empty buffer.
				if (memStr.Length > 0)
					context.Response.BinaryWrite(memStr.ToArray());
				// Headers set so far are dropped, then each upstream header is added key by key
				// through the AppendHeader extension.
				context.Response.ClearHeaders();
				webResponse.Headers.AllKeys.ForEach(key => context.Response.AppendHeader(webResponse, key));
			}
		}


		/// <summary>
		/// Holds no instance state, so one instance can serve many requests.
		/// </summary>
		public bool IsReusable
		{
			get { return true; }
		}
	}
}
