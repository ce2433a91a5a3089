/*
 * Stores a data load plan as an XML document, through DocumentSerialization with
 * ExecutionPlanBuilder, and also sends it by data contract. Steps holds ExecutionStep subclasses,
 * and each serializer can only handle a concrete step type named in its own list. The KnownType
 * and XmlInclude lists therefore name the same fourteen step types, and a new step class must be
 * added to both lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// A data load plan: its steps, run in order, and when it is scheduled.
    /// </summary>
    [XmlRoot("ExecutionPlan")]
    [DataContract]
    [Serializable]
    [KnownType(typeof(CodeExecutionStep))]
    [KnownType(typeof(DataDeleteStep))]
    [KnownType(typeof(RemoveInvalidRowStep))]
    [KnownType(typeof(RunPowerShellScriptStep))]
    [KnownType(typeof(EventExecutionStep))]
    [KnownType(typeof(MetricExecutionStep))]
    [KnownType(typeof(PostAggregateStep))]
    [KnownType(typeof(RunFtpDownloaderTaskStep))]
    [KnownType(typeof(RunFileParserJobStep))]
    [KnownType(typeof(RunExternalProgramStep))]
    [KnownType(typeof(ExecutionPlanStep))]
    [KnownType(typeof(QueryExecutionStep))]
    [KnownType(typeof(TranslationTableExecutionStep))]
    [KnownType(typeof(ProcessExecutionStep))]
    [XmlInclude(typeof(CodeExecutionStep))]
    [XmlInclude(typeof(DataDeleteStep))]
    [XmlInclude(typeof(RemoveInvalidRowStep))]
    [XmlInclude(typeof(RunPowerShellScriptStep))]
    [XmlInclude(typeof(EventExecutionStep))]
    [XmlInclude(typeof(MetricExecutionStep))]
    [XmlInclude(typeof(PostAggregateStep))]
    [XmlInclude(typeof(RunFtpDownloaderTaskStep))]
    [XmlInclude(typeof(RunFileParserJobStep))]
    [XmlInclude(typeof(RunExternalProgramStep))]
    [XmlInclude(typeof(ExecutionPlanStep))]
    [XmlInclude(typeof(QueryExecutionStep))]
    [XmlInclude(typeof(TranslationTableExecutionStep))]
    [XmlInclude(typeof(ProcessExecutionStep))]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "ExecutionPlan", DocumentBuilder = typeof(ExecutionPlanBuilder))]
    public class ExecutionPlan : DocumentBase, IIdentifiable, IDocumentMarker
    {
        // The backing list starts empty, so a freshly built plan has Steps ready to append to.
        private List<ExecutionStep> _steps = new List<ExecutionStep>();

        // The Steps element wraps the items, and each derived step is written with its type so it
        // reads back as the same subclass.
        [XmlArray, DataMember]
        public List<ExecutionStep> Steps
        {
            get { return _steps; }
            // A null from a caller or a deserializer becomes an empty list, so code walking Steps
            // never has to test for null.
            set { _steps = value ?? new List<ExecutionStep>(); }
        }

        // Scheduling has no default, so it stays null until it is assigned.
        [DataMember]
        public Scheduling Scheduling { get; set; }

        // Scheduled is written as an XML attribute of the plan root, not as a child element.
        [DataMember, XmlAttribute]
        public bool Scheduled { get; set; }

        /// <summary>
        /// An import keeps the existing plan of that id instead of replacing it.
        /// </summary>
        [DataMember, XmlAttribute]
        public bool PreserveOnImport { get; set; }
    }
}
