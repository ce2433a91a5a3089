/*
 * Reads the webpack build manifest into a dictionary of js and css file lists whose keys match
 * regardless of case.
 */
using System.IO;
using System.Web;
using Newtonsoft.Json;

namespace Insight.DashboardSystem
{
	internal class WebpackAssets
	{
		/// <summary>
		/// Defaults to empty arrays, so an entry with no "js" or "css" key still yields a list.
		/// </summary>
		[JsonProperty("js")] public string[] Js { get; set; } = new string[0];

		[JsonProperty("css")] public string[] Css { get; set; } = new string[0];

		public static CaseInsensitiveDictionary<WebpackAssets> GetCurrent(HttpRequest request)
		{
			// The manifest is read from disk on every call; a missing file throws.
			return JsonConvert.DeserializeObject<CaseInsensitiveDictionary<WebpackAssets>>(File.ReadAllText(request.MapPath("/Insight/build/assets.json")));
		}
	}

	internal class CaseInsensitiveDictionary<TValue> : System.Collections.Generic.Dictionary<string, TValue>
	{
		public CaseInsensitiveDictionary() : base(System.StringComparer.OrdinalIgnoreCase)
		{
		}
	}
}
