/*
 * Extends a base process candidate with its step, transition and subprocess lists for
 * serialization. It also keeps three integer layout values that are not data members, so they are
 * lost in transfer. Building one from a base copies the base's scalar properties and starts the
 * three lists empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;

namespace WcfDataService.Code.ProcessImport
{
  [DataContract]
  [KnownType(typeof(ProcessCandidateBase))]
  [KnownType(typeof(RecordDocument))]
  public class ProcessCandidate : ProcessCandidateBase
  {
    [DataMember]
    public List<ProcessStepCandidate> StepCandidates;

    [DataMember]
    public List<ProcessStepTransition> TransitionsCandidates;

    [DataMember]
    public List<SubProcess> SubProcesses;

    /// <summary>
    /// Not marked DataMember, so it resets to 0 after deserialization.
    /// </summary>
    public int StrechedFirstStep;

    public int StrechedFinishStep;

    public int StepNumberIndent;

    /// <summary>
    /// Chains through an empty base, so the lists are created on this path too.
    /// </summary>
    internal ProcessCandidate()
      : this(new ProcessCandidateBase())
    {
    }

    internal ProcessCandidate(ProcessCandidateBase pc)
      : base(pc)
    {
      StepCandidates = new List<ProcessStepCandidate>();
      TransitionsCandidates = new List<ProcessStepTransition>();
      SubProcesses = new List<SubProcess>();
    }
  }
}
