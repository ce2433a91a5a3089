using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Tells the scheduler which execution plans (id, name) of a project were saved, so it
    /// (re)schedules them.
    /// </summary>
    [DataContract]
    public class RegisterPlanCommand : TransportCommand
    {
        [DataMember]
        public Guid ProjectId { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public List<Pair<Guid, string>> PlanId { get; set; } = new List<Pair<Guid, string>>();
    }
}
