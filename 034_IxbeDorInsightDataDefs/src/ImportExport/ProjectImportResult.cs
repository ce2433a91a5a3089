using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    /// <summary>
    /// Progress and outcome of a project import that runs in the background: clients poll it by
    /// Id (title, value out of maximum, messages, completed/failed).
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProjectImportResult
    {
        private List<string> _messages = new List<string>();

        public ProjectImportResult()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// A new result of an import started with the token into the project.
        /// </summary>
        public static ProjectImportResult Create(ComponentToken token, ProjectDefinition project)
        {
            return new ProjectImportResult { Token = token, ProjectId = project?.Id ?? Guid.Empty };
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Token of the session the import runs for.
        /// </summary>
        [DataMember]
        public ComponentToken Token { get; set; }

        [DataMember]
        public string ProgressTitle { get; set; }

        [DataMember]
        public int ProgressValue { get; set; }

        [DataMember]
        public int ProgressMaximum { get; set; }

        /// <summary>
        /// Table being imported.
        /// </summary>
        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public bool IsCompleted { get; set; }

        [DataMember]
        public bool IsFailed { get; set; }

        /// <summary>
        /// Lines about what could not be imported.
        /// </summary>
        [DataMember]
        public List<string> Messages
        {
            get { return _messages; }
            set { _messages = value ?? new List<string>(); }
        }

        /// <summary>
        /// The admin data of the project was imported too.
        /// </summary>
        [DataMember]
        public bool IsImportedAdmin { get; set; }

        /// <summary>
        /// Documents offered by the import wizard: as text and as the wizard's XML.
        /// </summary>
        [DataMember]
        public string WizardOptions { get; set; }

        [DataMember]
        public string WizardOptionsXML { get; set; }

        /// <summary>
        /// Result of comparing the version of the imported data with this installation's.
        /// </summary>
        [DataMember]
        public InsightVersionCheckResult InsightVersionCheckResult { get; set; }

        /// <summary>
        /// Execution plans the import brought, to be scheduled afterwards.
        /// </summary>
        [DataMember]
        public List<ExecutionPlan> Plans { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1} {2}/{3}{4}{5}", Id, ProgressTitle, ProgressValue, ProgressMaximum,
                IsCompleted ? " completed" : string.Empty, IsFailed ? " failed" : string.Empty);
        }
    }
}
