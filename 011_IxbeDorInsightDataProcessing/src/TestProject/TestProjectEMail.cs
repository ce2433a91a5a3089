/*
 * Holds the query options for test-project data and sends a test-session e-mail to a list of
 * addresses. TestProjectQueryParameters gets value equality from one comparer built in its static
 * constructor. It can also report whether it is empty and render itself as a log line.
 * TestProjectEMail.Send splits the address string from the parameters into recipients. It then
 * passes the recipients and the session data to a notification manager built from the settings.
 */
namespace IxbeDor.Insight.DataProcessing.TestProject
{
	using System;
	using System.Linq;
	using System.Net.Mail;
	using System.Runtime.Serialization;
	using Common;
	using IxbeDor.Insight.DataDefs.AuthenticationCore;
	using System.Collections.Generic;
	
	/// <summary>
	/// Defines a TestProjectQueryParameters class.
	/// </summary>
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class TestProjectQueryParameters
    {
        /// <summary>
        /// Builds the comparer once for the type. Filters and Sorting use collection comparers,
        /// while Paging and CalculateTotalCount use default equality.
        /// </summary>
        static TestProjectQueryParameters()
        {
            ComparerBuilder<TestProjectQueryParameters> builder
                = new ComparerBuilder<TestProjectQueryParameters>();

            builder.AddEquality(item => item.Filters, ReaderParametersComparers.CreateFilterValues<string, ItemCollection<FilterValue>>());
            builder.AddEquality(item => item.Paging);
            builder.AddEquality(item => item.CalculateTotalCount);
            builder.AddEquality(item => item.Sorting, ReaderParametersComparers.CreateSortOptions<string>());

            EqualityComparer = builder.ToEqualityComparer();
        }

        /// <summary>
        /// Two instances are equal when all four registered members match, whatever their reference
        /// identity.
        /// </summary>
        public static EqualityComparer<TestProjectQueryParameters> EqualityComparer { get; }

        /// <summary>
        /// Gets or sets the page options.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public PagingOptions Paging { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to calculate the total count of rows that match the query.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool CalculateTotalCount { get; set; }

        /// <summary>
        /// Gets the filters which are applied to the query if any.
        /// </summary>
        [DataMember]
        public ItemMultiDictionary<string, FilterValue> Filters { get; private set; } = new ItemMultiDictionary<string, FilterValue>();

        /// <summary>
        /// Gets the sorting options of the query.
        /// </summary>
        [DataMember]
        public ItemOrderedDictionary<string, SortOptions> Sorting { get; private set; } = new ItemOrderedDictionary<string, SortOptions>();

        /// <summary>
        /// A null Paging counts as empty; CalculateTotalCount plays no part
        /// in emptiness.
        /// </summary>
        public bool IsEmpty =>
            !Filters.Any()
            && (Paging == null || Paging.IsEmpty)
            && !Sorting.Any();

        /// <summary>
        /// Filters go through ValueFilters and Sorting through Dictionary. Paging and the flag are
        /// written as plain values.
        /// </summary>
        public string ToLogString()
        {
            var log = LogBuilder.Create()
                .ValueFilters("Filters", Filters)
                .Value("Paging", Paging)
                .Value("CalculateTotalCount", CalculateTotalCount)
                .Dictionary("Sorting", Sorting);

            return log.ToString();
        }

        /// <summary>
        /// Makes debugger and string output match the log text.
        /// </summary>
        public override string ToString()
        {
            return ToLogString();
        }
    }

    public static class TestProjectEMail
    {
        /// <summary>
        /// Either ';' or ',' may separate addresses, and the two may be mixed.
        /// </summary>
        static readonly char[] AddressSeparators = { ';', ',' };

        public static void Send(EMailNotificationsSettings settings, Project project,
                                TestSessionEMailParameters parameters,
                                TestRunSession session,
                                IEnumerable<TestRunView> testRuns,
                                IEnumerable<TestRunView> expectedTestRuns,
                                IEnumerable<Attachment> attachments = null,
                                LogWriter log = null)
        {
            // Addresses is read from parameters, so this is checked first.
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var recipients = parameters.Addresses.Split(AddressSeparators, StringSplitOptions.RemoveEmptyEntries);
            // With no recipients the method returns without creating a manager, so nothing is
            // sent.
            if (!recipients.Any())
                return;

            // A new manager is created from the settings on each call.
            var manager = new TestProjectEMailNotificationManager(settings);

            manager.SendTestProjectEMail(project, session, testRuns, expectedTestRuns, parameters, recipients, attachments, log);
        }
    }
}
