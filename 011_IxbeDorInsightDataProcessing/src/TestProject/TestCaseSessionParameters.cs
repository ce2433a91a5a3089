using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	/// <summary>
	/// How to handle recorded Test Cases
	/// </summary>
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class TestCaseSessionParameters
	{
		/// <summary>
		/// Test Group to add recorded Test Cases to
		/// </summary>
		[DataMember]
		[DisplayName("Test Group")]
		[Description("Recorded Test Cases will be added to the specified Test Group.")]
		public DocumentReference<TestGroup> TestGroup { get; set; }

		private string newTestGroupName;

		/// <summary>
		/// Name of a new Test Group to add recorded Test Case to
		/// </summary>
		[DataMember]
		[DisplayName("New Test Group Name")]
		[Description("Recorded Test Cases will be added to the new Test Group with the specified name.")]
		public string NewTestGroupName
		{
			// Reads never return null, even after null is assigned or the field is missing from
			// serialized data.
			get => newTestGroupName ?? string.Empty;
			set => newTestGroupName = value;
		}

		/// <summary>
		/// Either the referenced group or a non-empty new name counts; whitespace alone still
		/// counts as a name.
		/// </summary>
		public bool IsTestGroupSpecified => TestGroup != null || !string.IsNullOrEmpty(NewTestGroupName);

		public override string ToString()
		{
			// When both are set the referenced group is shown, and with neither an empty string
			// comes back.
			return TestGroup?.ToString() ?? NewTestGroupName;
		}
	}
}
