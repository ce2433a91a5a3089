/*
 * Pairs a TestRun with a TestCaseView as one serializable, database-mapped record.
 * TestRunSessionState lists arrays of these as completed runs.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class TestRunView
	{
		[DataMember]
		[DisplayName("Test Run")]
		[DbMapping]
		public TestRun TestRun { get; set; }

		[DataMember]
		[DisplayName("Test Case")]
		[DbMapping]
		public TestCaseView TestCase { get; set; }
	}
}
