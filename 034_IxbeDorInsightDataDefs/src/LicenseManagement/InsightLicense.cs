using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.LicenseManagement
{
    /// <summary>
    /// A licence: until when it runs, how many users and data sources it allows and which actions
    /// (ActionCategory ids with Access). Only a licence whose signature was verified
    /// (InsightLicenseManager) allows anything; the checks throw a FaultException of
    /// LicenseException otherwise.
    /// </summary>
    [DataContract]
    [Serializable]
    [XmlRoot("InsightLicense")]
    public class InsightLicense
    {
        private InsightLicensePermissions _permissions = new InsightLicensePermissions();
        private List<string> _fileNames = new List<string>();

        /// <summary>
        /// Who the licence is issued to.
        /// </summary>
        [DataMember]
        public string Customer { get; set; }

        /// <summary>
        /// Last day the licence runs; DateTime.MinValue for a licence without end.
        /// </summary>
        [DataMember]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 0 means no limit.
        /// </summary>
        [DataMember]
        public int MaximumNamedUsers { get; set; }

        /// <summary>
        /// 0 means no limit.
        /// </summary>
        [DataMember]
        public int MaximumConcurrentUsers { get; set; }

        /// <summary>
        /// 0 means no limit.
        /// </summary>
        [DataMember]
        public int MaximumDataSources { get; set; }

        [DataMember]
        public InsightLicensePermissions Permissions
        {
            get { return _permissions; }
            set { _permissions = value ?? new InsightLicensePermissions(); }
        }

        /// <summary>
        /// The signature of the licence file was checked with the public key and is right. Set
        /// only by InsightLicenseManager, never read from the file.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        public bool Verified { get; internal set; }

        /// <summary>
        /// The end day is over.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        public bool Expired
        {
            get { return EndTime != DateTime.MinValue && DateTime.Now.Date > EndTime.Date; }
            private set { }
        }

        /// <summary>
        /// Licence files the licence was read from.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        public List<string> FileNames
        {
            get { return _fileNames; }
            set { _fileNames = value ?? new List<string>(); }
        }

        /// <summary>
        /// Allowed only with a verified licence that is not over and gives Access to the action.
        /// </summary>
        public bool HasActionPermission(ActionCategory action)
        {
            return GetActionPermissionStatus(action) == EActionPermissionStatus.Allowed;
        }

        public EActionPermissionStatus GetActionPermissionStatus(ActionCategory action)
        {
            if (action == null || !Verified)
                return EActionPermissionStatus.NotAllowed;
            EPermissionType permission;
            if (!Permissions.TryGetValue(action.Id, out permission) || permission != EPermissionType.Access)
                return EActionPermissionStatus.NotAllowed;
            return Expired ? EActionPermissionStatus.Expired : EActionPermissionStatus.Allowed;
        }

        /// <summary>
        /// Throws unless the licence allows the action.
        /// </summary>
        public EActionPermissionStatus CheckActionPermissionStatus(ActionCategory action)
        {
            var status = GetActionPermissionStatus(action);
            switch (status)
            {
                case EActionPermissionStatus.Allowed:
                    return status;
                case EActionPermissionStatus.Expired:
                    throw Fault(LicenseException.ActionExpiredMessage, true);
                default:
                    throw Fault(LicenseException.NotAllowedActionMessage, false);
            }
        }

        /// <summary>
        /// Throws when the licence is not verified or is over.
        /// </summary>
        public void CheckLicense()
        {
            CheckLicense(false);
        }

        /// <summary>
        /// As CheckLicense(); mainLicense marks a check of the main licence of a multi-tenant
        /// installation, which must pass the same checks.
        /// </summary>
        public void CheckLicense(bool mainLicense)
        {
            if (!Verified)
                throw Fault(LicenseException.CorruptedLicenseMessage, false);
            if (Expired)
                throw Fault(LicenseException.ExpiredLicenseMessage, true);
        }

        /// <summary>
        /// As CheckLicense(), and, when asked, the number of named users against the maximum.
        /// </summary>
        public void CheckLicense(int namedUsersCount, bool checkNamedUserCount)
        {
            CheckLicense();
            if (checkNamedUserCount && MaximumNamedUsers > 0 && namedUsersCount > MaximumNamedUsers)
                throw Fault(LicenseException.ViolationLicenseMessage, false);
        }

        private static FaultException<LicenseException> Fault(string message, bool isExpired)
        {
            return new FaultException<LicenseException>(new LicenseException(message, isExpired), message);
        }

        /// <summary>
        /// One licence made of several: the latest end, the limits added up (no limit when one
        /// has none), the actions of all. Only verified licences count; without one the result
        /// is not verified and allows nothing.
        /// </summary>
        public static InsightLicense Merge(IEnumerable<InsightLicense> licenses)
        {
            var result = new InsightLicense();
            var verified = (licenses ?? Enumerable.Empty<InsightLicense>()).Where(license => license != null && license.Verified).ToList();
            if (verified.Count == 0)
                return result;

            result.Verified = true;
            result.Customer = verified[0].Customer;
            result.EndTime = verified.Any(license => license.EndTime == DateTime.MinValue)
                ? DateTime.MinValue
                : verified.Max(license => license.EndTime);
            result.MaximumNamedUsers = SumLimits(verified.Select(license => license.MaximumNamedUsers));
            result.MaximumConcurrentUsers = SumLimits(verified.Select(license => license.MaximumConcurrentUsers));
            result.MaximumDataSources = SumLimits(verified.Select(license => license.MaximumDataSources));
            foreach (var license in verified)
            {
                result.FileNames.AddRange(license.FileNames);
                foreach (var permission in license.Permissions)
                {
                    EPermissionType existing;
                    if (!result.Permissions.TryGetValue(permission.Key, out existing) || existing != EPermissionType.Access)
                        result.Permissions[permission.Key] = permission.Value;
                }
            }
            return result;
        }

        private static int SumLimits(IEnumerable<int> limits)
        {
            var list = limits.ToList();
            return list.Any(limit => limit <= 0) ? 0 : list.Sum();
        }
    }
}
