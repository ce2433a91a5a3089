using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
	/// <summary>
	/// Represent test case session results
	/// </summary>
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class TestCaseSessionResult
	{
        /// <summary>
        /// This field has no DataMember attribute; the name is serialized through the ProjectName
        /// property.
        /// </summary>
        private string projectName;

		/// <summary>
		/// Project identifier
		/// </summary>
		[DataMember]
		public Guid ProjectId { get; set; }

		/// <summary>
		/// Project name
		/// </summary>
		[DataMember]
		[DisplayName("Project")]
		[Description("Project name.")]
		public string ProjectName {
            get
            {
                // The getter never returns null, so consumers can use the name without checks even
                // when it was never set or was deserialized as null.
                return projectName ?? string.Empty;
            }
            set
            {
                // Null is kept as given; only the getter turns it into an empty string.
                projectName = value;
            }
        }

		/// <summary>
		/// New test cases number
		/// </summary>
		[DataMember]
		[DisplayName("New Test Cases")]
		[Description("Number of the Test Cases recorded for the project.")]
		public int NewTestCases { get; set; }

		/// <summary>
		/// Added test cases number
		/// </summary>
		[DataMember]
		[DisplayName("Added Test Cases")]
		[Description("Number of the Test Cases added to the project.")]
		public int AddedTestCases { get; set; }

		/// <summary>
		/// Deleted test cases number
		/// </summary>
		[DataMember]
		[DisplayName("Deleted Test Cases")]
		[Description("Number of the Test Cases removed from the project.")]
		public int DeletedTestCases { get; set; }

		/// <summary>
		/// Total test cases number
		/// </summary>
		[DataMember]
		[DisplayName("Total Test Cases")]
		[Description("Total number of Test Cases in the project.")]
		public int TotalTestCases { get; set; }
	}
}
