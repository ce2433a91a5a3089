/*
 * Wraps a session Guid in a value type that round-trips through JSON with the shared serializer
 * settings.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace Insight.DashboardSystem
{
	public struct SessionInfo
	{
		public readonly Guid SessionID;

		public SessionInfo(Guid sessionId)
		{
			SessionID = sessionId;
		}

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this, SerializerSettings.JsonSerializerSettings());
		}

		/// <summary>
		/// Any exception while deserializing, such as malformed JSON, yields null instead of
		/// propagating.
		/// </summary>
		public static SessionInfo? ParseJson(string json)
		{
			try
			{
				return JsonConvert.DeserializeObject<SessionInfo>(json, SerializerSettings.JsonDeserializerSettings());
			}
			catch
			{
				return null;
			}
		}
	}
}
