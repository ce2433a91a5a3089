/*
 * Maps DashboardSettings to and from keys of the shared settings object, so GetAll always yields
 * exactly one DashboardSettings and it is never stored as a document. GetAll reads the keys under
 * the read lock and fills defaults for missing ones. Save writes every key under the write lock
 * and persists them through SaveSettings.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Reports;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class DashboardSettingsHelper : LockInsightObjectHelper<DashboardSettings>
    {
        /// <summary>
        /// Key names in the shared settings; renaming one orphans values already stored under the
        /// old name.
        /// </summary>
        private const string UPDATE_DATA_TIMEOUT_KEY = "UpdateDataTimeout";
        private const string POPUP_CRITICAL_ALERT_MESSAGES_KEY = "PopupCriticalAlertMessages";
        private const string CRITICAL_ALERT_MESSAGES_TIMEOUT_KEY = "CriticalAlertMessagesTimeout";
        private const string AUTOMATIC_LINK_CREATION_KEY = "AutomaticLinkCreation";
        private const string REPORT_PAGE_SIZE_KEY = "ReportPageSize";
        private const string REPORT_PAGE_ORIENTATION_KEY = "ReportPageOrientation";

        public override List<DashboardSettings> GetAll(User user, InsightServiceCache cache)
        {
            using (cache.CacheLock.LockRead())
            {
                var settings = GetSettings(cache);
                // Missing keys give 300 seconds (five minutes) for both timeouts, true for both
                // flags, and A3 and Portrait for the page setup; a stored "120" becomes a
                // two-minute TimeSpan. Enum.Parse throws if the stored text is not a member name.
                var dashboardSettings = new DashboardSettings
                {
                    UpdateDataTimeout = TimeSpan.FromSeconds(settings.GetIntValue(UPDATE_DATA_TIMEOUT_KEY, 300)),
                    PopupCriticalAlertMessages = settings.GetBoolValue(POPUP_CRITICAL_ALERT_MESSAGES_KEY, true),
                    CriticalAlertMessagesTimeout = TimeSpan.FromSeconds(settings.GetIntValue(CRITICAL_ALERT_MESSAGES_TIMEOUT_KEY, 300)),
                    AutomaticLinkCreation = settings.GetBoolValue(AUTOMATIC_LINK_CREATION_KEY, true),
                    ReportPageSize = (EPageSize)Enum.Parse(typeof(EPageSize), settings.GetValue(REPORT_PAGE_SIZE_KEY, EPageSize.A3.ToString())),
                    ReportPageOrientation = (EPageOrientation)Enum.Parse(typeof(EPageOrientation), settings.GetValue(REPORT_PAGE_ORIENTATION_KEY, EPageOrientation.Portrait.ToString()))
                };
                return new List<DashboardSettings>
                {
                    dashboardSettings
                };
            }
        }

        public override void Save(User user, InsightServiceCache cache, DashboardSettings settings)
        {
            using (cache.CacheLock.LockWrite())
            {
                var insightObjectsSettings = GetSettings(cache);
                // Seconds are truncated by the int cast, so 90.7 seconds is saved as "90" and
                // reads back as 90 seconds.
                insightObjectsSettings.SetValue(UPDATE_DATA_TIMEOUT_KEY, ((int)settings.UpdateDataTimeout.TotalSeconds).ToString());
                insightObjectsSettings.SetValue(POPUP_CRITICAL_ALERT_MESSAGES_KEY, settings.PopupCriticalAlertMessages.ToString());
                insightObjectsSettings.SetValue(CRITICAL_ALERT_MESSAGES_TIMEOUT_KEY, ((int)settings.CriticalAlertMessagesTimeout.TotalSeconds).ToString());
                insightObjectsSettings.SetValue(AUTOMATIC_LINK_CREATION_KEY, settings.AutomaticLinkCreation.ToString());
                // Enums are saved by name, matching the Enum.Parse calls in GetAll.
                insightObjectsSettings.SetValue(REPORT_PAGE_SIZE_KEY, settings.ReportPageSize.ToString());
                insightObjectsSettings.SetValue(REPORT_PAGE_ORIENTATION_KEY, settings.ReportPageOrientation.ToString());
                SaveSettings(insightObjectsSettings, cache, user);
            }
        }
    }
}
