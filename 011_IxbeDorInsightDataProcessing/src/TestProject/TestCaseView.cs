namespace IxbeDor.Insight.DataProcessing.TestProject
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using static System.Linq.Enumerable;

    /// <summary>
    /// Test Case result value.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [DbMapping(TableName = TestCasesTable.TableName)]
    public sealed class TestCaseView
    {
        /// <summary>
        /// Backing fields may hold null, from a NULL column or an input that lacks the member. The
        /// getters turn null into an empty string, so readers and ToString never see null for Name,
        /// ViewName, ComponentName, ComponentTitle or Comment.
        /// </summary>
        private string name;
        private string viewName;
        private string componentName;
        private string componentTitle;
        /// <summary>
        /// Comment maps to an unbounded nullable text column, while the other names here are
        /// limited to 255 characters. Longer values fit only this one.
        /// </summary>
        private string comment;

        /// <summary>
        /// Identifier of a test case.
        /// </summary>
        [DataMember]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.TestCaseId))]
        public Guid TestCaseId { get; set; }

        /// <summary>
        /// Name of the test case.
        /// </summary>
        [DataMember]
        [DisplayName("Name")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.Name))]
        public string Name { get => this.name ?? string.Empty; set => this.name = value; }

        /// <summary>
        /// Source of the test case.
        /// </summary>
        [DataMember]
        [DisplayName("Source")]
        [Description("Type of the request")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.Source))]
        public TestCaseSource Source { get; set; }

        /// <summary>
        /// Kind of the test case.
        /// </summary>
        [DataMember]
        [DisplayName("Type")]
        [Description("The Test Case type that can either be default or current.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.Kind))]
        public TestCaseKind Kind { get; set; }

        /// <summary>
        /// Application type of the test case.
        /// </summary>
        [DataMember]
        [DisplayName("Application")]
        [Description("Application that triggered a request.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.ApplicationType))]
        public Insight.DataDefs.AuthenticationCore.EApplicationType ApplicationType { get; set; }

        /// <summary>
        /// Request source of the test case.
        /// </summary>
        [DataMember]
        [DisplayName("Request source")]
        [Description("Subsystem of the application that triggered a request.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.RequestSource))]
        public DataDefs.DataService.RequestConfigurations.EDataRequestSource RequestSource { get; set; }

        /// <summary>
        /// View identifier.
        /// </summary>
        [DataMember]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.ViewId))]
        public Guid? ViewId { get; set; }

        /// <summary>
        /// View name.
        /// </summary>
        [DataMember]
        [DisplayName("View")]
        [Description("Name of the View.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.ViewName))]
        public string ViewName { get => this.viewName ?? string.Empty; set => this.viewName = value; }

        /// <summary>
        /// Component identifier.
        /// </summary>
        [DataMember]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.ComponentId))]
        public Guid? ComponentId { get; set; }

        /// <summary>
        /// Component name.
        /// </summary>
        [DataMember]
        [DisplayName("Component")]
        [Description("Component name.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.ComponentName))]
        public string ComponentName { get => this.componentName ?? string.Empty; set => this.componentName = value; }

        /// <summary>
        /// Component title.
        /// </summary>
        [DataMember]
        [DisplayName("Component title")]
        [Description("Component title or request title.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.ComponentTitle))]
        public string ComponentTitle { get => this.componentTitle ?? string.Empty; set => this.componentTitle = value; }

        /// <summary>
        /// Type of the component.
        /// </summary>
        [DataMember]
        [DisplayName("Component type")]
        [Description("Component that is used in the Test Case.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.ComponentType))]
        public EComponentType? ComponentType { get; set; }

        /// <summary>
        /// Test case comment.
        /// </summary>
        [DataMember]
        [DisplayName("Comment")]
        [Description("Comment for the Test Case.")]
        [DbMapping(ColumnName = nameof(Db.InsightTable.TestCases.Comment))]
        public string Comment { get => this.comment ?? string.Empty; set => this.comment = value; }

        /// <summary>
        /// Provides a string value of the test case.
        /// </summary>
        /// <returns> A string value of the test case. </returns>
        public override string ToString() =>
            $"{Name} @ {ViewName}\\{ComponentName}::{ComponentTitle}";
    }
}
