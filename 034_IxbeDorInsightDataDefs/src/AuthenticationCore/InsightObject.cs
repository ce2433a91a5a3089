using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Base of the objects shared by all projects (users, roles, themes, formats, settings...),
    /// stored in the admin storage rather than in a project.
    /// </summary>
    [DataContract]
    [KnownType(nameof(GetKnownTypes))]
    [Serializable]
    public abstract class InsightObject : IIdentifiable
    {
        /// <summary>
        /// The objects of this assembly sent where an InsightObject is declared (SaveGlobalDocument, GetAllObjects).
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            return System.Linq.Enumerable.Where(typeof(InsightObject).Assembly.GetTypes(), t => t.IsSubclassOf(typeof(InsightObject)) && !t.IsAbstract && !t.ContainsGenericParameters);
        }

        protected InsightObject()
        {
        }

        protected InsightObject(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember]
        [XmlAttribute]
        [Browsable(false)]
        public Guid Id { get; set; }

        [DataMember]
        [XmlAttribute]
        [DisplayName("Name")]
        public virtual string Name { get; set; }

        [DataMember]
        [XmlAttribute]
        [Browsable(false)]
        public Guid ParentId { get; set; }

        [DataMember]
        [XmlAttribute]
        [Browsable(false)]
        public string OwnerId { get; set; }

        /// <summary>
        /// Name of the owner (the user who first saved the object).
        /// </summary>
        [DataMember]
        [XmlAttribute]
        [Browsable(false)]
        public string OwnerName { get; set; }

        [DataMember, XmlIgnore, Browsable(false)]
        public string DocumentDescription { get; set; }

        /// <summary>
        /// Project the object belongs to; empty for objects shared by all projects.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public Guid OwnerProjectId { get; set; }

        /// <summary>
        /// Who sees the object besides its owner (nobody, the roles in VisibleForRoles, admins…).
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public EInsightObjectVisibility Visibility { get; set; } = EInsightObjectVisibility.Personal;

        private List<Guid> _visibleForRoles = new List<Guid>();

        [DataMember]
        [Browsable(false)]
        public List<Guid> VisibleForRoles
        {
            get { return _visibleForRoles; }
            set { _visibleForRoles = value ?? new List<Guid>(); }
        }

        /// <summary>
        /// Name of the object's kind as shown to users and written to logs.
        /// </summary>
        public virtual string GetObjectType()
        {
            return GetType().Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
