/*
 * Reads typed settings stored under a fixed name prefix, returning the given default when the
 * setting is absent.
 */
using System;
using IxbeDor.Insight.Common;

namespace WcfDataService.Code
{
	internal static class PDFSetting
	{
		private const string SettingPrefix = "Insight.PDF.";

		public static T GetSetting<T>(string name, T def)
		{
			string value = SettingsManager.Instance.GetSetting(SettingPrefix + name);
			if (value == null)
			{
				return def;
			}
			// A stored value that cannot convert to T throws here.
			return (T)Convert.ChangeType(value, typeof(T));
		}

		public static bool FakeSnapshotServer => GetSetting("FakeSnapshotServer", false);
	}
}
