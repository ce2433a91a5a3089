/*
 * Serializable result records for an update run: a message per project, and a per-tenant record
 * that gathers its project results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ixbedor.Insight.DocumentServiceClient.ServiceExt
{
    [DataContract]
    [Serializable]
    public class ProjectUpdateResult
    {
        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    [DataContract]
    [Serializable]
    public class TenantUpdateResult
    {
        /// <summary>
        /// Backing list that AddProjectUpdateResult appends to; it is exposed only as array copies.
        /// </summary>
        private List<ProjectUpdateResult> _updateResults = new List<ProjectUpdateResult>();

        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Under data contract serialization the getter serves for output, and the private setter
        /// restores the entries on deserialization.
        /// </summary>
        [DataMember]
        public ProjectUpdateResult[] ProjectUpdateResults
        {
            // Each read returns a new array, so changing that array does not alter the stored
            // results.
            get { return _updateResults.ToArray(); }
            // A null incoming array becomes an empty list, and a non-null one is copied.
            private set { _updateResults = value != null ? new List<ProjectUpdateResult>(value) : new List<ProjectUpdateResult>(); }
        }

        public void AddProjectUpdateResult(ProjectUpdateResult projectUpdateResult)
        {
            _updateResults.Add(projectUpdateResult);
        }
    }
}
