/*
 * Transport command asking for a project's scheduler plans to be deleted, identifying the project
 * by id and name and carrying the plan type and tenant. All four values are [DataMember]
 * properties, so they are serialized through their accessors.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    [DataContract]
    public class DeleteProjectPlansCommand : TransportCommand
    {
        private Guid _projectId;
        private string _projectName;
        private SchedulerPlanType _planType;

        [DataMember]
        public Guid ProjectId
        {
            get => _projectId;
            set => _projectId = value;
        }

        [DataMember]
        public string ProjectName
        {
            get => _projectName;
            set => _projectName = value;
        }

        [DataMember]
        public SchedulerPlanType PlanType
        {
            get => _planType;
            set => _planType = value;
        }

        [DataMember]
        public string TenantId { get; set; }
    }
}
