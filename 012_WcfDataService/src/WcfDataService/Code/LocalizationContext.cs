/*
 * Translates text for one user by looking each key up in that user's translation map, which is
 * fetched once at construction. HTML is translated node by node: each text node is decoded,
 * translated, re-encoded and swapped in, so tags and attributes stay as they were. Input that
 * cannot be processed is logged and returned untranslated.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Web;

using HtmlAgilityPack;

using log4net;

using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Project;

namespace WcfDataService.Code
{
	internal class LocalizationContext : ILocalizationContext
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(LocalizationContext));

		private readonly ReadOnlyDictionary<string, string> _localizationTable;
		private readonly bool _html;
		public LocalizationContext(LocalizationTables localizationTables, User user, bool html)
		{
			_localizationTable = localizationTables.GetTranslationMap(user);
			_html = html;
		}

		public bool Html => _html;

		/// <summary>
		/// TranslateHtml calls this method for every text node, so an override also changes how
		/// HTML text is handled.
		/// </summary>
		public virtual string TranslateText(string key)
		{
			return LocalizationTables.Translate(key, _localizationTable);
		}

		public virtual string TranslateHtml(string html)
		{
			try
			{
				if (string.IsNullOrEmpty(html))
				{
					return html;
				}
				//translate text inside html tags
				HtmlDocument doc = new HtmlDocument();
				doc.LoadHtml(html);
				// HtmlAgilityPack returns null rather than an empty collection when no node
				// matches, hence the null check.
				var nodes = doc.DocumentNode.SelectNodes("//text()");
				if (nodes != null)
				{
					foreach (var node in nodes)
					{
						// Decoding first lets "&amp;" match a key written as "&"; the result is
						// encoded again before it goes back into the markup.
						string translatedText = TranslateText(HttpUtility.HtmlDecode(node.InnerText));
						HtmlTextNode newNode = doc.CreateTextNode(HttpUtility.HtmlEncode(translatedText));
						node.ParentNode.ReplaceChild(newNode, node);
					}
				}

				using (StringWriter sw = new StringWriter())
				{
					doc.Save(sw);
					html = sw.ToString();
				}
			}
			catch (Exception e)
			{
				// string is not a recognized proper html fragment
				Logger.Error("Could not translate html: " + html, e);
			}
			
			// If an exception occurs before the document is saved, html still holds the original
			// input, so failure returns the text unchanged.
			return html;
		}
	}
}
