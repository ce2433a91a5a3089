/*
 * Defines a serializable pair of a project id and a name. The parameterless constructor leaves the
 * id as Guid.Empty and the name null. The two-argument constructor sets both, and the properties
 * allow either to be changed later.
 */
namespace Ixbedor.Insight.DocumentServiceClient.ServiceExt
{
    using System;
    using System.Runtime.Serialization;

    [Serializable, DataContract]
    public class ProjectDescription
    {
        private Guid _projectId;
        private string _projectName;

        public ProjectDescription()
        {
        }

        public ProjectDescription(Guid projectId, string projectName)
        {
            _projectId = projectId;
            _projectName = projectName;
        }

        [DataMember]
        public Guid ProjectId
        {
            get
            {
                return _projectId; 
            }
            set
            {
                _projectId = value;
            }
        }

        [DataMember]
        public string ProjectName
        {
            get
            {
                return _projectName;
            }
            set
            {
                _projectName = value;
            }
        }
    }
}
