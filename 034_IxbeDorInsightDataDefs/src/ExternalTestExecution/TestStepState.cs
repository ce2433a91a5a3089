using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    /// <summary>
    /// Every member is an EnumMember, so each state can cross the data-contract form.
    /// </summary>
    [DataContract]
    public enum TestStepState
    {
        [EnumMember]
        Empty,
        [EnumMember]
        Successfully,
        [EnumMember]
        Error,
        [EnumMember]
        NotAllError,

        // Names the service (012/035) reads
        [EnumMember]
        errorMessage,
        [EnumMember]
        passed
    }
}
