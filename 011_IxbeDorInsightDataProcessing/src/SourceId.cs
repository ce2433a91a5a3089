/*
 * Identifies a data source by project id, project name, metadata string and deploy string. It
 * serializes under fixed member names for both data contracts and Json.NET. The deploy database
 * type is passed to the constructor but has no DataMember, so after deserialization it is rebuilt
 * by parsing Deploy as XML connection information. Equality and hashing use only Metadata, Deploy
 * and ProjectId, so two instances that differ only in ProjectName or DeployDatabaseType compare
 * equal and hash alike.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataProcessing
{
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public sealed class SourceId : IEquatable<SourceId>
    {
        [DataMember(Name = "ProjectId")]
        [JsonProperty(PropertyName = "ProjectId")]
        private readonly Guid projectId;
        [DataMember(Name = "ProjectName")]
        [JsonProperty(PropertyName = "ProjectName")]
        private readonly string projectName;
        [DataMember(Name = "Metadata")]
        [JsonProperty(PropertyName = "Metadata")]
        private readonly string metadata;
        [DataMember(Name = "Deploy")]
        [JsonProperty(PropertyName = "Deploy")]
        private readonly string deploy;

        /// <summary>
        /// An empty metadata or deploy string also throws ArgumentNullException, not only null. A
        /// null project name is stored as an empty string. The Guid is not checked.
        /// </summary>
        public SourceId(Guid projectId, string projectName, string metadata, string deploy, EDatabaseType deployDatabaseType)
        {
            if (String.IsNullOrEmpty(metadata))
            {
                throw new ArgumentNullException(nameof(metadata));
            }
            if (String.IsNullOrEmpty(deploy))
            {
                throw new ArgumentNullException(nameof(deploy));
            }

            this.projectId = projectId;
            this.projectName = projectName ?? String.Empty;
            this.metadata = metadata;
            this.deploy = deploy;
            this.DeployDatabaseType = deployDatabaseType;
        }

        public Guid ProjectId
        {
            get { return this.projectId; }
        }

        public string ProjectName
        {
            get { return this.projectName; }
        }

        public string Metadata
        {
            get { return this.metadata; }
        }

        public string Deploy
        {
            get { return this.deploy; }
        }

        public EDatabaseType DeployDatabaseType
        {
            get; private set;
        }

        /// <summary>
        /// Used by the debugger attribute on the class. It shows the project name, or the deploy
        /// string when the name is empty.
        /// </summary>
        private string DebuggerDisplay
        {
            get
            {
                if (String.IsNullOrEmpty(this.ProjectName))
                {
                    return this.Deploy;
                }
                return this.ProjectName;
            }
        }

        /// <summary>
        /// Deserialization skips the constructor checks, so Deploy may be empty here. In that case
        /// the type is set to Unknown_Database instead of parsing the XML.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (!String.IsNullOrEmpty(Deploy))
            {
                var connectionInformation = Deploy.FromXml();
                DeployDatabaseType = connectionInformation.DatabaseType;
            }
            else
            {
                DeployDatabaseType = EDatabaseType.Unknown_Database;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SourceId);
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, which keeps equal instances
            // hashing alike.
            return HashCode.Combine(this.Metadata, this.Deploy, this.ProjectId);
        }

        /// <summary>
        /// With an empty project name only the Guid is shown; otherwise the name comes first, then
        /// a comma, then the Guid.
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(this.ProjectName))
            {
                return this.ProjectId.ToString();
            }
            return $"{this.ProjectName}, {this.ProjectId}";
        }

        public bool Equals(SourceId other)
        {
            return !ReferenceEquals(other, null) &&
                other.Metadata == this.Metadata &&
                other.Deploy == this.Deploy &&
                other.ProjectId == this.ProjectId;
        }

        /// <summary>
        /// Object.Equals returns true when both sides are null and false when only one is.
        /// Otherwise it calls left.Equals(right), which routes through the typed Equals.
        /// </summary>
        public static bool operator ==(SourceId left, SourceId right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(SourceId left, SourceId right)
        {
            return !(left == right);
        }
    }
}
