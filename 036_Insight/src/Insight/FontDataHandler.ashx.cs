/*
 * Serves the binary data of one font, picked by family name and font id, for the current session.
 * ProcessRequest gets the session's load model change time, which doubles as the ETag, and answers
 * 304 when the client's If-None-Match equals it. Otherwise it looks up the family through a static
 * dictionary and the font by id, sets cache headers and writes the bytes. The dictionary is shared
 * by all requests and rebuilt whenever a request brings a different change time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using IxbeDor.Insight.Common;
using Insight.DashboardSystem;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using log4net;

namespace Insight
{
	public class FontDataHandler : IHttpHandler, IReadOnlySessionState
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof (FontDataHandler));
		private static readonly object SyncRoot = new object();
		private static Dictionary<string, FontFamily> _fontFamilies;
		private static long _lastTime = long.MinValue;


		public FontFamily GetFontFamily(Guid sessionId, string fontFamilyName, long loadModelChangeTime)
		{
			// Double-checked: the outer test skips the lock when the cache is current, and the
			// inner one keeps two threads that both saw a stale time from rebuilding twice.
			if (loadModelChangeTime != _lastTime)
				lock (SyncRoot)
					if (loadModelChangeTime != _lastTime)
					{
						// DistinctBy keeps one family per name so ToDictionary cannot throw on a
						// duplicate; lookups by name are case-sensitive.
						_fontFamilies = DashboardProvider.Instance.GetFontFamily(sessionId).DistinctBy(f => f.Name).ToDictionary(f => f.Name, f => f);
						_lastTime = loadModelChangeTime;
					}

			FontFamily family;
			if (_fontFamilies.TryGetValue(fontFamilyName, out family))
				return family;

			throw new InvalidOperationException(string.Format("FontFamily '{0}' not found", fontFamilyName));
		}

		public void ProcessRequest(HttpContext context)
		{
			try
			{
				var sessionId = DashboardProvider.Instance.GetSessionId(context);
				var loadModelChangeTime = DashboardProvider.Instance.LoadModelChangeTime(sessionId);
				if (CheckETag(context.Request.Headers["If-None-Match"], loadModelChangeTime))
				{
					context.Response.StatusCode = 304;
					return;
				}

				var fontFamilyName = context.Request.Params["fontFamily"];
				Guid fontId;
				// A missing or malformed fontId leaves Guid.Empty, which then fails the id match
				// unless a font has that id.
				Guid.TryParse(context.Request.Params["fontId"], out fontId);
				var font = GetFontFamily(sessionId, fontFamilyName, loadModelChangeTime).Fonts.FirstOrDefault(f => f.Id == fontId);
				if (font == null)
					throw new InvalidOperationException(string.Format("Font '{0}' not found in FontFamily '{1}'", fontId, fontFamilyName));

				SetCacheable(context);
				context.Response.BinaryWrite(font.Data);
			}
			catch (Exception exception)
			{
				Logger.Error(exception);

				throw exception;
			}
		}

		private static void SetCacheable(HttpContext context)
		{
			context.Response.ContentType = "font/opentype";
			var cache = context.Response.Cache;
			cache.SetCacheability(HttpCacheability.ServerAndPrivate);
			// The ETag is the change time as plain digits, the same form CheckETag parses back.
			cache.SetETag(_lastTime.ToString());
			cache.VaryByParams.IgnoreParams = true;
		}

		private bool CheckETag(string etag, long loadModelChangeTime)
		{
			long loadModelChangeTimeFromCache;
			// An absent or quoted header fails the parse and counts as a mismatch, for example
			// "\"123\"" instead of 123.
			if (!long.TryParse(etag, out loadModelChangeTimeFromCache))
				return false;

			return loadModelChangeTimeFromCache == loadModelChangeTime;
		}

		public bool IsReusable
		{
			// Holds no per-instance state; the cache is static.
			get { return true; }
		}
	}
}
