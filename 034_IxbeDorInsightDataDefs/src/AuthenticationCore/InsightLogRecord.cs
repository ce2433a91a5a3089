/*
 * Builds audit records of user and system events. Each record holds an event name, an optional
 * project id and value, a success flag, and who acted, with which application and from which
 * address. Every constructor chains, directly or through the six-argument one, to the
 * parameterless constructor, so each record is stamped when it is built. The six-argument
 * constructor takes request data from a ParametersDictionary first, then lets a User object
 * override the user id and name. EventType lists the known event names and converts to and from
 * string implicitly.
 */
using System;
using System.Security.Cryptography;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    public class InsightLogRecord
    {
        /// <summary>
        /// Set once, in the parameterless constructor, from DateTime.Now (local time, not UTC);
        /// with no setter, a record's time is its construction time.
        /// </summary>
        private readonly DateTime _datetime;
        /// <summary>
        /// These string fields start empty rather than null, so a record from the parameterless
        /// constructor reads back empty strings, while the UserId, TenantId and SourceIP
        /// auto-properties start null.
        /// </summary>
        private string _event = string.Empty;
        private string _value = string.Empty;
        private string _projectId = string.Empty;
        private string _userName = string.Empty;
        /// <summary>
        /// Wraps one event name; a default EventType holds a null name, which both ToString and the
        /// string conversion return.
        /// </summary>
        public struct EventType
        {
            public static string Login = "Login";
            public static string Logout = "Logout";
            public static string OpenView = "OpenView";
            public static string PrintView = "PrintView";
            public static string PrintReport = "PrintReport";
            public static string ExportToExcel = "ExportToExcel";
            public static string Export = "Export";
            public static string ExportView = "ExportView";
            public static string ExportReport = "ExportReport";
            public static string ViewDisplayed = "ViewDisplayed";
            public static string UserChangePassword = "UserChangePassword";
            public static string ChangePasswordFail = "ChangePasswordFail";
            public static string UserIsRejected = "UserIsRejected";
            public static string UserIsAdmitted = "UserIsAdmitted";
            public static string ChangeEvent = "ChangeEvent";
            public static string NoAccessEvent = "NoAccessEvent";
            public static string ProcessStart = "ProcessStart";
            public static string ProcessOk = "ProcessOk";
            public static string ProcessIndex = "ProcessIndex";
            public static string ProcessError = "ProcessError";

            // Methods that take an event as EventType get these string names through the
            // implicit conversions below, and hand them back as strings.
            private readonly string _name;

            private EventType(string name)
            {
                _name = name;
            }

            /// <summary>
            /// Any string becomes an EventType, including one not listed above; nothing checks it
            /// against the known names.
            /// </summary>
            public static implicit operator EventType(string name)
            {
                return new EventType(name);
            }

            public static implicit operator string(EventType eventType)
            {
                return eventType._name;
            }

            public override string ToString()
            {
                return _name;
            }
        }
        //-------------------------------------------------------
        public InsightLogRecord()
        {
            // All other constructors run this one first, so the timestamp is taken before any
            // field is filled.
            _datetime = DateTime.Now;
        }
        //-------------------------------------------------------
        public InsightLogRecord(User user, string eventType, ParametersDictionary parameters, bool isSuccess)
            : this(user, eventType, string.Empty, string.Empty, parameters, isSuccess)
        {
        }
        //-------------------------------------------------------
        public InsightLogRecord(User user, string eventType, string projectId, string value, bool isSuccess)
            : this(user, eventType, projectId, value, null, isSuccess)
        {
        }
        //-------------------------------------------------------
        public InsightLogRecord(User user, string eventType, string projectId, string value, bool isSuccess, ParametersDictionary parameters)
            : this(user, eventType, projectId, value, parameters, isSuccess)
        {
        }
        //-------------------------------------------------------
        /// <summary>
        /// A null user (a failed login or logout) leaves the user fields to the parameters: the
        /// login as UserName and the user id the caller passed.
        /// </summary>
        public InsightLogRecord(User user, string eventType, string projectId, string value, ParametersDictionary parameters, bool isSuccess)
            : this()
        {
            // Event is stored as given, null included, while a null project id or value becomes an
            // empty string.
            Event = eventType;
            ProjectId = projectId ?? string.Empty;
            Value = value ?? string.Empty;
            IsSuccess = isSuccess;
            // Parameters are applied before the user, so when both are present the user's id
            // replaces parameters.UserId; ApplicationType and SourceIP come only from the
            // parameters and keep their defaults when parameters is null.
            if (parameters != null)
            {
                ApplicationType = parameters.ApplicationType;
                SourceIP = parameters.UserHostAddress;
                UserName = parameters.Login ?? string.Empty;
                UserId = parameters.UserId;
            }
            // With neither user nor parameters, UserName stays empty and UserId and TenantId stay
            // null.
            if (user != null)
            {
                // Goes through the write-only User setter, which prefers Name, then Login, then
                // ID; a user with both Name and Login set yields UserName equal to Name, replacing
                // any login taken from the parameters.
                User = user;
                UserId = user.ID;
                TenantId = user.TenantId;
            }
        }
        //-------------------------------------------------------
        /// <summary>
        /// For a login refused before any User object exists.
        /// </summary>
        public InsightLogRecord(string login, string userId, string eventType, EApplicationType applicationType, string value, string projectId, string tenantId, bool isSuccess)
            : this()
        {
            // A null login, value or project id becomes an empty string; userId and tenantId are
            // kept as passed, null included, and SourceIP is never set here.
            UserName = login ?? string.Empty;
            UserId = userId;
            Event = eventType;
            ApplicationType = applicationType;
            Value = value ?? string.Empty;
            ProjectId = projectId ?? string.Empty;
            TenantId = tenantId;
            IsSuccess = isSuccess;
        }
        //-------------------------------------------------------
        /// <summary>
        /// For an event about a stored user (e.g. a password change), named by its login.
        /// </summary>
        public static InsightLogRecord Create(InsightUser user, string eventType, EApplicationType applicationType)
        {
            // The object initializer runs after the constructor, so its UserName and UserId
            // replace what the new ParametersDictionary supplied, and the record is always marked
            // successful. Because ?? binds tighter than ?:, the name is Name if non-empty,
            // otherwise Login, otherwise empty.
            return new InsightLogRecord(null, eventType, new ParametersDictionary(applicationType), true)
            {
                UserName = !String.IsNullOrEmpty(user.Name) ? user.Name : user.Login ?? string.Empty,
                UserId = user.Id.ToString()
            };
        }
        //-------------------------------------------------------
        public static InsightLogRecord Create(User user, string eventType, string projectId, string value, ParametersDictionary parameters, bool isSuccess)
        {
            return new InsightLogRecord(user, eventType, projectId, value, parameters, isSuccess);
        }
        //-------------------------------------------------------
        public DateTime Datetime
        {
            get { return _datetime; }
        }
        //-------------------------------------------------------
        public string Event
        {
            get { return _event; }
            set { _event = value; }
        }
        //-------------------------------------------------------
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        //-------------------------------------------------------
        public string ProjectId
        {
            get { return _projectId; }
            set { _projectId = value; }
        }
        //-------------------------------------------------------
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        //-------------------------------------------------------
        public User User
        {
            // Expects a non-null User; the six-argument constructor assigns it only inside its
            // null check.
            set
            {
                if (!String.IsNullOrEmpty(value.Name))
                {
                    UserName = value.Name;
                }
                else if (!String.IsNullOrEmpty(value.Login))
                {
                    UserName = value.Login;
                }
                else
                {
                    // Last fallback: the user's ID is assigned without any check.
                    UserName = value.ID;
                }
            }
        }
        public EApplicationType ApplicationType { get; set; }
        public string UserId { get; set; }
        public string TenantId { get; set; }
        public string SourceIP { get; set; }
        public bool IsSuccess { get; set; }
    }
}
