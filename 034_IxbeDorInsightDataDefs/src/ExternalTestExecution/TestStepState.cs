using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    /// <summary>
    /// No EnumMember attributes are present on these members.
    /// </summary>
    [DataContract]
    public enum TestStepState
    {
        Empty,
        Successfully,
        Error,
        NotAllError,

        // Names the service (012/035) reads
        errorMessage,
        passed
    }
}
