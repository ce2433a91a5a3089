/*
 * Serializable options for emailing a test session: recipients and subject, which test cases to
 * include (through an options value or explicit case and group ids), and whether to attach a
 * session export. The string and array getters replace a stored null with an empty value, so
 * consumers can use them without null checks.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public sealed class TestSessionEMailParameters
	{
		/// <summary>
		/// These fields may be null, for example after deserialization without the member. The
		/// getters below substitute an empty string or empty array.
		/// </summary>
		private string addresses;
		private string subject;
		private Guid[] testCases;
		private Guid[] testGroups;

		/// <summary>
		/// Addresses is one string; nothing here splits or checks it.
		/// </summary>
		[DataMember]
		[DefaultValue("")]
		[DisplayName("Email addresses")]
		[Description("Address list for email.")]
		public string Addresses
		{
			get => addresses ?? string.Empty;
			set => addresses = value;
		}

		[DataMember]
		[DefaultValue("")]
		[DisplayName("Email subject")]
		[Description("Subject of the email.")]
		public string Subject
		{
			get => subject ?? string.Empty;
			set => subject = value;
		}

		/// <summary>
		/// This may be null; no fallback is applied, unlike the arrays below.
		/// </summary>
		[DataMember]
		[DefaultValue(null)]
		[DisplayName("Test Cases (from current session) to send")]
		[Description("Choose, which Test Cases from current session should be added to the email.")]
		public TestCasesEMailOptions TestCasesEMailOptions { get; set; }

		[DataMember]
		[DefaultValue(null)]
		[DisplayName("Test Cases to send")]
		[Description("Add only selected Test Cases to the email.")]
		public Guid[] SelectedTestCases
		{
			get => testCases ?? Array.Empty<Guid>();
			set => testCases = value;
		}

		[DataMember]
		[DefaultValue(null)]
		[DisplayName("Test Groups to send")]
		[Description("Add only selected Test Groups to the email.")]
		public Guid[] SelectedTestGroups
		{
			get => testGroups ?? Array.Empty<Guid>();
			set => testGroups = value;
		}

		[DataMember]
		[DefaultValue(false)]
		[DisplayName("Add export with Test Session")]
		[Description("Add export with Test Session to the email.")]
		public bool SendTestSessionExport { get; set; }
	}
}
