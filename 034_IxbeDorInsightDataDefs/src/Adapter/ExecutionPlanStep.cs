using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Runs another execution plan (by id, or by name when the id is not found) inline, in its
    /// place among the steps. PlanId and PlanName are stored as elements.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExecutionPlanStep : ExecutionStep
    {
        public ExecutionPlanStep(string name)
            : base(name)
        {
        }

        public ExecutionPlanStep()
        {
        }

        [DataMember]
        public Guid PlanId { get; set; }

        [DataMember]
        public string PlanName { get; set; }
    }
}
