/*
 * Serializable pair of test runs to compare, the original and the expected one, under the
 * data-processing data contract namespace, with display names labelling each side.
 */
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing.TestProject;
using System.ComponentModel;
using System.Runtime.Serialization;
 

namespace IxbeDor.Insight.DataService.Code.TestProject
{
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class TestRunsCompareView
    {
        [DataMember]
        [DisplayName("Original")]
        public TestRun Original { get; set; }
        
        [DataMember]
        [DisplayName("Expected")]
        public TestRun Expected { get; set; }
    }
}
