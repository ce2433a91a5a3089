namespace IxbeDor.Insight.DataProcessing.TestProject
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.JsonConverters;
    using global::IxbeDor.Insight.DataDefs;
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Test Run session result.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [DbMapping(TableName = "InsightTestRunSessions")]
    public sealed class TestRunSession
    {
        /// <summary>
        /// These fields may be null. The string getters return empty instead, so a NULL column or a
        /// missing member reads as an empty string.
        /// </summary>
        private string name;
        private string insightVersion;
        private string analyticsVersion;
        private string log;
        /// <summary>
        /// Options and Statistics start as new instances, and their setters replace null with a
        /// fresh one, so ToString can format them without null checks.
        /// </summary>
        private TestRunOptions options = new TestRunOptions();
        private TestRunStatistics statistics = new TestRunStatistics();

        /// <summary>
        /// Identifier of the Test Run session.
        /// </summary>
        [DataMember]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRunSessions.TestRunSessionId))]
        public Guid TestRunSessionId { get; set; }

        /// <summary>
        /// Name of the Test Run session.
        /// </summary>
        [DataMember]
        [DisplayName("Name")]
        [Description("Name of the Test Run session.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRunSessions.Name))]
        public string Name { get => this.name ?? string.Empty; set => this.name = value; }

        /// <summary>
        /// Date and time when the session was created.
        /// </summary>
        [DataMember]
        [DisplayName("Created")]
        [Description("Date and time when the session was created.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRunSessions.Created))]
        public DateTime Created { get; set; }

        /// <summary>
        /// Insight version.
        /// </summary>
        [DataMember]
        [DisplayName("Insight version")]
        [Description("Insight version that created the Test Run session.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRunSessions.InsightVersion))]
        public string InsightVersion { get => this.insightVersion ?? string.Empty; set => this.insightVersion = value; }

        /// <summary>
        /// Version of the analytics project.
        /// </summary>
        [DataMember]
        [DisplayName("Analytics version")]
        [Description("Version of the analytics project")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRunSessions.AnalyticsVersion))]
        public string AnalyticsVersion { get => this.analyticsVersion ?? string.Empty; set => this.analyticsVersion = value; }

        /// <summary>
        /// Test Run session duration.
        /// </summary>
        [DataMember]
        [DisplayName("Duration")]
        [Description("Duration of the Test Run session.")]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRunSessions.Duration))]
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Session log.
        /// </summary>
        [DataMember]
        [DisplayName("Log")]
        [Description("Log for the Test Run session.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRunSessions.Log))]
        public string Log { get => this.log ?? string.Empty; set => this.log = value; }

        /// <summary>
        /// Options relative to execution of the Test Run session.
        /// </summary>
        [DataMember]
        [DisplayName("Options")]
        [DbMapping]
        public TestRunOptions Options { get => this.options; set => this.options = value ?? new TestRunOptions(); }

        /// <summary>
        /// Statistics about executed Test Run items.
        /// </summary>
        [DataMember]
        [DisplayName("Statistics")]
        [DbMapping]
        public TestRunStatistics Statistics { get => this.statistics; set => this.statistics = value ?? new TestRunStatistics(); }

        /// <summary>
        /// Get a string representation of the report.
        /// </summary>
        /// <returns>
        /// A string representation of the report.
        /// </returns>
        public override string ToString() =>
            LogBuilder.Create()
                .Value(nameof(Name), Name)
                .Required(nameof(Db.InsightTable.TestRunSessions.TestRunSessionId), TestRunSessionId)
                .Value(nameof(Options), Options)
                .Value(nameof(Statistics), Statistics)
                .ToString();
    }

    /// <summary>
    /// Options of the Test Run session.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [DbMapping(TableName = "InsightTestRunSessions")]
    public sealed class TestRunOptions
    {
        /// <summary>
        /// Execute the Test Run parallel on multiple threads.
        /// </summary>
        [DataMember]
        [DisplayName("Is parallel")]
        [Description("Run tests asynchronously.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRunSessions.IsParallel))]
        public bool IsParallel { get; set; }

        /// <summary>
        /// Enable or disable the reader's data caching.
        /// </summary>
        [DataMember]
        [DisplayName("Enable cache")]
        [Description("Enable or disable cache for requests during the session.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRunSessions.IsReadersCacheEnabled))]
        public bool? IsReadersCacheEnabled { get; set; }

        /// <summary>
        /// Provides a string value of current parameters.
        /// </summary>
        /// <returns>A string value of current parameters.</returns>
        public override string ToString() =>
            LogBuilder.Create()
                .Value(nameof(IsParallel), IsParallel)
                .Value(nameof(IsReadersCacheEnabled), IsReadersCacheEnabled)
                .ToString();
    }

    /// <summary>
    /// Test Run options line.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class TestRunParameters
    {
        /// <summary>
        /// These display texts match the attribute literals used on IsParallel,
        /// IsReadersCacheEnabled and SaveTestRunSession here and in TestRunOptions. Changing a
        /// constant does not change those attributes, so keep both in step.
        /// </summary>
        internal const string IsParallelDisplayName = "Is parallel";
        internal const string IsParallelDescription = "Run tests asynchronously.";
        /// <summary>
        /// Parameters default to parallel execution, while TestRunOptions.IsParallel starts false
        /// as a plain bool. The initializer and the DefaultValue attribute must agree.
        /// </summary>
        private const bool IsParallelDefaultValue = true;
        internal const string IsReadersCacheEnabledDisplayName = "Enable cache";
        internal const string IsReadersCacheEnabledDescription = "Enable or disable cache for requests during the session.";
        /// <summary>
        /// The cache flag is nullable but starts false. It is null only when a caller or an input
        /// sets it so.
        /// </summary>
        private const bool IsReadersCacheEnabledDefaultValue = false;
        internal const string SaveTestRunSessionDisplayName = "Save Test Run session to the database";
        internal const string SaveTestRunSessionDescription = "Save or not current Test Run session to the database.";
        private const string NameDefaultValue = "";
        private string name;
        /// <summary>
        /// Never null: the EMailParameters setter replaces null with a new instance.
        /// </summary>
        private TestSessionEMailParameters emailParameters = new TestSessionEMailParameters();
        /// <summary>
        /// Null id arrays read as empty, so TestCasesToRun.Length is always safe. The ToString
        /// formatter indexes items[0] and depends on the Length &gt; 0 condition passed with it.
        /// For example, three ids print as the first id followed by ", … 3 item(-s)", and a single
        /// id prints alone.
        /// </summary>
        private Guid[] testCases;
        /// <summary>
        /// Test Case ids and Test Group ids are separate inputs. Both read as empty arrays when
        /// unset.
        /// </summary>
        private Guid[] testGroups;

        /// <summary>
        /// Name of the new test run session.
        /// </summary>
        [DataMember]
        [DefaultValue(NameDefaultValue)]
        [DisplayName("Name")]
        [Description("Session name.")]
        public string Name { get => name ?? string.Empty; set => name = value; }

        /// <summary>
        /// Execute the Test Run parallel on multiple threads.
        /// </summary>
        [DataMember]
        [DefaultValue(IsParallelDefaultValue)]
        [DisplayName("Is parallel")]
        [Description("Run tests asynchronously.")]
        public bool IsParallel { get; set; } = IsParallelDefaultValue;

        /// <summary>
        /// Enable or disable the reader's data caching. Disabled by default.
        /// </summary>
        [DataMember]
        [DefaultValue(IsReadersCacheEnabledDefaultValue)]
        [DisplayName("Enable cache")]
        [Description("Enable or disable cache for requests during the session.")]
        public bool? IsReadersCacheEnabled { get; set; } = IsReadersCacheEnabledDefaultValue;

        /// <summary>
        /// List of Test that need to be executed.
        /// </summary>
        [DataMember]
        [DisplayName("Test Cases to run")]
        [Description("Run specified Test Cases in Test Run session.")]
        public Guid[] TestCasesToRun { get => testCases ?? Array.Empty<Guid>(); set => testCases = value; }

        /// <summary>
        /// List of Test Group to get Test Cases that need to be executed.
        /// </summary>
        [DataMember]
        [DisplayName("Test Groups to run")]
        [Description("Run Test Cases from specified Test Groups in Test Run session.")]
        public Guid[] TestGroupsToRun { get => testGroups ?? Array.Empty<Guid>(); set => testGroups = value; }

        /// <summary>
        /// Save or not current Test Run session to the database.
        /// </summary>
        [DataMember]
        [DisplayName("Save Test Run session to the database")]
        [Description("Save or not current Test Run session to the database.")]
        public bool SaveTestRunSession { get; set; }

        /// <summary>
        /// Email parameters used to send automated test results email report.
        /// </summary>
        [DataMember]
        [DefaultValue(NameDefaultValue)]
        [DisplayName("Email addresses")]
        [Description("Address list for email.")]
        public TestSessionEMailParameters EMailParameters { get => emailParameters; set => emailParameters = value ?? new TestSessionEMailParameters(); }

        /// <summary>
        /// Provides a string representation of the parameters.
        /// </summary>
        /// <returns>A string representation of the parameters.</returns>
        public override string ToString() =>
            LogBuilder.Create()
                .Value(nameof(Name), Name)
                .Required(nameof(IsParallel), IsParallel)
                .Required(nameof(IsReadersCacheEnabled), IsReadersCacheEnabled)

                .Value(nameof(TestCasesToRun), TestCasesToRun.Length > 0, TestCasesToRun, items => items.Length > 1 ? $"{items[0]}, … {items.Length} item(-s)" : items[0].ToString())
                .Value(nameof(SaveTestRunSession), SaveTestRunSession)
                .ToString();
    }
}
