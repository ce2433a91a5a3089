/*
 * Works with web application names: it tells the built-in ones apart and parses and compares lists
 * of extra view applications.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataDefs
{
    public class WebAppHelper
    {


	    private const string InsightPath = "/Insight/";

		public static bool IsPredefinedWebApp(string appPath)
		{
			// Every "/Insight/" occurrence is removed before comparing, so "/Insight/admin"
			// becomes "admin" and matches "Admin" case-insensitively.
			appPath = appPath.Replace(InsightPath, "");

			var predefinedApps = new List<string>
			{
				"Admin",
				"DataLoad",
				"Studio",
				"Themes",
				"View",
				"ReportHtml"
			};
			return predefinedApps.Contains(appPath, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// For example, " Sales; View;;Extra " yields ["Sales", "Extra"]: empty parts are dropped,
		/// names are trimmed, and built-in names are filtered out.
		/// </summary>
		public static string[] GetAdditionalViews(string settingValue)
		{
			if (string.IsNullOrWhiteSpace(settingValue))
				return new string[0];

			return settingValue.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(n => n.Trim())
				.Where(appName => appName != string.Empty && ! IsPredefinedWebApp(appName))
				.ToArray();
		}

		/// <summary>
		/// Compares as sets, ignoring case, order and duplicates. For example, ["A", "a"] and ["A"]
		/// are not different.
		/// </summary>
		public static bool IsDifferent(string[] viewNames1, string[] viewNames2)
		{
			var namesInFirstOnly = viewNames1.Except(viewNames2, StringComparer.OrdinalIgnoreCase).ToList();
			var namesInSecondOnly = viewNames2.Except(viewNames1, StringComparer.OrdinalIgnoreCase).ToList();

			if (namesInFirstOnly.Count > 0 || namesInSecondOnly.Count > 0)
			{
				return true;
			}
			return false;
		}
    }
}
