/*
 * Stores mail notification settings as individual keys of the shared settings object rather than
 * as a document. The static GetEMailNotificationsSettings reads them under the read lock and
 * substitutes defaults; GetAll wraps its result in a one-element list. Save writes every key under
 * the write lock and persists them with SaveSettings. The password passes through CryptoManager on
 * both paths, so the settings hold only its encrypted form.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    public class EMailNotificationsSettingsHelper : LockInsightObjectHelper<EMailNotificationsSettings>
    {
        private const string MAIL_SERVER_ADDRESS_KEY = "MailServerAddress";
        private const string MAIL_SERVER_PORT_KEY = "MailServerPort";
        private const string USE_AUTENTIFICATION_KEY = "UseMailAutentification";
        private const string ENABLE_SSL_KEY = "EnableSsl";
        private const string USER_KEY = "MailUser";
        public const string PASSWORD_KEY = "MailPassword";
        private const string ADMIN_EMAIL_KEY = "AdminEmail";
        private const string LICENSE_NOTIFICATION_EMAIL_KEY = "LicenseNotificationEmail";
        private const string SENT_EMAIL_ON_ALERT_MESSAGE_KEY = "SentEMailOnAlertMessage";
        private const string VIEWER_URL_KEY = "ViewerURL";

        public override List<EMailNotificationsSettings> GetAll(User user, InsightServiceCache cache)
        {
            return new List<EMailNotificationsSettings>() { GetEMailNotificationsSettings(cache) };
        }

        /// <summary>
        /// Public and static so it can be called without a helper instance; it takes its own read
        /// lock.
        /// </summary>
        public static EMailNotificationsSettings GetEMailNotificationsSettings(InsightServiceCache cache)
        {
            using (cache.CacheLock.LockRead())
            {
                var commonSettings = GetSettings(cache);
                // Absent strings become empty rather than null, the port defaults to 25, and the
                // three flags default to false. An absent password is decrypted from the empty
                // string.
                return new EMailNotificationsSettings()
                {
                    MailServerAddress = commonSettings.GetValue(MAIL_SERVER_ADDRESS_KEY, null) ?? string.Empty,
                    MailServerPort = commonSettings.GetIntValue(MAIL_SERVER_PORT_KEY, 25),
                    EnableSsl = commonSettings.GetBoolValue(ENABLE_SSL_KEY, false),
                    UseAutentification = commonSettings.GetBoolValue(USE_AUTENTIFICATION_KEY, false),
                    User = commonSettings.GetValue(USER_KEY, null) ?? string.Empty,
                    Password = CryptoManager.Decrypt(commonSettings.GetValue(PASSWORD_KEY, null) ?? string.Empty),
                    AdminEmail = commonSettings.GetValue(ADMIN_EMAIL_KEY, null) ?? string.Empty,
                    LicenseNotificationEmail = commonSettings.GetValue(LICENSE_NOTIFICATION_EMAIL_KEY, null) ?? string.Empty,
                    SentEMailOnAlertMessage = commonSettings.GetBoolValue(SENT_EMAIL_ON_ALERT_MESSAGE_KEY, false),
                    ViewerUrl = commonSettings.GetValue(VIEWER_URL_KEY, null) ?? string.Empty
                };
            }
        }

        /// <summary>
        /// The id is ignored. There is only one settings object, so this returns the first element
        /// from InsightObjectFactory.GetAll for this type, or null if that list is empty.
        /// </summary>
        public override EMailNotificationsSettings GetById(User user, InsightServiceCache cache, System.Guid id)
        {
            return InsightObjectFactory.GetAll<EMailNotificationsSettings>(user, cache).FirstOrDefault();
        }

        public override void Save(User user, InsightServiceCache cache, EMailNotificationsSettings settings)
        {
            using (cache.CacheLock.LockWrite())
            {
                var commonSettings = GetSettings(cache);
                // Null strings are written as empty, so a null field reads back as an empty
                // string, not null.
                commonSettings.SetValue(MAIL_SERVER_ADDRESS_KEY, settings.MailServerAddress ?? string.Empty);
                commonSettings.SetValue(MAIL_SERVER_PORT_KEY, settings.MailServerPort.ToString());
                commonSettings.SetValue(ENABLE_SSL_KEY, settings.EnableSsl.ToString());
                commonSettings.SetValue(USE_AUTENTIFICATION_KEY, settings.UseAutentification.ToString());
                commonSettings.SetValue(USER_KEY, settings.User ?? string.Empty);
                // Encrypted here and decrypted in GetEMailNotificationsSettings; the two must stay
                // paired or the stored password becomes unreadable.
                commonSettings.SetValue(PASSWORD_KEY, CryptoManager.Crypt(settings.Password ?? string.Empty));
                commonSettings.SetValue(ADMIN_EMAIL_KEY, settings.AdminEmail ?? string.Empty);
                commonSettings.SetValue(LICENSE_NOTIFICATION_EMAIL_KEY, settings.LicenseNotificationEmail ?? string.Empty);
                commonSettings.SetValue(SENT_EMAIL_ON_ALERT_MESSAGE_KEY, settings.SentEMailOnAlertMessage.ToString());
                commonSettings.SetValue(VIEWER_URL_KEY, settings.ViewerUrl ?? string.Empty);
                SaveSettings(commonSettings, cache, user);
            }
        }
    }
}
