using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Runs an external program (an admin ExternalProgram, by reference) with the given arguments.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class RunExternalProgramStep : ExecutionStep
    {
        public RunExternalProgramStep(string name)
            : base(name)
        {
        }

        public RunExternalProgramStep()
        {
        }

        [DataMember]
        public InsightObjectReference<ExternalProgram> Program { get; set; }

        [DataMember, XmlAttribute]
        public string Arguments { get; set; }

        /// <summary>
        /// Wait for the program to exit.
        /// </summary>
        [DataMember, XmlAttribute]
        public bool Sync { get; set; }
    }
}
