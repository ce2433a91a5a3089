using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// End of a transition arrow: the step's number and the side of the step it touches.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProcessStepArrowPoint
    {
        [DataMember]
        public int StepIndex { get; set; }

        [DataMember]
        public ERectSide StepSide { get; set; }
    }
}
