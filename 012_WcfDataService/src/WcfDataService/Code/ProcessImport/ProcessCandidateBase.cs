/*
 * Serializable summary of a process found for import: its id and name, import-mode flags,
 * main-process flag, step count and linked subprocess ids. The KnownType on the derived candidate
 * lets a ProcessCandidate travel where this base type is declared.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WcfDataService.Code.ProcessImport {
  [DataContract]
  [KnownType(typeof(ProcessCandidate))]
  public class ProcessCandidateBase
  {
    [DataMember]
    public List<Guid> SubprocessesIds { get; set; } = new List<Guid>();

    internal ProcessCandidateBase()
    {
    }

    /// <summary>
    /// Copies the six scalar properties only. SubprocessesIds is not copied and keeps its fresh
    /// empty list from the initializer.
    /// </summary>
    internal ProcessCandidateBase(ProcessCandidateBase pc)
    {
      ProcessId = pc.ProcessId;
      ProcessName = pc.ProcessName;
      ImportAsSubprocess = pc.ImportAsSubprocess;
      ImportAsStandalone = pc.ImportAsStandalone;
      IsMainProcess = pc.IsMainProcess;
      StepCount = pc.StepCount;
    }

    [DataMember]
    public Guid ProcessId { get; set; }

    [DataMember]
    public string ProcessName { get; set; }

    [DataMember]
    public bool ImportAsSubprocess { get; set; }

    [DataMember]
    public bool ImportAsStandalone { get; set; }

    [DataMember]
    public bool IsMainProcess { get; set; }

    [DataMember]
    public int StepCount { get; set; }
  } }
