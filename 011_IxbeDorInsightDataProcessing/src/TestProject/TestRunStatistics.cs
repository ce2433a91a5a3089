/*
 * Holds the nullable outcome counts of a test run session, mapped onto the session table's
 * statistics columns. The internal display and description constants let other types, such as
 * TestRunSessionState, reuse the same texts. The static ToString builds a compact one-line summary
 * from loose counts, and the instance override passes its own properties to it.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using IxbeDor.Insight.Common;
using System.Globalization;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	/// <summary>
	/// Each property maps to a column of the session table, chosen by nameof of the matching
	/// TestRunSessionsTable property.
	/// </summary>
	[DbMapping(TableName = TestRunSessionsTable.TableName)]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class TestRunStatistics
	{
		internal const string TotalDisplayName = "Total";
		internal const string TotalDescription = "Total count of cases in the Test Run session. Null, when the session is not yet started.";

		[DataMember]
		[DisplayName(TotalDisplayName)]
		[Description(TotalDescription)]
		[DbMapping(ColumnName = nameof(TestRunSessionsTable.TotalCases))]
		public int? Total { get; set; }

		internal const string PassedDisplayName = "Passed";
		internal const string PassedDescription = "Count of successfully tested cases.";

		[DataMember]
		[DisplayName(PassedDisplayName)]
		[Description(PassedDescription)]
		[DbMapping(ColumnName = nameof(TestRunSessionsTable.PassedCases))]
		public int? Passed { get; set; }

		internal const string FailedDisplayName = "Failed";
		internal const string FailedDescription = "Count of failed Test Cases.";

		[DataMember]
		[DisplayName(FailedDisplayName)]
		[Description(FailedDescription)]
		[DbMapping(ColumnName = nameof(TestRunSessionsTable.FailedCases))]
		public int? Failed { get; set; }

		internal const string SkippedDisplayName = "Skipped";
		internal const string SkippedDescription = "Count of skipped cases.";

		[DataMember]
		[DisplayName(SkippedDisplayName)]
		[Description(SkippedDescription)]
		[DbMapping(ColumnName = nameof(TestRunSessionsTable.SkippedCases))]
		public int? Skipped { get; set; }

		internal const string IdenticalDisplayName = "Identical";
		internal const string IdenticalDescription = "Count of Test Cases equal to expected results.";

		[DataMember]
		[DisplayName(IdenticalDisplayName)]
		[Description(IdenticalDescription)]
		[DbMapping(ColumnName = nameof(TestRunSessionsTable.IdenticalCases))]
		public int? Identical { get; set; }

		internal const string DifferentDisplayName = "Different";
		internal const string DifferentDescription = "Count of Test Cases different from expected results.";

		[DataMember]
		[DisplayName(DifferentDisplayName)]
		[Description(DifferentDescription)]
		[DbMapping(ColumnName = nameof(TestRunSessionsTable.DifferentCases))]
		public int? Different { get; set; }

		internal const string MissingDisplayName = "Missing";
		internal const string MissingDescription = "Count of test cases, where expected or current results are missing.";

		[DataMember]
		[DisplayName(MissingDisplayName)]
		[Description(MissingDescription)]
		[DbMapping(ColumnName = nameof(TestRunSessionsTable.MissingCases))]
		public int? Missing { get; set; }

		internal const string ErrorOccurredDisplayName = "Error occurred";
		internal const string ErrorOccurredDescription = "Count of test cases, where an error occurred during execution.";

		[DataMember]
		[DisplayName(ErrorOccurredDisplayName)]
		[Description(ErrorOccurredDescription)]
		[DbMapping(ColumnName = nameof(ErrorOccurred))]
		public int? ErrorOccurred { get; set; }

		/// <summary>
		/// Layout is total, then " (" passed, an optional bracketed detail group, then failed and
		/// optional skipped, then ")". Example: total 10, passed 7, identical 5, different 1,
		/// missing 1, errorOccurred 0, failed 2, skipped 1 gives "10 (7 [5 / 1 / 1] / 2 / 1)".
		/// </summary>
		public static string ToString(int? total, int? passed, int? failed, int? skipped, int? identical, int? different, int? missing, int? errorOccurred)
		{
			var builder = new StringBuilder();

			// A null total or passed prints "<null>" in place of both the prefix and the value, so
			// a null passed leaves out the " (" opener.
			Append(string.Empty, total, "<null>");
			Append(" (", passed, "<null>");

			// The bracket group appears only when at least one comparison count is known.
			if (identical.HasValue || different.HasValue || missing.HasValue || errorOccurred.HasValue)
			{
				Append(" [", identical.Coalesce());
				Append(" / ", different.Coalesce());
				// A nonzero error count is inserted in parentheses after the different count, and
				// a zero one is left out. Missing and skipped are likewise shown only when their
				// coalesced value is nonzero.
				if (errorOccurred.Coalesce() != 0)
					builder.Append(" (").Append(Format(errorOccurred.Value)).Append(") ");
				if (missing.Coalesce() != 0)
					Append(" / ", missing);
				builder.Append("]");
			}

			Append(" / ", failed.Coalesce());
			if (skipped.Coalesce() != 0)
				Append(" / ", skipped);

			builder.Append(")");

			return builder.ToString();

			// Local helpers write to the shared builder. With no nullText, a null value appends
			// nothing, so its prefix disappears too.
			StringBuilder Append(string prefix, int? value, string nullText = null)
			{
				if (value == null)
					return builder.Append(nullText);

				return builder.Append(prefix).Append(Format(value.Value));
			}

			string Format(int value) => value.ToString(CultureInfo.InvariantCulture);
		}

		public override string ToString() =>
			ToString(Total, Passed, Failed, Skipped, Identical, Different, Missing, ErrorOccurred);
	}
}
