using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A signed-in user as the services see him: identity, tenant, the projects he may open, his
    /// roles' merged rights and start views, his filter values and culture.
    /// </summary>
    [DataContract]
    [Serializable]
    public class User : IIdentity
    {
        /// <summary>
        /// Names of the login parameters kept in Parameters.
        /// </summary>
        public enum SerializableParameter
        {
            ID,
            Login,
            DisplayName,
            EMail
        }

        private List<ProjectDefinition> _projects = new List<ProjectDefinition>();
        private List<Guid> _memberOf = new List<Guid>();
        private SerializableDictionary<string, int> _accessRights = new SerializableDictionary<string, int>();
        private SerializableDictionary<string, string> _parameters = new SerializableDictionary<string, string>();

        /// <summary>
        /// The user's id (login id as the authentication source gives it).
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// The DisplayName login parameter (the user builders fill Parameters, not this).
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return GetParameter(SerializableParameter.DisplayName); }
            set { SetParameter(SerializableParameter.DisplayName, value); }
        }

        /// <summary>
        /// The Login login parameter.
        /// </summary>
        [DataMember]
        public string Login
        {
            get { return GetParameter(SerializableParameter.Login); }
            set { SetParameter(SerializableParameter.Login, value); }
        }

        private string GetParameter(SerializableParameter parameter)
        {
            string value;
            return _parameters != null && _parameters.TryGetValue(parameter.ToString(), out value) ? value : null;
        }

        /// <summary>
        /// DataContractSerializer sets members on an object made without its constructor (no dictionary yet).
        /// </summary>
        private void SetParameter(SerializableParameter parameter, string value)
        {
            (_parameters ?? (_parameters = new SerializableDictionary<string, string>()))[parameter.ToString()] = value;
        }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public bool IsAdmin { get; set; }

        [DataMember]
        public bool IsTenantAdmin { get; set; }

        [DataMember]
        public bool IsCloud { get; set; }

        [DataMember]
        public bool CanChangePassword { get; set; }

        [DataMember]
        public bool EnforcePasswordPolicy { get; set; }

        [DataMember]
        public bool IsLicenseExpired { get; set; }

        [DataMember]
        public bool IsReadersCacheEnabled { get; set; }

        [DataMember]
        public bool? IsTestProjectSessionStarted { get; set; }

        [DataMember]
        public List<ProjectDefinition> Projects
        {
            get { return _projects; }
            set { _projects = value ?? new List<ProjectDefinition>(); }
        }

        /// <summary>
        /// Ids of the roles the user is a member of.
        /// </summary>
        [DataMember]
        public List<Guid> MemberOf
        {
            get { return _memberOf; }
            set { _memberOf = value ?? new List<Guid>(); }
        }

        /// <summary>
        /// Merged access of the user's roles (a Role.RoleAccessRight value) by project, view or
        /// document id, or by feature name. Serializable: sessions are stored as XML (SessionHelper).
        /// </summary>
        [DataMember]
        public SerializableDictionary<string, int> AccessRights
        {
            get { return _accessRights; }
            set { _accessRights = value ?? new SerializableDictionary<string, int>(); }
        }

        /// <summary>
        /// Login parameters (SerializableParameter names and others the source gives).
        /// </summary>
        [DataMember]
        public SerializableDictionary<string, string> Parameters
        {
            get { return _parameters; }
            set { _parameters = value ?? new SerializableDictionary<string, string>(); }
        }

        /// <summary>
        /// The user's values of the user filters.
        /// </summary>
        [DataMember]
        public LoginDataMap UserProperties { get; set; }

        [DataMember]
        public DefaultViewPath DefaultForPC { get; set; } = new DefaultViewPath();

        [DataMember]
        public DefaultViewPath DefaultForPhone { get; set; } = new DefaultViewPath();

        [DataMember]
        public DefaultViewPath DefaultForPad { get; set; } = new DefaultViewPath();

        [DataMember]
        public Guid DashboardThemeId { get; set; }

        [DataMember]
        public Guid DashboardTabletThemeId { get; set; }

        [DataMember]
        public Guid DashboardPhoneThemeId { get; set; }

        /// <summary>
        /// The themes the user may use (id, name), filled at login.
        /// </summary>
        [DataMember]
        public SerializableDictionary<Guid, string> AllowedThemes { get; set; } = new SerializableDictionary<Guid, string>();

        [DataMember]
        public string CurrencySymbol { get; set; }

        [DataMember]
        public MarkerFilteringSettings MarkerFilteringSettings { get; set; }

        [DataMember]
        public UserCultureInfo UserCultureInfo { get; set; }

        /// <summary>
        /// Server the user's native (desktop) applications connect to.
        /// </summary>
        [DataMember]
        public string NativeServer { get; set; }

        /// <summary>
        /// First month of the financial year (1-12).
        /// </summary>
        [DataMember]
        public int FinancialYearStart { get; set; } = 1;

        [DataMember]
        public int? FinancialYearStartFromQuery { get; set; }

        /// <summary>
        /// Difference of the user's clock to the server's.
        /// </summary>
        [DataMember]
        public TimeSpan ClientTimeShift { get; set; }

        /// <summary>
        /// Name shown for the user: the display name parameter, else the name, else the login.
        /// </summary>
        [XmlIgnore]
        public string VisualName
        {
            get
            {
                string displayName;
                if (_parameters.TryGetValue(SerializableParameter.DisplayName.ToString(), out displayName) && !string.IsNullOrEmpty(displayName))
                {
                    return displayName;
                }
                return !string.IsNullOrEmpty(Name) ? Name : Login;
            }
        }

        /// <summary>
        /// IIdentity: a User is made only for a signed-in user (Session hands it out as its identity).
        /// </summary>
        string IIdentity.AuthenticationType
        {
            get { return "Insight"; }
        }

        bool IIdentity.IsAuthenticated
        {
            get { return !string.IsNullOrEmpty(Login ?? ID); }
        }

        public TimeSpan GetClientTimeShift()
        {
            return ClientTimeShift;
        }

        /// <summary>
        /// The user's access under the given key (feature name, project, view or document id);
        /// administrators have all; null when the user has no right under the key.
        /// </summary>
        public ERight? GetRight(string key)
        {
            if (IsAdmin)
            {
                return ERight.All;
            }
            int value;
            return key != null && _accessRights.TryGetValue(key, out value) ? ToRight(value) : (ERight?)null;
        }

        public ERight? GetRight(Guid projectId)
        {
            return GetRight(projectId.ToString());
        }

        /// <summary>
        /// The user's access to a document: all for its owner, else the document's own right,
        /// else the project's.
        /// </summary>
        public ERight? GetRight(Guid projectId, Guid documentId, string ownerId)
        {
            if (IsAdmin || (!string.IsNullOrEmpty(ownerId) && ownerId == ID))
            {
                return ERight.All;
            }
            int value;
            if (documentId != Guid.Empty &&
                (_accessRights.TryGetValue(AccessRightsHelper.GenerateId(projectId.ToString(), documentId.ToString()), out value) ||
                 _accessRights.TryGetValue(documentId.ToString(), out value)))
            {
                return ToRight(value);
            }
            return projectId == Guid.Empty ? null : GetRight(projectId);
        }

        private static ERight ToRight(int value)
        {
            switch ((Role.RoleAccessRight)value)
            {
                case Role.RoleAccessRight.All:
                case Role.RoleAccessRight.Execute:
                    return ERight.All;
                case Role.RoleAccessRight.ViewOnly:
                    return ERight.ReadOnly;
                default:
                    return ERight.None;
            }
        }

        public bool CheckProjectRight(Guid projectId)
        {
            return (GetRight(projectId) ?? ERight.None) != ERight.None;
        }

        public bool CheckAccessRight(Guid projectId, Guid documentId, string ownerId)
        {
            return (GetRight(projectId, documentId, ownerId) ?? ERight.None) != ERight.None;
        }

        /// <summary>
        /// The user may see the document: his own, or one his rights reach.
        /// </summary>
        public bool CheckDocumentRights(IIdentifiable document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            return (GetRight(Guid.Empty, document.Id, document.OwnerId) ?? ERight.None) != ERight.None;
        }

        public bool IsReadOnly(Guid projectId, Guid documentId, string ownerId)
        {
            return GetRight(projectId, documentId, ownerId) == ERight.ReadOnly;
        }

        /// <summary>
        /// The theme to show this user: the one asked for (themeId) when it is among the themes, else
        /// the user's own dashboard theme, else the default theme, else the first one (null if none).
        /// </summary>
        public StylesAndThemes.DashboardTheme GetTheme(IDictionary<Guid, StylesAndThemes.DashboardTheme> themes, Guid? themeId = null)
        {
            if (themes == null || themes.Count == 0)
            {
                return null;
            }
            StylesAndThemes.DashboardTheme theme;
            if (themeId.HasValue && themes.TryGetValue(themeId.Value, out theme))
            {
                return theme;
            }
            if (themes.TryGetValue(DashboardThemeId, out theme))
            {
                return theme;
            }
            return themes.Values.FirstOrDefault(item => item.IsDefault) ?? themes.Values.First();
        }

        /// <summary>
        /// The date-time format to show this user: the default one among the formats, else the first
        /// (null if none).
        /// </summary>
        public DateTimeFormat GetDefaultDateTimeFormat(IList<DateTimeFormat> formats)
        {
            if (formats == null)
            {
                return null;
            }
            return formats.FirstOrDefault(format => format.IsDefault) ?? formats.FirstOrDefault();
        }

        /// <summary>
        /// A copy without the projects' connection information, to hand to clients.
        /// </summary>
        public User RemoveConnections()
        {
            User copy = CloneUtils.DeepClone(this);
            foreach (ProjectDefinition project in copy.Projects)
            {
                project.MetaConnection = null;
                project.DataConnection = null;
            }
            return copy;
        }

        public override string ToString()
        {
            return VisualName;
        }
    }
}
