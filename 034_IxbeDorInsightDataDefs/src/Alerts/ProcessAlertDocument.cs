/*
 * An alert document tied to one process by id, with filter options that choose the instances it
 * watches. The alert type and the category are fixed by the two overrides.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.Process;

namespace IxbeDor.Insight.DataDefs.Alerts
{
    /// <summary>
    /// An alert on the instances of a process that match its filter options.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "ProcessAlert", DocumentBuilder = typeof(EmptyDocumentBuilder))]
    public class ProcessAlertDocument : BaseAlertDocument
    {
        [DataMember]
        public Guid ProcessId { get; set; }

        /// <summary>
        /// FilterOptions has no default, so it is null unless it is set.
        /// </summary>
        [DataMember]
        public ProcessFilterOptions FilterOptions { get; set; }

        public override EAlertType AlertType
        {
            get { return EAlertType.Process; }
        }

        public override string Category
        {
            // This value must match the Category given in the DocumentSerialization attribute,
            // "ProcessAlert", so the document is stored and found under the same category.
            get { return "ProcessAlert"; }
        }
    }
}
