/*
 * Keeps a cached Insight license and sends license email notifications at most once per calendar
 * day. The cached license is reloaded from the license manager at construction and after each
 * save, delete or trial install, and it is read and written under one lock.
 * CheckAndSendNotification asks NeedSend to claim the current day, which it records in memory and
 * persists through PropertyManager, and only then runs the expiry and user-limit checks.
 * SetLicenseData loads the named-user count and the last notification time from the cache's
 * connection. Until it runs, CheckLicence passes a count of zero and the first NeedSend call
 * returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.LicenseManagement;
using IxbeDor.Insight.DbCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.InsightDataBaseManager.Code;
using IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings;
using System.Configuration;
using WcfDataService.ActivationService;
using log4net;

namespace WcfDataService.Code.InsightService
{
    /// <summary>
    /// Insight services License provider
    /// </summary>
    internal class LicenseProvider
    {
        // Keys
        // PropertyManager
        private const string LastLicenseNotificationTimeKey = "LastLicenseNotificationTime";

        /// <summary>
        ///  Logger
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LicenseProvider));

        // Insight License Manager object. 
        private readonly InsightLicenseManager _licenseManager = new InsightLicenseManager();

        /// <summary>
        /// License lock.
        /// </summary>
        private readonly object _licenseLock = new object();

        // Current cached license object
        private InsightLicense _license;
        /// <summary>
        /// Cached license
        /// </summary>
        public InsightLicense License
        {
            get
            {
                // Reads under the same lock that UpdateLicense writes under, so callers get either
                // the old or the new license reference, never one mid-assignment.
                lock (_licenseLock)
                {
                    return _license;
                }
            }
        }

        /// <summary>
        /// The license expire days
        /// </summary>
        private static readonly int LicenseExpirationDays;

        static LicenseProvider()
        {
            string time = ConfigurationManager.AppSettings["icenseExpirationDays"];

            // If the setting is absent or not an integer, TryParse leaves zero in the field, and
            // the next line replaces it with the default.
            if (string.IsNullOrEmpty(time) || !Int32.TryParse(time, out LicenseExpirationDays))
            {
                LicenseExpirationDays = 5;
            }

        }

        /// <summary>
        /// License Notification lock.
        /// </summary>
        private readonly object _licenseNotificationLock = new object();

        /// <summary>
        /// Last license notification time.
        /// </summary>
        private DateTime _lastLicenseNotification = DateTime.MinValue;
        /// <summary>
        /// Named users count:
        /// </summary>
        private int _namedUsersCount;

        internal LicenseProvider()
        {
            // Loads the license immediately so that License reflects the installed license files
            // from the moment the provider exists.
            UpdateLicense();
        }

        internal void CheckAndSendNotification(InsightServiceCache cache)
        {
            // Only the date part is used, so every call on the same day compares equal in
            // NeedSend.
            DateTime now = DateTime.Now.Date;

            if (NeedSend(cache, now))
            {
                SendNotifications(cache, License, now);
            }
        }

        private static void SendNotifications(InsightServiceCache cache, InsightLicense license, DateTime dateTime)
        {
            // Unverified licenses and licenses with no end time produce no mail at all, and
            // neither does a missing notification address.
            if (license.Verified &&
                license.EndTime != DateTime.MinValue)
            {
                EMailNotificationsSettings emailSettings = EMailNotificationsSettingsHelper.GetSettings(cache);

                if (string.IsNullOrEmpty(emailSettings.LicenseNotificationEmail))
                {
                    return;
                }

                LicenseEMailNotificationManager notificationManager = new LicenseEMailNotificationManager(emailSettings);

                if (license.Expired)
                {
                    // The expired mail goes out only on the day after the end date. For an end
                    // date of day D it is sent on D+1, and later days send nothing.
                    if (license.EndTime.Date.AddDays(1) == dateTime)
                    {
                        _logger.Info("Send license expired.");
                        notificationManager.SendLicenseExpired();
                    }
                }
                else
                {
                    // Named users are counted with entries equal to this fixed identifier
                    // excluded, and the result is compared against the license limit.
                    var namedUsers = LogSettingsHelper.GetNamedUsers(cache).Count(user => user != "{0707A12A-F458-4d9a-B006-2DF98FC0B246}");

                    // A limit of zero or less disables this check.
                    if (license.MaximumNamedUsers > 0 && namedUsers > license.MaximumNamedUsers)
                    {
                        _logger.Info("Send maximum named users exceeds.");
                        notificationManager.SendMaximumNamedUsersExceeds(license.MaximumNamedUsers, namedUsers);
                    }

                    DateTime maxTime;

                    // The helper also returns, through maxTime, the time tied to the reported
                    // concurrent count, and that time is passed into the mail.
                    int concurrentUserCount = LogSettingsHelper.GetConcurrentUserCount(cache, out maxTime);

                    if (license.MaximumConcurrentUsers > 0 && concurrentUserCount > license.MaximumConcurrentUsers)
                    {
                        _logger.Info("Send maximum concurren users exceeds.");
                        notificationManager.SendMaximumConcurrentUsersExceeds(license.MaximumConcurrentUsers, concurrentUserCount, maxTime);
                    }

                    // Whole days between the end date and today. With the default of 5 days, an
                    // end date 8 days ahead sends nothing, while one 3 days ahead sends a mail
                    // saying 3 days. Because NeedSend allows one run per day, the reminder repeats
                    // daily until expiry.
                    TimeSpan timeSpan = license.EndTime.Date.Subtract(dateTime);

                    if (timeSpan.Days <= LicenseExpirationDays)
                    {
                        _logger.InfoFormat("Send license expired in {0} days.", timeSpan.Days);
                        notificationManager.SendLicenseExpiredInDays(timeSpan.Days);
                    }
                }
            }
        }

        private bool NeedSend(InsightServiceCache cache, DateTime dateTime)
        {
            lock (_licenseNotificationLock)
            {
                // Returns true once per calendar day. If the stored time falls on day D, calls on
                // D return false, and the first call on D+1 records D+1 and returns true.
                if (dateTime > _lastLicenseNotification.Date)
                {
                    _lastLicenseNotification = dateTime;
                    // Persisting the day lets SetLicenseData restore it after a restart, so the
                    // same day's mails are not sent twice.
                    PropertyManager.SetDateTimeProperty(LastLicenseNotificationTimeKey, _lastLicenseNotification, cache.ConnectionInformation);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates the license.
        /// </summary>
        private void UpdateLicense()
        {
            lock (_licenseLock)
            {
                _license = _licenseManager.GetInsightLicense();
            }
        }

        /// <summary>
        /// Sets the license data.
        /// </summary>
        internal void SetLicenseData(InsightServiceCache cache)
        {
            _namedUsersCount = LogSettingsHelper.GetNamedUsersCount(cache);
            // Restores the last notification day saved by NeedSend so that the once-per-day rule
            // survives a service restart.
            _lastLicenseNotification = PropertyManager.GetDateTimeProperty(LastLicenseNotificationTimeKey,
                                                                            cache.ConnectionInformation);
        }

        /// <summary>
        /// Gets the licenses.
        /// </summary>
        /// <returns></returns>
        internal List<InsightLicense> GetLicenses()
        {
            // Goes straight to the license manager and returns its list, not the single cached
            // license.
            return _licenseManager.GetInsightLicenses();
        }

        /// <summary>
        /// Saves the license.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns></returns>
        internal InsightLicense SaveLicense(byte[] license)
        {
            // The bytes are parsed before anything is written, so an exception here leaves no file
            // behind and the cache unchanged.
            InsightLicense insightLicense = _licenseManager.LoadLicense(license);

            string newFileName = _licenseManager.GetAvailableLicenseFileName();

            // The returned object reports only the new file name. The cached License is refreshed
            // separately by UpdateLicense below.
            insightLicense.FileNames = new List<string> { newFileName };

            FileDataProvider.SaveFile(newFileName, license);

            // The cache is reloaded from the manager, so License now reflects whatever the manager
            // builds from all installed files.
            UpdateLicense();

            return insightLicense;
        }

        /// <summary>
        /// Deletes the license.
        /// </summary>
        /// <param name="license">File name of the license.</param>
        internal void DeleteLicense(string license)
        {
            // A path that does not exist is ignored rather than treated as an error.
            if (File.Exists(license))
            {
                File.Delete(license);
            }

            // The cache is refreshed even when nothing was deleted.
            UpdateLicense();
        }

        /// <summary>
        /// Downloads the trial license.
        /// </summary>
        /// <returns></returns>
        internal InsightLicense DownloadTrialLicense()
        {
            try
            {
                // The machine hash and its signature identify this machine to the activation
                // service, whose address comes from the LicenseServiceUrl setting.
                byte[] hash = MachineInfo.GetMachineHash();

                ActivationServiceSoapClient client = new ActivationServiceSoapClient("ActivationServiceSoap", ConfigurationManager.AppSettings["LicenseServiceUrl"]);

                byte[] encryptedLicense = client.GetTrialLicense(hash, InnerSignatures.Sign(hash));

                // A null reply means the service issued no trial, and it is reported as an Expired
                // InsightException.
                if (encryptedLicense != null)
                {
                    InsightLicense license = _licenseManager.InstallLicense(encryptedLicense);
                    UpdateLicense();
                    return license;
                }
                throw new InsightException("Failed to get trial license. License is empty. Trial period is expired.",
                                            InsightExceptionType.Expired);
            }
            catch (Exception ex)
            {
                _logger.Error("Couldn't get trial license.", ex);
                // Every failure, including the Expired exception above, is logged and then
                // rethrown with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Gets a permission by aplication type.
        /// </summary>
        /// <param name="applicationType">Type of the application.</param>
        /// <returns></returns>
        private ActionCategory GetPermissionByAplicationType(EApplicationType applicationType)
        {
            switch (applicationType)
            {
                case EApplicationType.InsightStudio:
                    return ActionCategory.Studio;
                case EApplicationType.InsightWebDashboard:
                    // A null result means no action category is checked, so the web dashboard and
                    // any unlisted application type pass CheckPermissions without a permission
                    // check.
                    return null;
                case EApplicationType.InsightThemeEditor:
                    return ActionCategory.ThemeEditor;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Checks the permissions.
        /// </summary>
        /// <param name="applicationType">Type of the application.</param>
        internal void CheckPermissions(EApplicationType applicationType)
        {
            ActionCategory action = GetPermissionByAplicationType(applicationType);

            // The license's own check decides what a missing permission does.
            if (action != null)
                License.CheckActionPermissionStatus(action);
        }

        internal void CheckLicence(bool checkNamedUserCount = false)
        {
            // The named-user count is the value cached by SetLicenseData, or zero if it has not
            // run. The flag tells the license whether to check that count.
            License.CheckLicense(_namedUsersCount, checkNamedUserCount);
        }
    }
}
