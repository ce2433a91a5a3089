/*
 * Defines an arrow by a start point and an end point, each a step number plus the side of that
 * step it touches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A drawn transition between two process steps.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProcessStepArrow
    {
        [DataMember]
        public ProcessStepArrowPoint StartPoint { get; set; }

        [DataMember]
        public ProcessStepArrowPoint EndPoint { get; set; }
    }
}
