/*
 * Settings for a file-upload component on a view: the record it targets, a driver filter group, an
 * execution plan run with the upload and optional replacement prompt text. Apart from these
 * serialized settings, it reports the documents it depends on through GetReferences, so callers
 * that track document usage see the record and the plan as used by this component.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ExecutionPlan = IxbeDor.Insight.DataDefs.Adapter.ExecutionPlan;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [DisplayName("File uploader")]
    public class FileUploaderComponent : BaseComponent
	{
		#region Properties

        [DataMember]
        [DisplayName("Record")]
        public DocumentReference<RecordDocument> Record { get; set; }

        [DataMember]
        [DisplayName("Filter group")]
        [CustomEditor(EPropertyGridEditorType.Combo, EPropertyGridItemType.DriverGroups)]
        [Description("Allows you to set the outgoing action if \"Filter by defined driver values\" is selected for execute action")]
        public string Group { get; set; }

        [DataMember]
        [DisplayName("Execution plan")]
        [Description("Allows you to select the execution plan that will be run together with uploading the file - it can also be accessed from the Data wizard")]
        public DocumentReference<ExecutionPlan> ExecutionPlan { get; set; }

        /// <summary>
        /// The JSON converter handles localization of this text only during Newtonsoft JSON
        /// serialization; data-contract serialization ignores that attribute.
        /// </summary>
        [DataMember]
        [DisplayName("Custom text")]
        [Description("Allows you to customize the text that will be shown instead of \"Drop Excel file here…\"")]
        [JsonConverter(typeof(JsonTextLocalizationConverter))]
        public string CustomText { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a fresh list on each call and adds an entry only for a reference that is set, so
        /// a component with neither gets an empty list, not null.
        /// </summary>
        public override IEnumerable<DocumentReferenceInfo> GetReferences()
        {
            var references = new List<DocumentReferenceInfo>();
            if (Record != null)
            {
                references.Add(new DocumentReferenceInfo(Record) { Comment = "File uploader component" });
            }

            if (ExecutionPlan != null)
            {
                // Both entries share the same comment text, so only the referenced document tells
                // the record entry from the plan entry.
                references.Add(new DocumentReferenceInfo(ExecutionPlan) { Comment = "File uploader component" });
            }
            return references;
        }

		#endregion

    }
}
