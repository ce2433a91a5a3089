using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler for the tasks running now (of a project and tenant when given); the
    /// answer holds them as pairs of the task's session id and the task.
    /// </summary>
    [DataContract]
    public class GetProcessedTasks : TransportCommand
    {
        public GetProcessedTasks()
        {
        }

        public GetProcessedTasks(string projectName, string tenantId)
        {
            ProjectName = projectName;
            TenantId = tenantId;
        }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public List<Pair<Guid, TaskItem>> Tasks { get; set; } = new List<Pair<Guid, TaskItem>>();
    }
}
