/*
 * Holds a single user mappings document and looks up the mapping for an application and project.
 * Mappings are keyed by application name, and each list keeps one mapping per project id, with
 * Guid.Empty meaning all projects. The indexer reads strictly and throws when nothing matches.
 * Writing through it replaces the mapping for that project. GetMappingOrDefault turns an
 * application type into one of the fixed keys "Admin", "Themes", "DataLoad" or "Studio", and
 * returns null instead of throwing.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore.Builders;
using IxbeDor.Insight.DataDefs.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore.Security
{
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Xml, DocumentBuilder = typeof(UserMappingsObjectBuilder), Category = "User mappings", IsSingleton = true)]
    public class UserMappingsObject : InsightObject
    {
        /// <summary>
        /// Every instance gets this same id, which fits IsSingleton in the serialization attribute.
        /// </summary>
        private static readonly Guid UserMappingsObjectId = new Guid("{71DF63DC-4CD4-4191-9ABB-12E4B29DD102}");

        public UserMappingsObject() : base(UserMappingsObjectId, "User mappings")
        {
        }

        /// <summary>
        /// Both arguments are ignored. The result is the same as the parameterless constructor.
        /// </summary>
        public UserMappingsObject(bool createdAutomatically, IDocumentStorage storage) : this()
        {
        }

        [DataMember]
        public SerializableDictionary<string, List<UserMapping>> Mappings { get; set; } = new SerializableDictionary<string, List<UserMapping>>();

        /// <summary>
        /// The default projectId is Guid.Empty, which selects the all-projects mapping. A missing
        /// application name or project id raises KeyNotFoundException naming both.
        /// </summary>
        public UserMapping this[string applicationName, Guid projectId = default]
        {
            get
            {
                List<UserMapping> mappings;
                if (Mappings.TryGetValue(applicationName, out mappings))
                {
                    var mapping = mappings?.FirstOrDefault(item => item.ProjectId == projectId);
                    if (mapping != null)
                    {
                        return mapping;
                    }
                }

                throw new KeyNotFoundException($"ApplicationName: {applicationName}, ProjectId: {projectId}");
            }
            set
            {
                var mappings = Mappings.GetValueOrDefault(applicationName);

                if (mappings == null)
                {
                    mappings = new List<UserMapping>();
                    Mappings[applicationName] = mappings;
                }
                else
                {
                    // Removing entries with the same project id before adding keeps one mapping
                    // per project in the list.
                    mappings.RemoveAll(item => item.ProjectId == projectId);
                }
                mappings.Add(value);
            }
        }

        /// <summary>
        /// Except for Viewer, the project id is ignored and the all-projects entry of the fixed key
        /// is returned. Unlisted application types give null.
        /// </summary>
        public UserMapping GetMappingOrDefault(EApplicationType applicationType, string applicationName, Guid projectId = default)
        {
            UserMapping mapping = null;

            switch (applicationType)
            {
                case EApplicationType.Admin:
                    mapping = GetMappingOrDefault("Admin");
                    break;
                case EApplicationType.ThemeManager:
                    mapping = GetMappingOrDefault("Themes");
                    break;
                case EApplicationType.DataLoadManager:
                    mapping = GetMappingOrDefault("DataLoad");
                    break;
                case EApplicationType.Studio:
                    mapping = GetMappingOrDefault("Studio");
                    break;
                case EApplicationType.Viewer:
                    // A viewer first tries its own application name, then the "View" entry for the
                    // same project id. There is no fallback to the all-projects mapping.
                    mapping = GetMappingOrDefault(applicationName, projectId) ?? GetMappingOrDefault("View", projectId);
                    break;
            }

            return mapping;
        }

        /// <summary>
        /// Returns null for an empty name, an unknown name, a null list, or a list without that
        /// project id.
        /// </summary>
        private UserMapping GetMappingOrDefault(string applicationName, Guid projectId = default)
        {
            if (String.IsNullOrEmpty(applicationName) || !Mappings.TryGetValue(applicationName, out List<UserMapping> mappings))
            {
                return null;
            }

            return mappings?.FirstOrDefault(item => item.ProjectId == projectId);
        }
    }

    [DataContract]
    public class UserMapping
    {
        [DataMember]
        public Guid ProjectId
        {
            get;
            set;
        }

        [DataMember]
        public bool UseEmailAsUserName
        {
            get;
            set;
        } = true;

        [DataMember]
        public bool UseUserNameAsUserId
        {
            get;
            set;
        } = true;

        [DataMember]
        public bool DenyUndefinedUsers { get; set; }

        [DataMember]
        public MappingRule UserIdRule { get; set; }

        [DataMember]
        public MappingRule UserNameRule { get; set; }

        [DataMember]
        public MappingRule UserEmailRule { get; set; }

        public bool IsAllProjectsMapping
        {
            get
            {
                return ProjectId == Guid.Empty;
            }
        }

        /// <summary>
        /// True when none of the three rules has content. The three boolean flags are not
        /// considered.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return (UserIdRule == null || UserIdRule.IsEmpty)
                    && (UserNameRule == null || UserNameRule.IsEmpty)
                    && (UserEmailRule == null || UserEmailRule.IsEmpty);
            }
        }
    }
}
