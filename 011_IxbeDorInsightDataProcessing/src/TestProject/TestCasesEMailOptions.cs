using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	/// <summary>
	/// Specifies which, if any, result files should be emailed from the test run.
	/// </summary>
	[DataContract( Namespace = "urn:ixbedor:insight:data-processing" )]
	public enum TestCasesEMailOptions
	{
		/// <summary>
		/// Do not email any Test Cases.
		/// </summary>
		[Description( "Do not email any Test Cases" )]
		[EnumMember]
		None,

		/// <summary>
		/// Only email failed Test Cases.
		/// </summary>
		[Description( "Email only failed Test Cases" )]
		[EnumMember]
		Failed,

		/// <summary>
		/// Only email selected Test Cases.
		/// </summary>
		[Description( "Email only selected Test Cases" )]
		[EnumMember]
		Selected,

		/// <summary>
		/// Email all Test Cases.
		/// </summary>
		[Description( "Email all Test Cases" )]
		[EnumMember]
		All
	}
}
