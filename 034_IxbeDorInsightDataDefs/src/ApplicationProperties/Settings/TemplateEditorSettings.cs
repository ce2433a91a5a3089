using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ApplicationProperties.Settings
{
    /// <summary>
    /// Settings of the parsing template editor.
    /// </summary>
    [DataContract]
    [Serializable]
    public class TemplateEditorSettings
    {
        [DataMember]
        public string FolderForTemplates { get; set; }

        /// <summary>
        /// Lines of a file shown in the preview.
        /// </summary>
        [DataMember]
        public int PreviewStringCount { get; set; } = 100;

        /// <summary>
        /// Records parsed to show as samples.
        /// </summary>
        [DataMember]
        public int RecordSamplesCount { get; set; } = 10;
    }
}
