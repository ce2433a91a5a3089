/*
 * Keeps the licence for each tenant, plus a main licence, and enforces it. It limits named and
 * concurrent users, checks permissions for each application type, and sends licence e-mail notices
 * at most once a day. Licences are loaded through InsightLicenseManager into LicenseContainer
 * entries keyed by tenant id. GetContainer resolves that key and throws if no entry exists, so a
 * tenant must be registered through UpdateLicense or SetLicenseData before any check, notification
 * or query can run for it. Installing or deleting a licence file goes through UpdateLicense again,
 * so the cached licence follows what is on disk.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.LicenseManagement;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using log4net;
using WcfDataService.ActivationService;

namespace IxbeDor.Insight.DataService.Code.InsightService
{
    /// <summary>
    /// Reads and writes of the licence use _licenseLock, and the notification date uses
    /// _licenseNotificationLock. The named-user list is changed without either lock.
    /// </summary>
    class LicenseProvider
    {

        /// <summary>
        /// Holds the cached state for one tenant: its licence, the ids of its non-rejected named
        /// users, and the date of the last notification that was sent.
        /// </summary>
        protected class LicenseContainer
		{
            public LicenseContainer() { }

            private InsightLicense _license;

            public InsightLicense License
            {
                get { return _license; }
                set { _license = value; }
            }

            private List<string> _namedUserIds;

            public List<string> NamedUserIds
            {
                get { return _namedUserIds; }
                set { _namedUserIds = value; }
            }

            /// <summary>
            /// DateTime.MinValue here means no notification has been recorded, so the first
            /// NeedSend check for the tenant passes.
            /// </summary>
            private DateTime _lastLicenseNotification = DateTime.MinValue;

            public DateTime LastLicenseNotification
            {
                get { return _lastLicenseNotification; }
                set { _lastLicenseNotification = value; }
            }

			private string _tenantId;

			public string TenantId
			{
				get { return _tenantId; }
				set { _tenantId = value; }
			}
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(LicenseProvider));

        readonly InsightLicenseManager _licenseManager = new InsightLicenseManager();

        readonly object _licenseLock = new object();
        readonly object _licenseNotificationLock = new object();

        /// <summary>
        /// Keys are compared without case, so tenant ids that differ only in case share one
        /// container.
        /// </summary>
        protected Dictionary<string, LicenseContainer> _licenses = new Dictionary<string, LicenseContainer>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// This is the licence loaded with no tenant. UpdateLicense(null) refreshes only this field
        /// and leaves every tenant container as it is.
        /// </summary>
        protected InsightLicense _mainLicense;

        public virtual InsightLicense GetLicense(string tenantId)
        {
            lock (_licenseLock)
            {
                return GetContainer(tenantId).License;
            }
        }

        public InsightLicense MainLicense => _mainLicense;

        /// <summary>
        /// Loads the main licence straight away. The tenant dictionary starts empty until tenants
        /// are added.
        /// </summary>
        internal LicenseProvider(bool multiTenantMode, InsightServiceProvider insightServiceProvider)
        {
            _multiTenantMode = multiTenantMode;
            _insightServiceProvider = insightServiceProvider;
            _mainLicense = _licenseManager.GetInsightLicense(null);
        }

        /// <summary>
        /// Starts the provider with one container already present. _multiTenantMode keeps its
        /// default of false, so GetContainer always uses the single shared key.
        /// </summary>
        protected LicenseProvider(string key, LicenseContainer contaner)
        {
            _licenses.Add(key, contaner);
        }

        private const string LastLicenseNotificationTimeKey = @"LastLicenseNotificationTime";
        /// <summary>
        /// Read once, when the type is initialised, from the settings service. The default is 5
        /// days and the value is not read again later.
        /// </summary>
        private static readonly int LicenseExpirationDays = SettingsManager.GetIntSettings(GlobalServiceProvider.GetService<ISettingsManager>(), nameof(LicenseExpirationDays), 5);

        internal void CheckAndSendNotification(string tenantId, IDocumentStorage cache)
        {
            // Only the calendar date is used, so every call made on the same day compares equal in
            // NeedSend.
            var dateTime = DateTime.Now.Date;

            if (NeedSend(tenantId, cache, dateTime))
            {
                SendNotifications(cache, GetContainer(tenantId).License, dateTime);
            }
        }

        /// <summary>
        /// Sends nothing unless the licence is verified, has a real end time, and a notification
        /// address is set. An expired licence only triggers the "expired" mail. A licence that is
        /// still valid can trigger up to three mails in one run.
        /// </summary>
        void SendNotifications(IDocumentStorage cache, InsightLicense license, DateTime dateTime)
        {
            if (license.Verified && license.EndTime != DateTime.MinValue)
            {
                var eMailSettings = cache.LoadOrCreateDocument<EMailNotificationsSettings>();

                if (!String.IsNullOrEmpty(eMailSettings.LicenseNotificationEmail))
                {
                    var emailNotifier = new LicenseEMailNotificationManager(eMailSettings);

                    if (license.Expired)
                    {
                        // The expired mail goes out only on the day after the end date. For
                        // example, if the licence ends on the 10th, the mail is sent on the 11th.
                        // Since NeedSend lets one run through per day, this mail is sent at most
                        // once.
                        if (license.EndTime.Date.AddDays(1) == dateTime)
                        {
                            _logger.Info("Send license expired.");
                            emailNotifier.SendLicenseExpired();
                        }
                    }
                    else
                    {
                        // Counts the named users from storage, not from the NamedUserIds list kept
                        // in memory. A limit of zero or less is not enforced.
                        var users = LogSettingsHelper.GetNamedUsers(cache.ConnectionInformation).Where(user => !user.IsRejected).Count();

                        if (license.MaximumNamedUsers > 0 && users > license.MaximumNamedUsers)
                        {
                            _logger.Info("Send maximum named users exceeds.");
                            emailNotifier.SendMaximumNamedUsersExceeds(license.MaximumNamedUsers, users);
                        }

                        DateTime time;

                        // Returns the recorded peak concurrent-user count and sets time to the
                        // moment that peak was seen. Both values are put into the mail.
                        var maxConcurrentUsers = LogSettingsHelper.GetConcurrentUserCount(cache, out time);

                        if (license.MaximumConcurrentUsers > 0 && maxConcurrentUsers > license.MaximumConcurrentUsers)
                        {
                            _logger.Info("Send maximum concurren users exceeds.");
                            emailNotifier.SendMaximumConcurrentUsersExceeds(license.MaximumConcurrentUsers, maxConcurrentUsers, time);
                        }

                        var days = license.EndTime.Date.Subtract(dateTime);

                        // Example: the licence ends on the 15th, today is the 12th, and the limit
                        // is the default 5. That gives 3 days, which is 5 or fewer, so the warning
                        // is sent. The same warning is then repeated each day until the end date.
                        if (days.Days <= LicenseExpirationDays)
                        {
                            _logger.InfoFormat("Send license expired in {0} days.", days.Days);
                            emailNotifier.SendLicenseExpiredInDays(days.Days);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at most once per calendar day for each tenant. It does this by moving the
        /// stored date forward before returning, both in memory and in the tenant's property
        /// storage, so the date survives a reload.
        /// </summary>
        bool NeedSend(string tenantId, IDocumentStorage cache, DateTime dateTime)
        {
            lock (_licenseNotificationLock)
            {
                // A tenant that has no container never gets notifications, and the check returns
                // false instead of throwing.
                if (_licenses.ContainsKey(tenantId) && dateTime > GetContainer(tenantId).LastLicenseNotification.Date)
                {
                    GetContainer(tenantId).LastLicenseNotification = dateTime;

                    PropertyManager.SetDateTimeProperty(LastLicenseNotificationTimeKey, GetContainer(tenantId).LastLicenseNotification, cache.ConnectionInformation);

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Shared by SaveLicense and DeleteLicense so that the cached licence is reloaded after the
        /// file changes.
        /// </summary>
        internal virtual void UpdateLicense(Tenant tenant)
        {
            lock (_licenseLock)
            {
                if (tenant == null)
                {
                    _mainLicense = _licenseManager.GetInsightLicense(null);

                    return;
                }

                // The first time a tenant is seen, its named users and last notification date are
                // loaded from its admin connection.
                if (!_licenses.ContainsKey(tenant.TenantId))
                {
                    _licenses[tenant.TenantId] =
                        new LicenseContainer
                        {
                            NamedUserIds = LogSettingsHelper.GetNamedUsers(tenant.AdminConnection).Where(user => !user.IsRejected).Select(user => user.Id).ToList(),
                            LastLicenseNotification = PropertyManager.GetDateTimeProperty(LastLicenseNotificationTimeKey, tenant.AdminConnection),
                            License = _licenseManager.GetInsightLicense(tenant)
                        };

                    return;
                }

                // For a tenant that is already known, only the licence is replaced. The named-user
                // list and the notification date stay the same.
                GetContainer(tenant.TenantId).License = _licenseManager.GetInsightLicense(tenant);
            }
        }

        /// <summary>
        /// Always replaces the tenant's container, reloading the named users and notification date
        /// from the connection it is given. This is done without taking _licenseLock.
        /// </summary>
        internal void SetLicenseData(Tenant tenant, ConnectionInformation connectionInformation)
        {
            _licenses[tenant.TenantId] =
                    new LicenseContainer
                    {
                        NamedUserIds = LogSettingsHelper.GetNamedUsers(connectionInformation).Where(user => !user.IsRejected).Select(user => user.Id).ToList(),
                        LastLicenseNotification = PropertyManager.GetDateTimeProperty(LastLicenseNotificationTimeKey, connectionInformation),
                        License = _licenseManager.GetInsightLicense(tenant)
                    };
        }

        /// <summary>
        /// Drops the given ids from the tenant's named-user list, ignoring case. Each id that is
        /// removed frees a slot for CheckNamedUser.
        /// </summary>
        internal void RemoveNamedUsers(string tenantId, List<string> Ids)
        {
            GetContainer(tenantId).NamedUserIds = GetContainer(tenantId).NamedUserIds.Where(id => !Ids.Contains(id, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        internal List<InsightLicense> GetLicenses(Tenant tenant)
        {
            return _licenseManager.GetInsightLicenses(tenant);
        }

        /// <summary>
        /// A null tenant installs the main licence, which is the path DownloadTrialLicense uses.
        /// </summary>
        internal InsightLicense SaveLicense([AllowNull]  Tenant tenant, byte[] license)
        {
            var insightLicense = _licenseManager.InstallLicense(tenant, license);

            UpdateLicense(tenant);

            return insightLicense;
        }

        /// <summary>
        /// The licence argument is the stored file name to delete. For a null tenant, the directory
        /// argument is also null.
        /// </summary>
        internal void DeleteLicense([AllowNull]  Tenant tenant, string license)
        {
            var licenseDirectoryStorageManager = new FileStorageManager(null, EStorageContainerType.License);

            licenseDirectoryStorageManager.Delete(license, tenant?.GetLicenseDirectory());

            UpdateLicense(tenant);
        }

        /// <summary>
        /// Asks the activation service (appSettings LicenseServiceUrl) for a trial licence for this
        /// machine and installs it as the main licence; an empty reply means the trial is over.
        /// </summary>
        internal InsightLicense DownloadTrialLicense()
        {
            try
            {
                var machineHash = MachineInfo.GetMachineHash();
                var activationService = new ActivationServiceSoapClient("ActivationServiceSoap", System.Configuration.ConfigurationManager.AppSettings["LicenseServiceUrl"]);
                // The machine hash is sent together with its signature from InnerSignatures.
                var license = activationService.GetTrialLicense(machineHash, InnerSignatures.Sign(machineHash));
                if (license == null)
                    throw new InsightException("Failed to get trial license. License is empty. Trial period is expired.", InsightExceptionType.LicenseProvider_Failed_To_Get_Trial_License);

                // Installing the licence also refreshes _mainLicense, through UpdateLicense(null).
                return SaveLicense(null, license);
            }
            catch (Exception ex)
            {
                _logger.Error("Couldn't get trial license.", ex);
                throw;
            }
        }

        /// <summary>
        /// Only Manager and ThemeEditor map to a permission category. Rsd and every other type
        /// return null, and CheckPermissions then checks nothing.
        /// </summary>
        private ActionCategory GetPermissionByAplicationType(EApplicationType applicationType)
        {
            switch (applicationType)
            {
                case EApplicationType.Manager:
                    return ActionCategory.Studio;

                case EApplicationType.Rsd:
                    return null;

                case EApplicationType.ThemeEditor:
                    return ActionCategory.ThemeEditor;

                default:
                    return null;
            }
        }

        internal void CheckPermissions(string tenantId, EApplicationType applicationType)
        {
            var permission = GetPermissionByAplicationType(applicationType);

            if (permission != null)
            {
                GetContainer(tenantId).License.CheckActionPermissionStatus(permission);
            }
        }

        /// <summary>
        /// Delegates to the licence's own CheckLicense. GetContainer throws first if the tenant is
        /// unknown.
        /// </summary>
        internal virtual void CheckLicence(string tenantId)
        {
            GetContainer(tenantId).License.CheckLicense();
        }

        /// <summary>
        /// Admin ids are always let through. A user who is already named is let through without
        /// changing the count. A new user is added to the list only when the licence enforces user
        /// counts and the limit would not be exceeded.
        /// </summary>
        internal void CheckNamedUser(string tenantId, string userId)
		{
			if (!IsAdmin(userId))
			{
                var container = GetContainer(tenantId);

                if (container.License.HasActionPermission(ActionCategory.UserCountEnforcement) && !container.NamedUserIds.Contains(userId, StringComparer.OrdinalIgnoreCase))
				{
					// Example: the limit is 10 and 10 ids are stored. A new user gives 10 + 1 >
					// 10, so the fault is raised. With 9 ids stored, the user is added instead.
					if (container.License.MaximumNamedUsers > 0 && container.NamedUserIds.Count + 1 > container.License.MaximumNamedUsers)
					{
						_logger.Error($"The maximum amount of named users reached.");

						var exception = new MaximumNamedUsersException();

						throw new FaultException<MaximumNamedUsersException>(exception, exception.Message);
					}

					container.NamedUserIds.Add(userId);
				}
			}
		}

        /// <summary>
        /// Counts every Session object in the process-wide HttpRuntime cache that has the given
        /// application type. Sessions belonging to admin users are left out.
        /// </summary>
        internal int GetConcurrentUserCount(EApplicationType applicationType)
        {
            return HttpRuntime.Cache.Cast<System.Collections.DictionaryEntry>()
                .Count(cacheValue =>
                        cacheValue.Value is Session session
                        && session.ApplicationType == applicationType
                        && !IsAdmin(session?.User));
        }

        private readonly InsightServiceProvider _insightServiceProvider;

        /// <summary>
        /// Allows the user when any one of these holds: the licence does not enforce user counts,
        /// the limit is zero or less, or one more session would still fit. Example: with a limit of
        /// 5 and a count of 4, the total of 5 is allowed, while a count of 5 fails the test.
        /// </summary>
        internal void CheckConcurrentUser(string tenantId, string userId, EApplicationType applicationType)
        {
            if (!IsAdmin(userId))
            {
                var container = GetContainer(tenantId);

                var count = GetConcurrentUserCount(applicationType);

                if (!container.License.HasActionPermission(ActionCategory.UserCountEnforcement)
                    || container.License.MaximumConcurrentUsers <= 0
                    || count + 1 <= container.License.MaximumConcurrentUsers)
                {
                    return;
                }

                // When the first test fails, the service provider's RestoreAllSessions is called
                // for the tenant. The count is then taken again, and the fault is raised only if
                // the same test fails a second time.
                _insightServiceProvider.RestoreAllSessions(tenantId);

                count = GetConcurrentUserCount(applicationType);

                if (!container.License.HasActionPermission(ActionCategory.UserCountEnforcement)
                    || container.License.MaximumConcurrentUsers <= 0
                    || count + 1 <= container.License.MaximumConcurrentUsers)
                {
                    return;
                }

                _logger.Error($"The maximum amount of concurrent users reached.");

                var exception = new LicenseException("Your License has been violated.", false);

                throw new FaultException<LicenseException>(exception, exception.Message);
            }
        }

        /// <summary>
        /// Like the other tenant queries, this throws an InsightException if the tenant has no
        /// container.
        /// </summary>
        public bool IsLicenseVerified(string tenantId)
        {
            return GetContainer(tenantId).License.Verified;
        }

        public bool IsLicenseExpired(string tenantId)
        {
            return GetContainer(tenantId).License.Expired;
        }

        /// <summary>
        /// Outside multi-tenant mode, every tenant id is replaced by one shared key, so all callers
        /// get the same container.
        /// </summary>
        private LicenseContainer GetContainer(string tenantId)
        {
            if (!_multiTenantMode)
            {
                tenantId = "";
            }

            LicenseContainer container;

            if (_licenses.TryGetValue(tenantId, out container))
            {
                return container;
            }

            throw new InsightException($"License for tenant {tenantId} does not found",  InsightExceptionType.LicenseException);
        }

        private readonly bool _multiTenantMode;

        private bool IsAdmin(User user)
        {
            return IsAdmin(user?.ID);
        }

        /// <summary>
        /// Compares the id with two fixed identifiers using an exact, case-sensitive match. A null
        /// id is not an admin.
        /// </summary>
        private bool IsAdmin(string userId)
        {
            return (userId == "{0707A12A-F458-4d9a-B006-2DF98FC0B246}" || userId == "{0707A12A-F458-4d9a-B006-2DF90707A12A}");
        }
    }
}
