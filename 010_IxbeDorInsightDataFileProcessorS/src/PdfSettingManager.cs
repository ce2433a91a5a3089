/*
 * Reads the Chrome settings used for PDF work from the settings manager on every property access,
 * so a changed setting takes effect without rebuilding this object. String settings fall back to a
 * built-in value when the key returns null, and integer settings pass a default to GetIntSettings.
 * Timeouts and intervals are stored as whole seconds.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataFileProcessor.Service
{
   public class PdfSettingManager
   {
      private readonly ISettingsManager settingsManager;

      public PdfSettingManager(ISettingsManager settingsManager)
      {
         this.settingsManager = settingsManager;
      }

      public string ChromePath => settingsManager.GetSetting("Insight.Pdf.ChromePath") ?? @"Chromium\chrome.exe";

      public int ChromeDebuggingPort => SettingsManager.GetIntSettings(settingsManager, "Insight.Pdf.ChromeDebuggingPort", 9222);

      /// <summary>
      /// The int.MaxValue default means the count has no practical limit unless it is configured.
      /// </summary>
      public int MaxWorkSessionCount => SettingsManager.GetIntSettings(settingsManager, "Insight.Pdf.MaxWorkSessionCount", int.MaxValue);

      public TimeSpan ChromeCommandTimeout => GetTimeSpanFromSecond("Insight.Pdf.ChromeCommandTimeout", 90);

      public TimeSpan InitChromeSessionTimeout => GetTimeSpanFromSecond("Insight.Pdf.InitChromeSessionTimeout", 60);

      public TimeSpan CheckZombieInterval => GetTimeSpanFromSecond("Insight.Pdf.CheckZombieInterval", 10);

      public TimeSpan IsZombieTimeout => GetTimeSpanFromSecond("Insight.Pdf.IsZombieTimeout", 60);

      /// <summary>
      /// Returns an empty string rather than null, so callers can pass it on without a null check.
      /// </summary>
      public string AdditionalArguments => settingsManager.GetSetting("Insight.Pdf.AdditionalArguments") ?? "";

      /// <summary>
      /// Converts whole seconds to a TimeSpan; for example, a default of 90 gives 1 minute 30
      /// seconds.
      /// </summary>
      private TimeSpan GetTimeSpanFromSecond(string key, int defaultValue)
      {
         return TimeSpan.FromSeconds(SettingsManager.GetIntSettings(settingsManager, key, defaultValue));
      }
   }
}
