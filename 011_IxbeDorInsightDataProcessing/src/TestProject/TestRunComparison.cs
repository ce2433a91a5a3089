/*
 * Outcomes of comparing test run results. Each has a Description text for display and is
 * serialized by name through EnumMember.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	/// <summary>
	/// Outcome of comparing the results of a test run.
	/// </summary>
	[DataContract( Namespace = "urn:ixbedor:insight:data-processing" )]
	public enum TestRunComparison
	{
		[Description( "Identical results" )]
		[EnumMember]
		Identical,

		[Description( "Different results" )]
		[EnumMember]
		Different,

		[Description( "Error occurred" )]
		[EnumMember]
		ErrorOccurred,

		/// <summary>
		/// Three separate members say which side lacks a result: the expected one, the original
		/// one, or both.
		/// </summary>
		[Description( "Missing expected result" )]
		[EnumMember]
		ExpectedMissing,

		[Description( "Missing original result" )]
		[EnumMember]
		OriginalMissing,

		[Description( "Missing both results" )]
		[EnumMember]
		BothMissing,

		/// <summary>
		/// Skipped and ExpectedChanged describe the run or its expected data rather than a result
		/// mismatch.
		/// </summary>
		[Description( "Test run skipped" )]
		[EnumMember]
		Skipped,

		[Description( "Expected result changed" )]
		[EnumMember]
		ExpectedChanged,

		// Comparison of the original response with the expected one (012 TestRunService)
		[Description( "Not compared" )]
		[EnumMember]
		NotCompared,

		/// <summary>
		/// NoExpectedResponse is its own member with its own value, apart from ExpectedMissing.
		/// </summary>
		[Description( "No expected response" )]
		[EnumMember]
		NoExpectedResponse,

		/// <summary>
		/// Length and content differences are separate members, so a length mismatch is reported
		/// apart from a content mismatch.
		/// </summary>
		[Description( "Original length differs from expected" )]
		[EnumMember]
		OriginalLengthDiffersFromExpected,

		[Description( "Original content differs from expected" )]
		[EnumMember]
		OriginalContentDiffersFromExpected,

		/// <summary>
		/// The only member in this last group that reports agreement.
		/// </summary>
		[Description( "Original content matches expected" )]
		[EnumMember]
		OriginalContentMatchesExpected
	}
}
