using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A role users are members of: the queries on its source connection that select its
    /// members, its rights, the view each kind of device opens with, themes and marker settings.
    /// Of several roles of a user the one with the lowest priority number leads.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "Role")]
    public class Role : InsightObject
    {
        /// <summary>
        /// The role every installation has, used when no other role applies.
        /// </summary>
        public static readonly Guid DEFAULT_ROLE_ID = new Guid("{6B8E3F5C-2D4A-4E71-9C1B-0A5D7E2F4C31}");

        /// <summary>
        /// Access a role has to a project, view or document (values of AccessRights).
        /// </summary>
        public enum RoleAccessRight
        {
            None = 0,
            All = 1,
            ViewOnly = 2,
            Execute = 3
        }

        private Dictionary<string, int> _accessRights = new Dictionary<string, int>();
        private List<TypedQuery> _queries = new List<TypedQuery>();
        private List<Condition> _fixedRules = new List<Condition>();

        public Role()
        {
        }

        public Role(Guid id, string name, Guid sourceId, List<TypedQuery> queries, int priority, Guid defaultThemeId)
        {
            Id = id;
            Name = name;
            SourceId = sourceId;
            Queries = queries;
            Priority = priority;
            DefaultThemeId = defaultThemeId;
        }

        /// <summary>
        /// Connection the membership queries run on.
        /// </summary>
        [DataMember]
        public Guid SourceId { get; set; }

        [DataMember]
        public List<TypedQuery> Queries
        {
            get { return _queries; }
            set { _queries = value ?? new List<TypedQuery>(); }
        }

        /// <summary>
        /// Conditions members must meet besides the queries.
        /// </summary>
        [DataMember]
        public List<Condition> FixedRules
        {
            get { return _fixedRules; }
            set { _fixedRules = value ?? new List<Condition>(); }
        }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public bool IsAdmin { get; set; }

        [DataMember]
        public ApplicationRights ApplicationRights { get; set; } = new ApplicationRights();

        /// <summary>
        /// Access (a RoleAccessRight value) by project, view or document id.
        /// </summary>
        [DataMember]
        public Dictionary<string, int> AccessRights
        {
            get { return _accessRights; }
            set { _accessRights = value ?? new Dictionary<string, int>(); }
        }

        [DataMember]
        public DefaultViewPath DefaultForPC { get; set; } = new DefaultViewPath();

        [DataMember]
        public DefaultViewPath DefaultForPhone { get; set; } = new DefaultViewPath();

        [DataMember]
        public DefaultViewPath DefaultForPad { get; set; } = new DefaultViewPath();

        [DataMember]
        public Guid DefaultThemeId { get; set; }

        [DataMember]
        public Guid DefaultTabletThemeId { get; set; }

        [DataMember]
        public Guid DefaultPhoneThemeId { get; set; }

        [DataMember]
        public string CurrencySymbol { get; set; }

        [DataMember]
        public MarkerFilteringSettings MarkerFilteringSettings { get; set; } = new MarkerFilteringSettings();
    }
}
