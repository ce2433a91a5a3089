/*
 * Serializable snapshot of a test run session: its id, nullable per-outcome counts, an error
 * message, a finished flag, completed runs and a save choice. Faulted builds a finished state that
 * carries only an error. ToString writes a log line and formats the counts through
 * TestRunStatistics.ToString, so both types print counts the same way.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class TestRunSessionState
	{
		/// <summary>
		/// These backing fields may hold null, for example when a member is missing from serialized
		/// input. The getters below substitute an empty string or array so that callers never
		/// receive null.
		/// </summary>
		private string exceptionMessage;
		private TestRunView[] testRuns;

		public TestRunSessionState()
		{
		}

		public TestRunSessionState(Guid testRunSessionId)
		{
			TestRunSessionId = testRunSessionId;
		}

		[DataMember]
		[DisplayName("Test Run session")]
		public Guid TestRunSessionId { get; set; }

		/// <summary>
		/// Counts are nullable so that "unknown" stays distinct from zero. Total stays null until
		/// the session starts.
		/// </summary>
		[DataMember]
		[DisplayName("Total")]
		[Description("Total count of cases in the Test Run session. Null, when the session is not yet started.")]
		public int? Total { get; set; }

		[DataMember]
		[DisplayName("Passed")]
		[Description("Count of successfully tested cases.")]
		public int? Passed { get; set; }

		[DataMember]
		[DisplayName("Failed")]
		[Description("Count of failed Test Cases.")]
		public int? Failed { get; set; }

		[DataMember]
		[DisplayName("Skipped")]
		[Description("Count of skipped cases.")]
		public int? Skipped { get; set; }

		/// <summary>
		/// Description and display texts come from TestRunStatistics constants, so the two types
		/// show identical metadata for these counts.
		/// </summary>
		[DataMember]
		[DisplayName("Identical")]
		[Description(TestRunStatistics.IdenticalDescription)]
		public int? Identical { get; set; }

		[DataMember]
		[DisplayName("Different")]
		[Description(TestRunStatistics.DifferentDescription)]
		public int? Different { get; set; }

		[DataMember]
		[DisplayName(TestRunStatistics.MissingDisplayName)]
		[Description(TestRunStatistics.MissingDescription)]
		public int? Missing { get; set; }

		[DataMember]
		[DisplayName(TestRunStatistics.ErrorOccurredDisplayName)]
		[Description(TestRunStatistics.ErrorOccurredDescription)]
		public int? ErrorOccurred { get; set; }

		[DataMember]
		[DisplayName("Exception Message")]
		[Description("An error message for a failed Test Run session.")]
		public string ExceptionMessage
		{
			get => exceptionMessage ?? string.Empty;
			set => exceptionMessage = value;
		}

		[DataMember]
		[DisplayName("Session is finished")]
		public bool IsFinished { get; set; }

		[DataMember]
		[DisplayName("Test Runs")]
		[Description("Completed test Runs.")]
		public TestRunView[] TestRuns
		{
			// The fallback lets ToString read TestRuns.Length without a null check.
			get => testRuns ?? Array.Empty<TestRunView>();
			set => testRuns = value;
		}

		[DataMember]
		[DisplayName("Save Test Run session to the database")]
		[Description("Save or not current Test Run session to the database.")]
		public bool? CanSaveTestRunSession { get; set; }

		/// <summary>
		/// Only the id, message and IsFinished are set, so every count stays null and TestRuns
		/// reads as empty. A null message reads back as an empty string.
		/// </summary>
		public static TestRunSessionState Faulted(Guid testRunSessionId, string exceptionMessage) =>
			new TestRunSessionState(testRunSessionId)
			{
				ExceptionMessage = exceptionMessage,
				IsFinished = true
			};

		/// <summary>
		/// The "Stat" value reuses the statistics formatter, for example "10 (7 [5 / 1] / 2)".
		/// TestRuns is logged only as a count, such as "3 item(-s)".
		/// </summary>
		public override string ToString() =>
			LogBuilder.Create()
				.Required("Id", TestRunSessionId)
				.Value("ExceptionMessage", ExceptionMessage)
				.Value("Stat", TestRunStatistics.ToString(Total, Passed, Failed, Skipped, Identical, Different, Missing, ErrorOccurred))
				.Value("IsFinished", IsFinished)
				.Value("Can Save", CanSaveTestRunSession)
				.Value("TestRuns", TestRuns.Length, x => $"{x} item(-s)")
				.ToString();
	}
}
