/*
 * Holds the outcome of running one test case within a Test Run session, linked to both by
 * TestCaseId and TestRunSessionId and mapped to the InsightTestRuns table. Response is typed as
 * object, so the KnownType and XmlInclude pairs list the component data types it may hold; this
 * lets the data contract and XML serializers write and read them. Alongside the raw response it
 * keeps text forms of the request and response, a log, an optional comparison against the expected
 * result, and three timings that Newtonsoft.Json writes through JsonTimeSpanConverter. Its string
 * properties read as empty rather than null.
 */
namespace IxbeDor.Insight.DataProcessing.TestProject
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.JsonConverters;
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Test Run result.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [KnownType(typeof(DataDefs.DataService.ComponentData))]
    [XmlInclude(typeof(DataDefs.DataService.ComponentData))]
    [KnownType(typeof(DataDefs.Components.Process.SwimlaneChartData))]
    [XmlInclude(typeof(DataDefs.Components.Process.SwimlaneChartData))]
    [KnownType(typeof(DataDefs.Components.Process.TrellisSwimlaneChartData))]
    [XmlInclude(typeof(DataDefs.Components.Process.TrellisSwimlaneChartData))]
    [KnownType(typeof(DataDefs.Components.Process.ProcessChartData))]
    [XmlInclude(typeof(DataDefs.Components.Process.ProcessChartData))]
    [KnownType(typeof(DataDefs.Components.Process.TrellisProcessChartData))]
    [XmlInclude(typeof(DataDefs.Components.Process.TrellisProcessChartData))]
    [KnownType(typeof(DataDefs.Components.Map.MapData))]
    [XmlInclude(typeof(DataDefs.Components.Map.MapData))]
    [DbMapping(TableName = "InsightTestRuns")]
    public sealed class TestRun
    {
        /// <summary>
        /// Backing store for RequestText. A null assignment is kept, but the getter turns it into
        /// an empty string, so serializers, which read through the property, see an empty string
        /// rather than null. For example, after RequestText = null, RequestText.Length is 0.
        /// </summary>
        private string request;
        /// <summary>
        /// Backing store for ResponseText, the textual form of the response. It is independent of
        /// the Response object, which has no fallback and may stay null while this text reads as
        /// empty. Code comparing the two must not assume that one implies the other.
        /// </summary>
        private string response;
        /// <summary>
        /// Backing store for Log, which follows the same null-to-empty rule on read. Appending
        /// through the property on a fresh instance starts from an empty string instead of null;
        /// for example, Log += "x" leaves Log equal to "x".
        /// </summary>
        private string log;

        /// <summary>
        /// Identifier of the Test Run.
        /// </summary>
        [DataMember]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.TestRunId))]
        public Guid TestRunId { get; set; }

        /// <summary>
        /// Identifier of the Test Run session.
        /// </summary>
        [DataMember]
        [DisplayName("Test Run session")]
        [Description("Name of the parent Test Run session.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.TestRunSessionId))]
        public Guid TestRunSessionId { get; set; }

        /// <summary>
        /// Identifier of the TestCase.
        /// </summary>
        [DataMember]
        [DisplayName("Test Case")]
        [Description("Name of the Test Case that is the source for the Test Run session.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.TestCaseId))]
        public Guid TestCaseId { get; set; }

        /// <summary>
        /// Response of the Test Run.
        /// </summary>
        [DataMember]
        [DisplayName("Response data")]
        [Description("The result of the Test Case request in the parent Test Run session.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.Response))]
        public object Response { get; set; }

        /// <summary>
        /// Duration of the queries to the database.
        /// </summary>
        [DataMember]
        [DisplayName("Query duration")]
        [Description("Duration of the queries to the database.")]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.QueryDuration))]
        public TimeSpan QueryDuration { get; set; }

        /// <summary>
        /// Duration of data processing by Application.
        /// </summary>
        [DataMember]
        [DisplayName("Processing duration")]
        [Description("Processing duration, also includes duration of queries.")]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.DataProcessingDuration))]
        public TimeSpan DataProcessingDuration { get; set; }

        /// <summary>
        /// Total processing duration.
        /// </summary>
        [DataMember]
        [DisplayName("Total duration")]
        [Description("Total processing duration.")]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.TotalDuration))]
        public TimeSpan TotalDuration { get; set; }

        /// <summary>
        /// String representation of the Test Case request.
        /// </summary>
        [DataMember]
        [DisplayName("Request")]
        [Description("Textual representation of the request.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.RequestText))]
        public string RequestText { get => this.request ?? string.Empty; set => this.request = value; }

        /// <summary>
        /// String representation of the <see cref="Response"/>.
        /// </summary>
        [DataMember]
        [DisplayName("Response")]
        [Description("Textual representation of the response.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.ResponseText))]
        public string ResponseText { get => this.response ?? string.Empty; set => this.response = value; }

        /// <summary>
        /// Log of Test Run.
        /// </summary>
        [DataMember]
        [DisplayName("Log")]
        [Description("Log for the Test Run session.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.Log))]
        public string Log { get => this.log ?? string.Empty; set => this.log = value; }

        /// <summary>
        /// State of Test Run.
        /// </summary>
        [DataMember]
        [DisplayName("Comparison")]
        [Description("Comparison result for the Test Run session: current result versus expected result.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestRuns.Comparison))]
        public TestRunComparison? Comparison { get; set; }
    }
}
