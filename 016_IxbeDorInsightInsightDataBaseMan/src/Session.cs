/*
 * Holds one logged-in user's session: its id, user, login time, application type and tenant, plus
 * per-session state kept in memory. Members marked XmlIgnore stay out of XML serialization, so
 * running data loads, report group filters and job records are not carried when the session is
 * serialized. The session serves as an IPrincipal whose identity is the user.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using log4net;
using UserSettings = IxbeDor.Insight.DataDefs.UserSettings;

namespace IxbeDor.Insight.InsightDataBaseManager
{
    [Serializable]
    public partial class Session : IPrincipal
    {
        private readonly Dictionary<Guid,List<Guid>> _runningDataLoads = new Dictionary<Guid, List<Guid>>();
        private readonly Dictionary<Guid, List<GroupFilter>> _reportGroupFilters = new Dictionary<Guid, List<GroupFilter>>();
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Session));

        /// <summary>
        /// Leaves Id empty and User null; XmlSerializer needs a public parameterless constructor to
        /// build the object.
        /// </summary>
        public Session()
        {}

        /// <summary>
        /// Gives the session a fresh random id.
        /// </summary>
        public Session(User user) : this(Guid.NewGuid(), user)
        {}

        public Session(Guid id, User user)
        {
            Id = id;
            User = user;
            LoginTime = DateTime.Now;
        }

        public Guid Id { get; set; }
        public User User { get; set; }
        public DateTime LoginTime { get; set; }
        public EApplicationType ApplicationType { get; set; }
        public string TenantId { get; set; }

        /// <summary>
        /// When the session was last written to the shared session store (load balancing).
        /// </summary>
        [XmlIgnore]
        public DateTime LastSaveTime { get; set; }

        
        [XmlIgnore]
        public Dictionary<Guid, List<Guid>> RunningDataLoads
        {
            get { return _runningDataLoads; }
        }

        [XmlIgnore]
        public Dictionary<Guid, List<GroupFilter>> ReportGroupFilters
        {
            get { return _reportGroupFilters; }
        }

        [XmlIgnore]
        internal static ILog Logger
        {
            get { return _logger; }
        }

        [XmlIgnore]
        public DateTime ClientTime
        {
            // Adds the user's shift to server local time; for example, 10:00 with a +2 h shift
            // gives 12:00. Throws NullReferenceException if User is null.
            get { return DateTime.Now + User.GetClientTimeShift(); }
        }
        
        [XmlIgnore]
        public string ReadersLogger { get; set; }

        private SessionData _sessionData;

        /// <summary>
        /// The session's record of running jobs on this server, made on first use; it lives with
        /// the session (under load balancing the records are stored in the admin database).
        /// </summary>
        [XmlIgnore]
        public SessionData SessionData
        {
            // Created on first read with the session's current Id; changing Id later does not
            // update it.
            get { return _sessionData ?? (_sessionData = new SessionData { SessionId = Id }); }
        }

        #region Implementation of IPrincipal

        [XmlIgnore]
        IIdentity IPrincipal.Identity
        {
            // The User object doubles as the identity.
            get { return User; }
        }

        bool IPrincipal.IsInRole(string role)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
