using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Polls a running test: the answer carries the next steps done (at most MaxStepInPackage)
    /// and whether the test is over.
    /// </summary>
    [DataContract]
    public class GetTestResult : TransportCommand
    {
        public GetTestResult()
        {
        }

        public GetTestResult(Guid testId, int maxStepInPackage)
        {
            TestId = testId;
            MaxStepInPackage = maxStepInPackage;
        }

        [DataMember]
        public Guid TestId { get; set; }

        [DataMember]
        public int MaxStepInPackage { get; set; }

        [DataMember]
        public bool IsFinish { get; set; }

        [DataMember]
        public List<TestExecutionArgs> Result { get; set; }
    }
}
