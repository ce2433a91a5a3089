/*
 * Collects the text keys that translation would look up rather than translating them: every
 * non-empty key is recorded and returned unchanged. The html flag is passed as true, so text
 * inside HTML fragments goes through TranslateText and is collected as well.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs.Project;

namespace WcfDataService.Code
{
	internal class TableCreationContext : LocalizationContext
	{
		private readonly HashSet<string> _keys = new HashSet<string>();

		public TableCreationContext(LocalizationTables localizationTables)
			: base(localizationTables, null, true)
		{
			// "Metric Name" is always in the set, even when no component produces it.
			_keys.Add("Metric Name");
		}

		public override string TranslateText(string key)
		{
			if (!string.IsNullOrEmpty(key))
			{
				_keys.Add(key);
			}
			return key;
		}

		public HashSet<string> Keys => _keys;
	}
}
