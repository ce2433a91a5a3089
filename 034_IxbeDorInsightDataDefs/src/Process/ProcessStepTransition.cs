using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Process
{
    /// <summary>
    /// A possible move of a process instance from one step (source) to another (sink), with how
    /// the line is drawn.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProcessStepTransition
    {
        [DataMember, XmlAttribute]
        public int SourceNumber { get; set; }

        [DataMember, XmlAttribute]
        public int SinkNumber { get; set; }

        [DataMember, XmlAttribute]
        public TransitionOrientation SourceOrientation { get; set; }

        [DataMember, XmlAttribute]
        public TransitionOrientation SinkOrientation { get; set; }

        /// <summary>
        /// Seconds by which the sink step may come before the source step and still count as
        /// following it (0: none).
        /// </summary>
        [DataMember, XmlAttribute]
        public int Tolerance { get; set; }

        public override string ToString()
        {
            return SourceNumber + " -> " + SinkNumber;
        }
    }
}
