using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Tells the scheduler to drop the execution plan with the given id.
    /// </summary>
    [DataContract]
    public class DeletePlanCommand : TransportCommand
    {
        public DeletePlanCommand()
        {
        }

        public DeletePlanCommand(Guid planId)
        {
            PlanId = planId;
        }

        [DataMember]
        public Guid PlanId { get; set; }
    }
}
