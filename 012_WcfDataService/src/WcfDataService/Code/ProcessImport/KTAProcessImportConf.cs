/*
 * Serializable process-import settings. They name the job, step and time dimensions, reference the
 * process record, and carry the candidate processes. The collection and reference get initial
 * values on construction, but DataContractSerializer skips initializers when it deserializes.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System.Collections.Generic;

namespace WcfDataService.Code.ProcessImport
{
  [DataContract]
  public class KTAProcessImportConf
  {
    [DataMember]
    public string JobDimensionId { get; set; }

    [DataMember]
    public string StepDimensionId { get; set; }

    [DataMember]
    public string TimeDimensionId { get; set; }

    [DataMember]
    public DocumentReference<RecordDocument> ProcessRecord { get; set; } = new DocumentReference<RecordDocument>();

    [DataMember]
    public List<ProcessCandidateBase> ProcessCandidates { get; set; } = new List<ProcessCandidateBase>();
  }
}
