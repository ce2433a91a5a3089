/*
 * Reads row limits from appSettings, falling back to built-in defaults of 5000 rows for PDF and
 * 200000 rows for export.
 */
using System.Configuration;

namespace WcfDataService
{
	internal class Config
	{
		public static long PdfMaxNumberOfRows
		{
			get { return GetValue("PdfMaxNumberOfRows", 5000); }
		}

		public static long ExportMaxNumberOfRows
		{
			get { return GetValue("ExportMaxNumberOfRows", 200000); }
		}

		private static long GetValue(string valueName, long defaultValue)
		{
			var str = ConfigurationManager.AppSettings[valueName];
			// A missing value or one that is not a valid long gives the default.
			return str == null || !long.TryParse(str, out var value) ? defaultValue : value;
		}

		private static string GetValue(string valueName, string defaultValue)
		{
			var str = ConfigurationManager.AppSettings[valueName];
			return str ?? defaultValue;
		}
	}
}
