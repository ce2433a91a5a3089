/*
 * Reads PDF settings under the "Insight.PDF." prefix, falling back to a default when a setting is
 * absent, and locates the fonts directory.
 */
using System;
using System.Linq;
using System.IO;
using System.Web.Hosting;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataService.PDFlib
{
    internal static class PdfSetting
    {
        private const string SettingPrefix = "Insight.PDF.";

        public static T GetSetting<T>(string name, T def)
        {
            var setting = SettingsManager.Instance.GetSetting(SettingPrefix + name);
            // Only a null setting yields the default; a value that Convert.ChangeType cannot
            // convert throws instead.
            return setting == null ? def : (T) Convert.ChangeType(setting, typeof(T));
        }

        public static bool FakeSnapshotServer => GetSetting("FakeSnapshotServer", false);

        public static string FontsPath
        {
            get
            {
                var fontsPath = GetSetting("FontsPath", @"fonts\");
                return new[]
                {
                    Path.Combine(HostingEnvironment.ApplicationPhysicalPath ?? "", fontsPath),
                    fontsPath
                }.Select(Path.GetFullPath).FirstOrDefault(Directory.Exists);

            }
        }
    }
}
