/*
 * Holds the current license and enforces it for the service: permission checks per application
 * type, named-user and concurrent-user limits, and daily e-mail warnings. The license is cached in
 * a field, guarded by a lock, and reloaded through UpdateLicense whenever a license is installed,
 * deleted or downloaded. SetLicenseData must run before the named-user methods, since it fills the
 * list of named user IDs and restores the last notification time. CheckAndSendNotification lets
 * NeedSend admit at most one call per calendar day before SendNotifications looks at expiry and
 * user counts.
 */
namespace WcfDataService.Code.InsightService
{
	using System;
	using System.Collections;
    using System.Collections.Generic;
	using System.Configuration;
	using System.Linq;
	using System.ServiceModel;
	using System.Web;

	using IxbeDor.Insight.DataDefs;
	using IxbeDor.Insight.DataDefs.AuthenticationCore;
	using IxbeDor.Insight.DataDefs.FileStorage;
	using IxbeDor.Insight.DataDefs.LicenseManagement;
	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.Common.Exceptions;
	using IxbeDor.Insight.DataBaseManager;
	using IxbeDor.Insight.InsightDataBaseManager;
	using IxbeDor.Insight.InsightDataBaseManager.Authentication;
	using IxbeDor.Insight.InsightDataBaseManager.Code.CommonInsightSettings;

	using log4net;

	using WcfDataService.ActivationService;

	#region Class LicenseProvider

	internal class LicenseProvider
	{
		#region Fields

		private static readonly ILog _logger = LogManager.GetLogger(typeof(LicenseProvider));

		private const string LastLicenseNotificationTimeKey = "LastLicenseNotificationTime";

		/// <summary>
		/// Days before the license end date at which expiry warnings start; set once by the static
		/// constructor.
		/// </summary>
		private static readonly int LicenseExpirationDays;

		private readonly InsightLicenseManager _licenseManager = new InsightLicenseManager();
		
		private readonly object _licenseLock = new object();

		/// <summary>
		/// Replaced only inside UpdateLicense under _licenseLock, so readers see either the old or
		/// the new license.
		/// </summary>
		protected InsightLicense _license;

		/// <summary>
		/// Stored as a date: NeedSend compares only its Date part against the current day.
		/// </summary>
		private DateTime _lastLicenseNotification = DateTime.MinValue;
		private readonly object _licenseNotificationLock = new object();

		/// <summary>
		/// Non-rejected named user IDs, compared case-insensitively; null until SetLicenseData
		/// runs.
		/// </summary>
		private List<string> _namedUserIds;

		#endregion Fields

		#region Properties

		public InsightLicense License
		{
			get
			{
				 lock (this._licenseLock)
				 {
					 return this._license;
				 }
			}
		}

		#endregion Properties

		#region Constructor

		static LicenseProvider()
		{
			string licenseExpr = ConfigurationManager.AppSettings["icenseExpirationDays"];
			// A missing or non-numeric setting falls back to 5 days.
			if (string.IsNullOrEmpty(licenseExpr) || !int.TryParse(licenseExpr, out LicenseProvider.LicenseExpirationDays))
			{
				LicenseProvider.LicenseExpirationDays = 5;
			}
		}

		internal LicenseProvider()
		{
			// Loads the license at construction, so License is filled from the start.
			this.UpdateLicense();
		}

		#endregion Constructor

		internal void CheckAndSendNotification(InsightServiceCache cache)
		{
			// Only the date is kept, so all calls on the same day compare equal in NeedSend.
			DateTime now = DateTime.Now.Date;

			if (this.NeedSend(cache, now))
			{
				LicenseProvider.SendNotifications(cache, this.License, now);
			}
		}

		private static void SendNotifications(InsightServiceCache cache, InsightLicense license, DateTime dateTime)
		{
			// Unverified licenses and those with no end time send nothing.
			if (license.Verified && license.EndTime != DateTime.MinValue)
			{
				EMailNotificationsSettings notifications = EMailNotificationsSettingsHelper.GetEMailNotificationsSettings(cache);

				if (!string.IsNullOrEmpty(notifications.LicenseNotificationEmail))
				{
					LicenseEMailNotificationManager manager = new LicenseEMailNotificationManager(notifications);
					
					if (license.Expired)
					{
						// An expired license is reported only on the day after its end date, not
						// on later days.
						if (license.EndTime.Date.AddDays(1) == dateTime)
						{
							LicenseProvider._logger.Info("Send license expired.");
							manager.SendLicenseExpired();
						}
					}
					else
					{
						// Rejected users do not count against the named-user limit; a maximum of 0
						// disables the check.
						int namedUsersCount = LogSettingsHelper.GetNamedUsers(cache.ConnectionInformation).Count(user => !user.IsRejected);
						if (license.MaximumNamedUsers > 0 && namedUsersCount > license.MaximumNamedUsers)
						{
							LicenseProvider._logger.Info("Send maximum named users exceeds.");
							manager.SendMaximumNamedUsersExceeds(license.MaximumNamedUsers, namedUsersCount);
						}
						DateTime concurrentUserCountTime;
						int concurrentUserCount = LogSettingsHelper.GetConcurrentUserCount(cache, out concurrentUserCountTime);
						if (license.MaximumConcurrentUsers > 0 && concurrentUserCount > license.MaximumConcurrentUsers)
						{
							LicenseProvider._logger.Info("Send maximum concurren users exceeds.");
							manager.SendMaximumConcurrentUsersExceeds(license.MaximumConcurrentUsers, concurrentUserCount, concurrentUserCountTime);
						}
						// Days left until the end date; for example, an end date 3 days away with
						// a threshold of 5 sends a warning with 3, while 10 days away sends
						// nothing. On the end day itself the value is 0.
						TimeSpan diff = license.EndTime.Date.Subtract(dateTime);
						if (diff.Days <= LicenseProvider.LicenseExpirationDays)
						{
							LicenseProvider._logger.InfoFormat("Send license expired in {0} days.", diff.Days);
							manager.SendLicenseExpiredInDays(diff.Days);
						}
					}
				}
			}			
		}

		private bool NeedSend(InsightServiceCache cache, DateTime dateTime)
		{
			lock (this._licenseNotificationLock)
			{
				// If the last notification was on day D, a call on day D returns false and a call
				// on day D+1 returns true.
				if (dateTime > this._lastLicenseNotification.Date)
				{
					this._lastLicenseNotification = dateTime;
					// The new date is saved before the notifications go out, so SetLicenseData
					// restores it and a later call on the same day sends nothing again.
					PropertyManager.SetDateTimeProperty(LastLicenseNotificationTimeKey, this._lastLicenseNotification, cache.ConnectionInformation);
					return true;
				}

				return false;
			}
		}

		#region Interface

		#region License

		internal virtual void UpdateLicense()
		{
			lock (this._licenseLock)
			{
				this._license = this._licenseManager.GetInsightLicense();
			}
		}

		internal void SetLicenseData(InsightServiceCache cache)
		{
			// Rebuilds the list from the stored named users, leaving out rejected ones.
			this._namedUserIds = LogSettingsHelper.GetNamedUsers(cache.ConnectionInformation).Where(user => !user.IsRejected).Select(user => user.Id).ToList();
			this._lastLicenseNotification = PropertyManager.GetDateTimeProperty(LastLicenseNotificationTimeKey, cache.ConnectionInformation);
		}

		internal void RemoveNamedUsers(List<string> Ids)
		{
			// Builds a new list without the given IDs, matched case-insensitively.
			this._namedUserIds = this._namedUserIds.Where(id => !Ids.Contains(id, StringComparer.OrdinalIgnoreCase)).ToList();			
		}

		internal List<InsightLicense> GetLicenses()
		{
			return this._licenseManager.GetInsightLicenses();
		}

		internal InsightLicense SaveLicense(byte[] license)
		{
			// Installs first, then reloads so License reflects whichever license the manager now
			// returns.
			InsightLicense insightLicense = this._licenseManager.InstallLicense(license);
			this.UpdateLicense();
			return insightLicense;
		}

		internal void DeleteLicense(string license)
		{
			// Deletes the named entry from the license storage container, then reloads the current
			// license.
			FileStorageManager fsManager = new FileStorageManager((IFilePathSettings)null, EStorageContainerType.License);
			fsManager.Delete(license);
			this.UpdateLicense();
		}

		internal InsightLicense DownloadTrialLicense()
		{
			try
			{
				var machineHash = MachineInfo.GetMachineHash();
				ActivationServiceSoapClient insightService = new ActivationServiceSoapClient("ActivationServiceSoap", ConfigurationManager.AppSettings["LicenseServiceUrl"]);
				// The machine hash is sent together with its signature to the activation service
				// at the configured URL.
				var license = insightService.GetTrialLicense(machineHash, InnerSignatures.Sign(machineHash));

				if (license != null)
				{
					var insightLicense = _licenseManager.InstallLicense(license);
					UpdateLicense();
					return insightLicense;
				}

				// A null response is treated as an expired trial period.
				throw new InsightException("Failed to get trial license. License is empty. Trial period is expired.", InsightExceptionType.LicenseProvider_Failed_To_Get_Trial_License);
			}
			catch (Exception ex)
			{
				// Every failure, including the exception thrown above, is logged and rethrown
				// unchanged.
				_logger.Error("Couldn't get trial license.", ex);
                throw;
			}
		}

		#endregion License

		#region Studio

		private ActionCategory GetPermissionByAplicationType(EApplicationType applicationType)
		{
			switch (applicationType)
			{
				case EApplicationType.AdminMe:
				return ActionCategory.Studio;

				// Cloud and any type not listed yield null, which makes CheckPermissions skip the
				// check.
				case EApplicationType.Cloud:
				return null;

				case EApplicationType.ThemeEditor:
				return ActionCategory.ThemeEditor;
			}

			return null;
		}

		internal void CheckPermissions(EApplicationType applicationType)
		{
			ActionCategory action = this.GetPermissionByAplicationType(applicationType);
			if (action != null)
			{
				this.License.CheckActionPermissionStatus(action);
			}
		}

		internal virtual void CheckLicence()
		{
			this.License.CheckLicense();
		}

		#endregion Studio

		#region NamedUsers

		internal void CheckNamedUser(string userId)
		{
			// Limits apply only when the license grants user-count enforcement, and never to the
			// system user.
			if (License.HasActionPermission(ActionCategory.UserCountEnforcement) && userId != InsightServiceCache.SystemUserId)
			{
				// A user already in the list passes without a limit check.
				if (!_namedUserIds.Contains(userId, StringComparer.OrdinalIgnoreCase))
				{
                    // A maximum of 0 means no limit. With a maximum of 10 and 10 known users, a
                    // new user makes 11 and is refused.
                    if (License.MaximumNamedUsers > 0 && (_namedUserIds.Count + 1) > License.MaximumNamedUsers)
                    {
                        _logger.Error("The maximum amount of named users reached.");
                        var ex = new MaximumNamedUsersException();
                        throw new FaultException<MaximumNamedUsersException>(ex, ex.Message);
                    }

                    // The new user is remembered, so later calls for the same ID pass at once.
                    _namedUserIds.Add(userId);
				}
			}
		}

        internal int GetConcurrentUserCount(EApplicationType applicationType)
        {
            // Counts the Session objects held in the ASP.NET runtime cache that belong to this
            // application type, leaving out the system user.
            return Enumerable.Cast<DictionaryEntry>(HttpRuntime.Cache)
                             .Count(cacheValue =>
                                    {
                                        Session session = cacheValue.Value as Session;
                                        return session != null &&
                                            session.ApplicationType == applicationType &&
                                            session.User.ID != InsightServiceCache.SystemUserId;
                                    });
        }

		internal void CheckConcurrentUser(string userId, EApplicationType applicationType)
		{
            if (License.HasActionPermission(ActionCategory.UserCountEnforcement) && userId != InsightServiceCache.SystemUserId)
            {
                int count = GetConcurrentUserCount(applicationType);
                // The caller is counted as one more session: with a maximum of 5 and 5 sessions, 6
                // exceeds it and the call fails.
                if (License.MaximumConcurrentUsers > 0 && (count + 1) > License.MaximumConcurrentUsers)
                {
                    _logger.Error("The maximum amount of concurrent users reached.");
                    var ex = new LicenseException("Your License has been violated.", false);
                    throw new FaultException<LicenseException>(ex, ex.Message);
                }
            }
		}

		#endregion NamedUsers

		#endregion Interface
	}

	#endregion Class LicenseProvider
}
